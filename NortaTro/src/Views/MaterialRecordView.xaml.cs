/*
 * Code-behind for a Xamarin.Forms page that resolves its view model as binding context and relays
 * MessagingCenter messages to it while visible. Subscriptions are added in OnAppearing and removed
 * in OnDisappearing, after detail views are closed and the position save is awaited. Back presses
 * close detail views and do not navigate back.
 */
using System;
using NortaTro.Helpers;
using NortaTro.ViewModels;
using NortaTro.ViewModels.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NortaTro.Services.KeyboardListener;
using Syncfusion.XForms.TabView;
using NortaTro.Models;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Forms.StyleSheets;

namespace NortaTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MaterialRecordView : ContentPage
    {
        private MaterialRecordViewModel viewModel;

        public MaterialRecordView()
        {
            InitializeComponent();
            // The same instance is kept in viewModel, so the handlers below act on the object the
            // XAML binds to.
            BindingContext = viewModel = ViewModelLocator.Resolve<MaterialRecordViewModel>(); ;
            viewModel.RestrictOrientation();
            NavigationPage.SetTitleView(this, new TitleViewOrderInfo(true, false, true, true, string.Empty, false));
        }

        protected override void OnAppearing()
        {
            // The keyboard message's string is passed to OnKeyDown; subscribing on each appearance
            // is balanced by the unsubscribes in OnDisappearing.
            MessagingCenter.Subscribe<IKeyboardListener, string>(this, "KeyboardListener", (sender, args) =>
            {
                viewModel.OnKeyDown(args);
            });

            // Both rearrange messages come from EditPositionView with a bool and go to the
            // DeliveryNotePositionsView element.
            MessagingCenter.Subscribe<EditPositionView, bool>(this, "RearrangeEditPositionView", (sender, args) =>
            {
                DeliveryNotePositionsView.RearrangeEditPositionView(args);
            });

            MessagingCenter.Subscribe<EditPositionView, bool>(this, "RearrangeEditPositionViewAmount", (sender, args) =>
            {
                DeliveryNotePositionsView.RearrangeEditPositionViewAmount(args);
            });
        }

        protected override async void OnDisappearing()
        {
            viewModel.CloseDetailViews();

            // The unsubscribes below run only after this await completes.
            await viewModel.ExecuteSavePos();

            MessagingCenter.Unsubscribe<IKeyboardListener, string>(this, "KeyboardListener");
            MessagingCenter.Unsubscribe<EditPositionView, bool>(this, "RearrangeEditPositionView");
            MessagingCenter.Unsubscribe<EditPositionView, bool>(this, "RearrangeEditPositionViewAmount");
        }

        protected override bool OnBackButtonPressed()
        {
            viewModel.CloseDetailViews();
            // Returning true marks the press as handled, so the page is not popped.
            return true;
        }

        private void BackButton_Clicked(object sender, EventArgs e)
        {
            // Reuses the back-press logic; its return value is ignored here.
            OnBackButtonPressed();
        }
    }
}
