/*
 * Code-behind for the settings page. It resolves its view model, sets a custom title bar and asks
 * the view model to restrict orientation. Back presses first try to close open detail views and
 * otherwise go home. While the page is visible, keyboard messages are forwarded to the view model.
 */
using System;
using NortaTro.Converters;
using NortaTro.Helpers;
using NortaTro.Models;
using NortaTro.Services.KeyboardListener;
using NortaTro.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microsoft.AppCenter.Analytics;
using Xamarin.Essentials;

namespace NortaTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsView : ContentPage
    {
        #region ViewModel

        SettingsViewModel viewModel;

        #endregion

        public StringToBoolConverter _string2boolConverter;

        public SettingsView()
        {
            InitializeComponent();

            // The same instance serves as binding context and as the field, so bindings and event
            // handlers act on one object.
            BindingContext = viewModel = ViewModels.Base.ViewModelLocator.Resolve<SettingsViewModel>();

            _string2boolConverter = new StringToBoolConverter();

            NavigationPage.SetTitleView(this, new TitleViewOrderInfo(true, false, true, false, "Einstellungen", false));

            viewModel.RestrictOrientation();
        }

        protected override bool OnBackButtonPressed()
        {
            // Überschreibt den Button in der Toolbar - Wird sowohl bei Apple Back Bottons gerufen wie auch beim Android
            if(!viewModel.CloseDetailViews())
            {
                // This runs only when CloseDetailViews reports that nothing was closed.
                viewModel.HomeAsync(false);
            }

            return true; // Never close the app
        }

        private void BackButton_Clicked(object sender, EventArgs e)
        {
            // This routes the toolbar button through the same logic as the hardware back button.
            OnBackButtonPressed();
        }

        protected override void OnAppearing()
        {
            // This is paired with the Unsubscribe in OnDisappearing, so key strings reach the view
            // model only while this page is shown.
            MessagingCenter.Subscribe<IKeyboardListener, string>(this, "KeyboardListener", (sender, args) =>
            {
                viewModel.OnKeyDown(args);
            });
        }

        protected override void OnDisappearing()
        {
            MessagingCenter.Unsubscribe<IKeyboardListener, string>(this, "KeyboardListener");
        }

        async void HomeButton_Clicked(System.Object sender, System.EventArgs e)
        {
            // This pops straight to the root page and skips the detail-view check in
            // OnBackButtonPressed.
            await Navigation.PopToRootAsync();
        }
    }
}
