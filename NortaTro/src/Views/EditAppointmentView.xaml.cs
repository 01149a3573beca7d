/*
 * Edit-appointment page: it binds to a view model from the locator, fixes the screen orientation,
 * sets a custom title view, and passes every back press to the view model.
 */
using NortaTro.ViewModels;
using NortaTro.ViewModels.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NortaTro.Helpers;

namespace NortaTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditAppointmentView : ContentPage
    {
        private EditAppointmentViewModel viewModel;

        public EditAppointmentView()
        {
            // Set before InitializeComponent so the bindings the XAML creates already find the
            // view model as their context.
            BindingContext = viewModel = ViewModelLocator.Resolve<EditAppointmentViewModel>();
            InitializeComponent();
            viewModel.RestrictOrientation();
            NavigationPage.SetTitleView(this, new TitleViewOrderInfo(true, false, true, false, "Termin bearbeiten", false));
        }

        protected override bool OnBackButtonPressed()
        {
            viewModel.BackButtonPressed();
            // Returning true marks the press as handled, so the page is not popped automatically.
            return true;
        }

        private void BackButton_Clicked(object sender, System.EventArgs e)
        {
            // Gives this button the same handling as the hardware back button.
            OnBackButtonPressed();
        }

        protected override void OnDisappearing()
        {
        }
    }
}
