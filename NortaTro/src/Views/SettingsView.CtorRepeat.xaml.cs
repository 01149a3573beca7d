/*
 * Settings page that hides the navigation back button and, each time it appears, refreshes the
 * embedded password-change view's value-dependent properties.
 */
using Xamarin.Forms;

using NortaTro.Helpers;
using NortaTro.Resx;
using NortaTro.ViewModels;

namespace NortaTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsView : ContentPage
    {
        public SettingsView()
        {
            InitializeComponent();
            // The attached property hides the back button when this page is shown inside a
            // NavigationPage.
            this.SetValue(NavigationPage.HasBackButtonProperty, false);
        }

        #region onvisible
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, not once in the constructor.
            changePasswordView.SetValueDependentProperties();
        }
        #endregion
    }
}
