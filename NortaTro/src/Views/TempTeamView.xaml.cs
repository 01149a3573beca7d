/*
 * Scanning page that warns when NFC is unavailable or disabled and ties its view model's event
 * subscriptions to page visibility: subscribed on appearing, stopped and unsubscribed on
 * disappearing.
 */
using NortaTro.ViewModels;
using NortaTro.ViewModels.Base;
using Plugin.NFC;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NortaTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TempTeamView : ContentPage
    {
        TempTeamViewModel viewModel;

        public TempTeamView()
        {
            BindingContext = viewModel = ViewModelLocator.Resolve<TempTeamViewModel>();

            InitializeComponent();

            // The assignment inside the argument list also sets the page Title to the same text it
            // passes.
            NavigationPage.SetTitleView(this, new Helpers.TitleViewOrderInfo(true, false, true, false, Title = "Personal scannen", false));
        }



        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (CrossNFC.IsSupported)
            {
                if (!CrossNFC.Current.IsAvailable) await viewModel.ShowWarning("NFC ist nicht verfügbar.");
                if (!CrossNFC.Current.IsEnabled) await viewModel.ShowWarning("NFC ist deaktiviert.");
                // Subscription happens whenever NFC is supported, even after a warning.
                viewModel.SubscribeEvents();
            }
        }

        protected override bool OnBackButtonPressed()
        {
            viewModel.BackButtonPressed();
            // Returning the base result keeps the default back navigation.
            return base.OnBackButtonPressed();
        }

        protected override async void OnDisappearing()
        {
            base.OnDisappearing();
            // Listening is awaited to stop before events are unsubscribed.
            await viewModel.NFCStopListening();

            viewModel.UnsubscribeEvents();
        }
    }
}
