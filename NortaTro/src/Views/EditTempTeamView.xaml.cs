/*
 * Binds the page to a view model resolved from the locator and sets a custom title view. Each time
 * the page appears it checks NFC, warns through the view model if NFC is unavailable or disabled,
 * and then subscribes the view model's events. It unsubscribes them when the page disappears.
 */
using System;
using NortaTro.ViewModels;
using NortaTro.ViewModels.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NortaTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditTempTeamView : ContentPage
    {
        private bool _deviceIsListening;
        /// <summary>
        /// The setter raises change notification on every assignment, even when the value is
        /// unchanged.
        /// </summary>
        public bool DeviceIsListening
        {
            get => _deviceIsListening;
            set
            {
                _deviceIsListening = value;
                OnPropertyChanged(nameof(DeviceIsListening));
            }
        }

        private EditTempTeamViewModel viewModel;
        public EditTempTeamView() : base()
        {
            InitializeComponent();
            BindingContext = viewModel = ViewModelLocator.Resolve<EditTempTeamViewModel>();

            NavigationPage.SetTitleView(this, new NortaTro.Helpers.TitleViewOrderInfo(true, false, true, false, "Tagesteam bearbeiten", false));
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // This runs whether or not NFC support led OnAppearing to subscribe.
            viewModel.UnsubscribeEvents();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (Plugin.NFC.CrossNFC.IsSupported)
            {
                // Both checks run in turn, so an unavailable and disabled device gets two awaited
                // warnings. Subscription still follows either way.
                if (!Plugin.NFC.CrossNFC.Current.IsAvailable)
                {
                    await viewModel.ShowNFCWarning("NFC ist nicht verfügbar.");
                }
                if (!Plugin.NFC.CrossNFC.Current.IsEnabled)
                {
                    await viewModel.ShowNFCWarning("NFC ist deaktiviert.");
                }
                viewModel.SubscribeEvents();
            }
        }
    }
}
