/*
 * Hands the page's state and actions to a view model resolved through the locator, and passes
 * hardware back presses, the on-screen back button and keyboard messages to it. Keyboard messages
 * are subscribed only while the page is shown. A title view is created on appearing when none is
 * set; on UWP it is cleared on disappearing, so it is rebuilt next time.
 */
using System;
using NortaTro.Helpers;
using NortaTro.Services.KeyboardListener;
using NortaTro.ViewModels;
using NortaTro.ViewModels.Base;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;
using Xamarin.Forms.Xaml;

namespace NortaTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProofOfPerformanceView : ContentPage
    {
        ProofOfPerformanceViewModel viewModel;

        public ProofOfPerformanceView()
        {
            InitializeComponent();

            BindingContext = viewModel = ViewModelLocator.Resolve<ProofOfPerformanceViewModel>();

            viewModel.RestrictOrientation();
        }

        protected override bool OnBackButtonPressed()
        {
            // A back press first closes any open detail views, and navigates back only when none
            // were closed.
            bool detailsClosed = viewModel.CloseDetailViews();

            if (detailsClosed == false)
            {
                viewModel.BackButtonPressed();
            }

            // Returning true marks the press as handled, so the platform never pops the page
            // itself.
            return true;
        }

        void BackButton_Clicked(object sender, EventArgs e)
        {
            OnBackButtonPressed();
        }

        protected override void OnAppearing()
        {
            MessagingCenter.Subscribe<IKeyboardListener, string>(this, "KeyboardListener", (sender, args) =>
            {
                viewModel.OnKeyDown(args);
            });

            if (NavigationPage.GetTitleView(this) == null)
            {
                NavigationPage.SetTitleView(this, new TitleViewOrderInfo(true, false, true, true));
            }
        }

        protected override void OnDisappearing()
        {
            viewModel.CloseDetailViews();

            // Pairs with the subscription in OnAppearing, so keyboard messages stop reaching a
            // hidden page.
            MessagingCenter.Unsubscribe<IKeyboardListener, string>(this, "KeyboardListener");

            if (Device.RuntimePlatform == Device.UWP)
            {
                NavigationPage.SetTitleView(this, null);
            }
        }
    }
}
