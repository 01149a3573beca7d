/*
 * Hosts a barcode scanner page whose scan results and back presses are both handed to a view model
 * resolved from the locator, which also serves as the binding context.
 */
using NortaTro.Helpers;
using NortaTro.ViewModels;
using NortaTro.ViewModels.Base;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;
using ZXing.Net.Mobile.Forms;

namespace NortaTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BarcodeScanningView : ContentPage
    {
        private BarcodeScanningViewModel viewModel;

        public BarcodeScanningView()
        {
            InitializeComponent();

            BindingContext = viewModel = ViewModelLocator.Resolve<BarcodeScanningViewModel>();

            NavigationPage.SetTitleView(this, new TitleViewOrderInfo(true,false, true,true));

            viewModel.RestrictOrientation();

            scannerView.OnScanResult += ScannerView_OnScanResult;

        }

        private async void ScannerView_OnScanResult(Result result)
        {
            // Null results are ignored, so the scan command only ever receives decoded text.
            if (result != null)
                await viewModel.ExecuteScanCommand(result.Text);
        }

        private void BackButton_Clicked(object sender, EventArgs e)
        {
            // Routes the on-page back button through the same path as the hardware back key.
            OnBackButtonPressed();
        }

        protected override bool OnBackButtonPressed()
        {
            viewModel.BackButtonPressed();
            // Returning true marks the back press as handled, so the default page pop does not
            // happen.
            return true;
        }
    }
}
