/*
 * Hosts the delivery-note editing page. It passes hardware and on-screen back presses and keyboard
 * messages to its view model, and relays rearrange messages from EditPositionView to the embedded
 * positions view. Subscriptions are added in OnAppearing and removed in OnDisappearing, so
 * messages reach the page only while it is shown.
 */
using System;
using Xamarin.Forms;
using NortaTro.ViewModels;
using NortaTro.Helpers;
using NortaTro.ViewModels.Base;
using NortaTro.Services.KeyboardListener;

namespace NortaTro.Views
{
    public partial class EditDeliveryNoteView : ContentPage
    {
        private EditDeliveryNoteViewModel viewModel;

        public EditDeliveryNoteView()
        {
            InitializeComponent();
            
            // The default back button is hidden, so back handling goes through OnBackButtonPressed
            // below.
            NavigationPage.SetHasBackButton(this, false);
            
            // The view model is resolved once and kept in the field, so the bindings and every
            // handler below share one instance.
            BindingContext = viewModel = ViewModelLocator.Resolve<EditDeliveryNoteViewModel>();
            viewModel.RestrictOrientation();
            NavigationPage.SetTitleView(this, new TitleViewOrderInfo(true, false, true, true, "", false));
        }

        async void HomeButtonClicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new MainView());
        }

        protected override bool OnBackButtonPressed()
        {
            // A back press first closes any open detail view. Only when CloseDetailViews returns
            // false does the view model handle leaving the page.
            if (!viewModel.CloseDetailViews())
            {
                viewModel.BackButtonPressed();
            }
            // Returning true marks the press as handled, so the platform never performs its own
            // back navigation.
            return true;
            
        }

        private void BackButton_Clicked(object sender, EventArgs e)
        {
            OnBackButtonPressed();
        }

        protected override void OnAppearing()
        {
            MessagingCenter.Subscribe<IKeyboardListener, string>(this, "KeyboardListener", (sender, args) =>
            {
                viewModel.OnKeyDown(args);
            });

            MessagingCenter.Subscribe<EditPositionView, bool>(this, "RearrangeEditPositionView", (sender, args) =>
            {
                DeliveryNotePositionsView.RearrangeEditPositionView(args);
            });

            MessagingCenter.Subscribe<EditPositionView, bool>(this, "RearrangeEditPositionViewAmount", (sender, args) =>
            {
                DeliveryNotePositionsView.RearrangeEditPositionViewAmount(args);
            });

        }

        protected override void OnDisappearing()
        {
            // Detail views are closed on leaving the page. The returned flag is ignored here.
            viewModel.CloseDetailViews();
            MessagingCenter.Unsubscribe<EditPositionView, bool>(this, "RearrangeEditPositionView");
            MessagingCenter.Unsubscribe<EditPositionView, bool>(this, "RearrangeEditPositionViewAmount");
            MessagingCenter.Unsubscribe<IKeyboardListener, string>(this, "KeyboardListener");
        }
    }
}
