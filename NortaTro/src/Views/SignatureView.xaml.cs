/*
 * Xamarin.Forms page that resolves and binds its view model, lets it allow landscape, sets a
 * custom title view, and routes both hardware and on-page back presses to the view model.
 */
using NortaTro.Helpers;
using NortaTro.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NortaTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignatureView : ContentPage
    {
        SignatureViewModel viewModel;

        public SignatureView()
        {
            InitializeComponent();

            BindingContext = viewModel = ViewModels.Base.ViewModelLocator.Resolve<SignatureViewModel>();
            viewModel.AllowLandscapeOrientation();
            Xamarin.Forms.NavigationPage.SetTitleView(this, new TitleViewOrderInfo(true, false, true, true));
        }

        protected override bool OnBackButtonPressed()
        {
            viewModel.BackButtonPressed();
            // Returning true suppresses the default page pop, leaving navigation to the view
            // model.
            return true;
        }

        private void BackButton_Clicked(object sender, System.EventArgs e)
        {
            // Shares the hardware back path so both buttons behave alike.
            OnBackButtonPressed();
        }
    }
}
