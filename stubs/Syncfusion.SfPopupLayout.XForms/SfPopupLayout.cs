// Stand-in for Syncfusion's SfPopupLayout (Syncfusion.SfPopupLayout.XForms): its Content, and while IsOpen the
// PopupView over it: the header from HeaderTemplate, the body from ContentTemplate and, with ShowCloseButton, a
// close button, which closes it (Dismiss()).
using Xamarin.Forms;

namespace Syncfusion.XForms.PopupLayout
{
    public class PopupView : ContentView
    {
        public bool ShowHeader { get; set; } = true;
        /// <summary>
        /// No footer is built here whatever ShowFooter holds, unlike Syncfusion's popup, which
        /// shows a footer with an accept button while it is true.
        /// </summary>
        public bool ShowFooter { get; set; } = true;
        public bool ShowCloseButton { get; set; } = true;
        public DataTemplate HeaderTemplate { get; set; }
        public DataTemplate ContentTemplate { get; set; }

        internal void Build(SfPopupLayout layout)
        {
            var panel = new StackLayout { BackgroundColor = Color.White };
            if (ShowHeader && HeaderTemplate?.CreateContent() is View header)
                panel.Children.Add(header);
            if (ContentTemplate?.CreateContent() is View body)
                panel.Children.Add(body);
            if (ShowCloseButton)
                panel.Children.Add(new Button { Text = "Schließen", Command = new Command(layout.Dismiss) });
            Content = panel;
        }
    }

    public class SfPopupLayout : Grid
    {
        public static readonly BindableProperty IsOpenProperty = BindableProperty.Create(nameof(IsOpen), typeof(bool), typeof(SfPopupLayout), false, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SfPopupLayout)b).Build());

        private View _content;
        private PopupView _popupView = new PopupView();

        public bool IsOpen { get => (bool)GetValue(IsOpenProperty); set => SetValue(IsOpenProperty, value); }
        public View Content { get => _content; set { _content = value; Build(); } }
        public PopupView PopupView { get => _popupView; set { _popupView = value ?? new PopupView(); Build(); } }

        public void Dismiss() => IsOpen = false;

        private void Build()
        {
            Children.Clear();
            if (_content != null)
                Children.Add(_content);
            if (!IsOpen)
                return;
            _popupView.Build(this);
            Children.Add(_popupView);
        }
    }
}
