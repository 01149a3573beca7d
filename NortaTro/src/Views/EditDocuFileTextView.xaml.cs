/*
 * Shows an editor page whose binding context is a resolved view model; it hides the default back
 * button, adds a custom title view, and sends both hardware and on-screen back presses to the view
 * model.
 */
#region

using NortaTro.ViewModels;
using NortaTro.ViewModels.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

#endregion

namespace NortaTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditDocuFileTextView
    {
        #region Construction

        public EditDocuFileTextView()
        {
            InitializeComponent();
            NavigationPage.SetHasBackButton(this, false);

            // The same instance is kept in the field so the back handlers can call it.
            BindingContext = viewModel = ViewModelLocator.Resolve<EditDocuFileTextViewModel>();

            NavigationPage.SetTitleView(this,
                                        new Helpers.TitleViewOrderInfo(true, false, true, true, "", false));
        }

        #endregion

        #region Events

        protected override bool OnBackButtonPressed()
        {
            viewModel.BackButtonPressed();
            // Returning true marks the press as handled, so the page is not popped automatically.
            return true;
        }

        public void BackButton_Clicked(object sender, System.EventArgs e)
        {
            // Routes the on-screen button through the hardware back path.
            OnBackButtonPressed();
        }
        private void ClearTextButton_Clicked(object sender, System.EventArgs e)
        {
            subjectEditor.Text = "";
        }
        #endregion

        #region Privates

        private readonly EditDocuFileTextViewModel viewModel;

        #endregion
    }
}
