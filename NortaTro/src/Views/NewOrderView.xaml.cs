/*
 * Code-behind for the new-order page: it binds the page to a resolved view model, passes
 * back-button presses to it, and matches typed delivery-country text to a country.
 */
using NortaTro.Helpers;
using NortaTro.Models;
using NortaTro.ViewModels;
using NortaTro.ViewModels.Base;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.ComboBox;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NortaTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewOrderView : ContentPage
    {
        private NewOrderViewModel viewModel;

        public NewOrderView()
        {
            InitializeComponent();

            // The field and the binding context hold the same instance, so the handlers below act
            // on the bound view model.
            BindingContext = viewModel = ViewModelLocator.Resolve<NewOrderViewModel>();

            viewModel.RestrictOrientation();

            NavigationPage.SetTitleView(this, new TitleViewOrderInfo(true, false, true, false, "Neuer Auftrag"));
        }

        protected override bool OnBackButtonPressed()
        {
            viewModel.BackButtonPressed();

            // Returning true stops the default back navigation.
            return true;
        }

        private void AddressDeliveryCountryComboBox_Unfocused(object sender, FocusEventArgs e)
        {
            SfComboBox comboBox = sender as SfComboBox;
            var selectedText = comboBox.Text;
            // If typed text such as "DE" differs from the selected item's Code, the first country
            // with that Code is selected, or null if none matches.
            if (!string.IsNullOrEmpty(selectedText) && selectedText != (comboBox.SelectedItem as CountryModel)?.Code)
                comboBox.SelectedItem = viewModel.Countries.FirstOrDefault(i => i.Code == comboBox.Text);
        }
    }
}
