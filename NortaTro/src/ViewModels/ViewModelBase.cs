/*
 * Common base for the view models. It holds the five injected services and the client and staff
 * ids read from App. Property notification goes through SetProperty, which raises PropertyChanged
 * only when the value really changes. One overlay view (OverlayContent and OverlayIsVisible) is
 * opened with ShowOverlay and closed with ClearOverlay, which calls the virtual
 * CheckOverlayClosingActions hook first. Navigation goes back or to the root through the
 * navigation service, and orientation requests are sent as MessagingCenter messages with the view
 * model as sender.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using NortaTro.Converters;
using NortaTro.Services;
using NortaTro.Services.Data;
using NortaTro.Services.Dialog;
using NortaTro.Services.HttpRequest;
using NortaTro.Services.Message;
using Xamarin.Forms;

namespace NortaTro.ViewModels
{
    /// <summary>
    /// Base of all view models: the shared services, busy state, property notification,
    /// the overlay shown above a page, orientation and navigation home.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        #region VARIABLES
        protected IDialogService _dialogService;
        protected INavigationService _navigationService;
        protected IHttpRequestService _httpRequestService;
        protected IMessageService _messageService;
        protected LogService _logService;
        protected StringToBoolConverter _string2boolConverter = new StringToBoolConverter();
        /// <summary>
        /// Both ids are expression-bodied, so each read goes to App again and a changed value is
        /// seen at once rather than a value captured at construction.
        /// </summary>
        protected int _clientId => App.clientId;
        protected int _garrilixStaffId => App.garrilixStaffId;
        /// <summary>
        /// A field rather than a constant, so a subclass can replace the cancel label used for
        /// choice dialogs.
        /// </summary>
        protected string ChoiceDialogCancelButton = "Abbrechen";
        #endregion

        #region CONSTRUCTOR
        protected ViewModelBase(IDialogService dialogService, INavigationService navigationService, IHttpRequestService httpRequestService, IMessageService messageService, LogService logService)
        {
            _dialogService = dialogService;
            _navigationService = navigationService;
            _httpRequestService = httpRequestService;
            _messageService = messageService;
            _logService = logService;
        }
        #endregion

        #region PROPERTIES
        private string _name;
        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        /// <summary>
        /// Read through to App on every access; no PropertyChanged is raised when App's value
        /// changes.
        /// </summary>
        public string activeOrderId => App.activeOrderId;

        private bool _isBusy;
        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }

        private double _pickerWidth;
        public double PickerWidth
        {
            get => _pickerWidth;
            set => SetProperty(ref _pickerWidth, value);
        }

        private ContentView _overlayContent;
        public ContentView OverlayContent
        {
            get => _overlayContent;
            set => SetProperty(ref _overlayContent, value);
        }

        private bool _overlayIsVisible;
        public bool OverlayIsVisible
        {
            get => _overlayIsVisible;
            set => SetProperty(ref _overlayIsVisible, value);
        }
        #endregion

        #region NAVIGATION
        /// <summary>
        /// Receives the navigation parameter; the base version completes at once, so an override
        /// does not need to call it.
        /// </summary>
        public virtual Task InitializeAsync(object navigationData)
        {
            return Task.CompletedTask;
        }

        public virtual Task BackButtonPressed()
        {
            return _navigationService.GoBackAsync();
        }

        /// <summary>
        /// The title bar's back button (TitleViewOrderInfo), as the hardware back key.
        /// </summary>
        public System.Windows.Input.ICommand BackButtonClickedCommand => new Command(async () => await BackButtonPressed());

        /// <summary>
        /// Back to the main view; reloadOrders makes it load the orders again.
        /// </summary>
        public async Task HomeAsync(bool reloadOrders = false)
        {
            // The flag is stored in App before navigating, because NavigateToRootAsync takes no
            // parameter to carry it.
            App.mainViewLoadOrders = reloadOrders;
            await _navigationService.NavigateToRootAsync();
        }

        /// <summary>
        /// Overridable; the base only clears the overlay.
        /// </summary>
        public virtual void CloseDetailViews()
        {
            ClearOverlay();
        }

        /// <summary>
        /// Hook that ClearOverlay calls once when a visible overlay closes; empty by default.
        /// </summary>
        public virtual void CheckOverlayClosingActions()
        {
        }

        public virtual void OnKeyDown(string key)
        {
        }
        #endregion

        #region OVERLAY
        /// <summary>
        /// Shows the view above the page, creating it on first use; returns the view to keep.
        /// </summary>
        public T ShowOverlay<T>(T view) where T : ContentView, new()
        {
            // A null view is created through the parameterless constructor that the new()
            // constraint guarantees. The caller stores the returned view and passes it back next
            // time, so the same instance is reused; e.g. ordersViewWages =
            // ShowOverlay(ordersViewWages) builds the view on the first open only.
            view = view ?? new T();
            OverlayContent = view;
            OverlayIsVisible = true;
            return view;
        }

        /// <summary>
        /// Closes the overlay; the closing actions run once, also when they clear the overlay themselves.
        /// </summary>
        public void ClearOverlay()
        {
            bool wasVisible = OverlayIsVisible;
            // Hidden before the hook runs, so a hook that calls ClearOverlay itself finds the
            // overlay invisible and does not run the hook a second time.
            OverlayIsVisible = false;
            if (wasVisible)
                CheckOverlayClosingActions();
            // Content is dropped after the hook, so the hook can still read OverlayContent.
            OverlayContent = null;
        }
        #endregion

        #region ORIENTATION
        public void RestrictOrientation()
        {
            // Sent with this view model as sender; what happens depends on whoever subscribed to
            // the message.
            MessagingCenter.Send(this, "PreventLandscape");
        }

        public void AllowLandscapeOrientation()
        {
            MessagingCenter.Send(this, "AllowLandscape");
        }
        #endregion

        #region PROPERTY CHANGED
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name when no name is passed.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            // Takes the member name from a lambda such as () => Name; a body that is not a member
            // access gives null, and the event is raised with a null name.
            OnPropertyChanged((property.Body as MemberExpression)?.Member.Name);
        }

        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // object.Equals handles null on either side and compares value types and strings by
            // value; an equal value returns false without notifying, so bindings are not updated
            // for nothing.
            if (Equals(field, value))
                return false;

            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
        #endregion
    }
}
