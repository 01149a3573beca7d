/*
 * Page whose hardware back press and toolbar back button both go to the resolved view model's back
 * handling instead of default navigation, under a custom order-info title view.
 */
using NortaTro.Helpers;
using NortaTro.Models;
using NortaTro.ViewModels;
using NortaTro.ViewModels.Base;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NortaTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditOrderMembersView : ContentPage
    {
        private EditOrderMembersViewModel viewModel;
        public EditOrderMembersView()
        {
            // The view model is set as binding context before InitializeComponent, so XAML
            // bindings resolve against it from the start.
            BindingContext = viewModel = ViewModelLocator.Resolve<EditOrderMembersViewModel>();

            InitializeComponent();
            NavigationPage.SetTitleView(this, new TitleViewOrderInfo(true, false, true, false, "Auftragsbeteiligte", false));
        }

        protected override bool OnBackButtonPressed()
        {
            viewModel.BackButtonPressed();
            // Returning true stops the platform's own back navigation, leaving it to the view
            // model.
            return true;
        }

        void BackButton_Clicked(System.Object sender, System.EventArgs e)
        {
            // Xamarin UWP Bug, für ToolbarItem ohne Datenkontext muss man die Methode OnBackButtonPressed aufrufen.
            OnBackButtonPressed();
        }

        protected override void OnDisappearing()
        {
        }
    }
}
