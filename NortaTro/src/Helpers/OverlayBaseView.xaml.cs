using System;
using NortaTro.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NortaTro.Helpers
{
    /// <summary>
    /// The overlay above a page: it shows the view model's OverlayContent while OverlayIsVisible
    /// (ViewModelBase.ShowOverlay) in its ContentView "content", with a close button.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OverlayBaseView : ContentView
    {
        public OverlayBaseView()
        {
            InitializeComponent();
        }

        private void CloseOverlayButton_Clicked(object sender, EventArgs e)
        {
            (BindingContext as ViewModelBase)?.CloseDetailViews();
        }
    }
}
