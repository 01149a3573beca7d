/*
 * Hosts the new-email page and binds it to a view model from the locator, which also handles back
 * presses. While the page is visible, it listens for a view-model message that empties both
 * recipient autocomplete boxes. It drops that subscription when the page disappears.
 */
using NortaTro.ViewModels;
using NortaTro.ViewModels.Base;
using System;
using NortaTro.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NortaTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewEmailView : ContentPage
    {
        private readonly NewEmailViewModel viewModel;

        public INavigationService NavigationService;

        public NewEmailView()
        {
            InitializeComponent();
            // Assigning the field and BindingContext together makes the bindings and the handlers
            // below use one view model instance.
            BindingContext = viewModel = ViewModelLocator.Resolve<NewEmailViewModel>();
            viewModel.RestrictOrientation();
            NavigationPage.SetTitleView(this, new Helpers.TitleViewOrderInfo(true, false, true, true, "", false));
        }

        protected override bool OnBackButtonPressed()
        {
            viewModel.BackButtonPressed();
            // Returning true marks the hardware back press as handled, so the page is not popped
            // on its own.
            return true;
        }

        protected override void OnAppearing()
        {
            MessagingCenter.Subscribe<NewEmailViewModel>(this, "ClearEmailRecipientsAutoComplete", (sender) => 
            {
                try
                {
                    EmailRecipientsAutoComplete.Clear();
                    EmailRecipientsCCAutoComplete.Clear();
                }
                catch (Exception)
                {

                }
            });
        }

        protected override void OnDisappearing()
        {
            MessagingCenter.Unsubscribe<NewEmailViewModel>(this, "ClearEmailRecipientsAutoComplete");
        }
    }
}
