/*
 * Connects a view event to an ICommand at runtime. Attaching the behavior or setting EventName
 * calls Subscribe, which builds and compiles a handler matching the event's delegate type and adds
 * it to the view. Detaching removes that handler again. While the behavior is attached, its
 * binding context follows the view's binding context.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace NortaTro
{
    /// <summary>
    /// Runs Command when the named event of the view fires. The parameter is CommandParameter when
    /// it is set, else the event args. The behavior takes the view's binding context, so Command
    /// binds like the view's own properties.
    /// </summary>
    public class EventToCommandBehavior : Behavior<View>
    {
        /// <summary>
        /// Changing EventName resubscribes at once. Before the behavior is attached, _view is null,
        /// so Subscribe only drops the old handler, and OnAttachedTo subscribes later.
        /// </summary>
        public static readonly BindableProperty EventNameProperty = BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior),
            propertyChanged: (b, o, n) => ((EventToCommandBehavior)b).Subscribe());
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(EventToCommandBehavior));

        #region Fields
        private View _view;
        private EventInfo _eventInfo;
        /// <summary>
        /// The compiled handler is kept so that this same instance can be removed again; a newly
        /// compiled delegate would not match it.
        /// </summary>
        private Delegate _handler;
        #endregion

        #region Properties
        public string EventName { get => (string)GetValue(EventNameProperty); set => SetValue(EventNameProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        #endregion

        #region Attach
        protected override void OnAttachedTo(View view)
        {
            base.OnAttachedTo(view);
            _view = view;
            // A behavior does not inherit its view's context, so it is copied here and on each
            // change to let Command bind to the view model.
            BindingContext = view.BindingContext;
            view.BindingContextChanged += OnViewBindingContextChanged;
            Subscribe();
        }

        protected override void OnDetachingFrom(View view)
        {
            // Unsubscribe must run before _view is cleared, because RemoveEventHandler needs the
            // view.
            Unsubscribe();
            view.BindingContextChanged -= OnViewBindingContextChanged;
            BindingContext = null;
            _view = null;
            base.OnDetachingFrom(view);
        }

        private void OnViewBindingContextChanged(object sender, EventArgs e)
        {
            BindingContext = _view.BindingContext;
        }
        #endregion

        #region Event
        /// <summary>
        /// Finds the event by name and adds a handler of the event's own delegate type that passes
        /// the last event argument on to OnEvent.
        /// </summary>
        private void Subscribe()
        {
            Unsubscribe();
            if (_view == null || string.IsNullOrEmpty(EventName))
                return;

            // GetRuntimeEvent also finds inherited public events. An unknown name throws
            // ArgumentException, so a wrong EventName fails as soon as the behavior is attached or
            // the name is set.
            _eventInfo = _view.GetType().GetRuntimeEvent(EventName)
                ?? throw new ArgumentException($"EventToCommandBehavior: {_view.GetType().Name} hat kein Ereignis '{EventName}'.");
            // Creates one parameter expression for each parameter of the delegate's Invoke method,
            // e.g. sender and e for EventHandler.
            var parameters = _eventInfo.EventHandlerType.GetMethod("Invoke").GetParameters().Select(p => Expression.Parameter(p.ParameterType)).ToArray();
            // The last parameter is boxed to object and passed on as the event args, e.g. the
            // TextChangedEventArgs of EventHandler<TextChangedEventArgs>. A delegate without
            // parameters passes null.
            Expression eventArgs = parameters.Length > 0 ? Expression.Convert(parameters.Last(), typeof(object)) : Expression.Constant(null);
            var onEvent = typeof(EventToCommandBehavior).GetMethod(nameof(OnEvent), BindingFlags.NonPublic | BindingFlags.Instance);
            // AddEventHandler needs the event's exact delegate type, so the lambda is compiled to
            // that type instead of a general Action<object>.
            _handler = Expression.Lambda(_eventInfo.EventHandlerType, Expression.Call(Expression.Constant(this), onEvent, eventArgs), parameters).Compile();
            _eventInfo.AddEventHandler(_view, _handler);
        }

        private void Unsubscribe()
        {
            if (_handler != null)
                _eventInfo.RemoveEventHandler(_view, _handler);
            _handler = null;
        }

        private void OnEvent(object eventArgs)
        {
            // IsSet is used instead of a null check, so a CommandParameter that is set to null
            // still takes precedence over the event args.
            var parameter = IsSet(CommandParameterProperty) ? CommandParameter : eventArgs;
            if (Command != null && Command.CanExecute(parameter))
                Command.Execute(parameter);
        }
        #endregion
    }
}
