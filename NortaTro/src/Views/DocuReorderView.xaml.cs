/*
 * Page that binds to a resolved view model and sends both hardware and on-screen back presses to
 * its BackButtonPressed.
 */
using NortaTro.Helpers;
using NortaTro.ViewModels;
using NortaTro.ViewModels.Base;
using System;
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NortaTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocuReorderView : ContentPage
    {
        #region ViewModel
        private DocuReorderViewModel viewModel;
        #endregion

        public DocuReorderView()
        {
            InitializeComponent();
            // Kept in a field as well as bound, so the back handlers can call it directly.
            this.BindingContext = viewModel = ViewModelLocator.Resolve<DocuReorderViewModel>();
            NavigationPage.SetTitleView(this, new TitleViewOrderInfo(true, false, true, true, "", false));
        }

        #region Override Methods
        protected override bool OnBackButtonPressed()
        {
            viewModel.BackButtonPressed();
            // Returning true marks the press as handled, so the platform does not pop the page
            // itself.
            return true;
        }

        [SuppressMessage("ReSharper", "RedundantOverriddenMember")]
        protected override void OnDisappearing()
        {
        }

        public void BackButton_Clicked(object sender, EventArgs e)
        {
            // Takes the same path as the hardware button; the returned flag is ignored.
            OnBackButtonPressed();
        }

        #endregion
    }
}
