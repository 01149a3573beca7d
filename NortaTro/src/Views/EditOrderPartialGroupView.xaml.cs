using NortaTro.ViewModels;
using NortaTro.ViewModels.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NortaTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditOrderPartialGroupView : ContentPage
    {
        EditOrderPartialGroupViewModel viewModel;

        public EditOrderPartialGroupView()
        {
            this.InitializeComponent();
            // The same instance is kept in viewModel so the back button and orientation calls
            // reach the bound view model.
            this.BindingContext = viewModel = ViewModelLocator.Resolve<EditOrderPartialGroupViewModel>();

            /* Setze zur Eingabe des Titels die benutzerdefinierte Titelansicht */
            NavigationPage.SetTitleView(this, new Helpers.TitleViewOrderInfo(true, false, true, true, "", false));
            viewModel.RestrictOrientation();
            // Index 1 is the second tab, so the page opens on the delivery note positions rather
            // than the name and description fields.
            tabView.SelectedIndex = 1;
        }

        /// <summary>
        /// Returning true keeps the default back navigation from running; going back only happens
        /// when CloseDetailViews returns false, so an open detail view is closed first.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // ist ein Detail-View geöffnet, wird dieser geschlossen
            if (!viewModel.CloseDetailViews())
            {
                viewModel.BackButtonPressed();
            }

            // true als Return heißt, dass die Hardware-Backbutton oder Geste nicht das eigentlich von uns aufgerufene popAsync ausführt, sondern die OnBackButtonPressed
            return true;
        }
    }
}
