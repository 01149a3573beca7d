/*
 * Builds the address part of a new-order page in code: a subject entry, then a client address
 * block and a delivery address block. Each block has entries, a country picker, select and edit
 * buttons and an edit switch. Every control gets its data and commands through bindings against
 * the page's BindingContext, which OnAppearing sets to a NewOrderViewModel, so the view holds no
 * address state of its own. Flags on the view model decide which fields are shown or enabled, and
 * the client country picker also calls into the view model when it loses focus.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NortaTro.ViewModels;
using Syncfusion.XForms.Buttons;
using NortaTro.Models;

namespace NortaTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewOrderView : ContentPage
    {
        public NewOrderView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Each appearance replaces the BindingContext with a fresh NewOrderViewModel built
            // with this page, so every binding re-resolves against the new instance and values
            // held by the previous one are no longer shown.
            this.BindingContext = new NewOrderViewModel(this);
        }

        private View CreateAddressSection()
        {
            // Binds the entry's text to a property path on the page's BindingContext. Entry text
            // binds two-way by default, so typing writes back; for example, "AddressClient.Street"
            // updates Street on the object returned by AddressClient.
            Entry CreateEntry(string path)
            {
                var entry = new Entry();
                entry.SetBinding(Entry.TextProperty, path);
                return entry;
            }

            var section = new StackLayout();

            section.Children.Add(CreateEntry("NewOrder.Subject"));

            // Client address
            var selectClientAddressButton = new Button();
            // The client and delivery buttons bind the same command paths and set no
            // CommandParameter, so nothing in the binding tells the command which block was
            // clicked.
            selectClientAddressButton.SetBinding(Button.CommandProperty, "SelectAddressButtonClicked");
            var editClientAddressButton = new Button();
            editClientAddressButton.SetBinding(Button.CommandProperty, "EditAddressButtonClicked");
            section.Children.Add(new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { selectClientAddressButton, editClientAddressButton }
            });

            var clientAddressFields = new StackLayout();
            // One flag drives both visibility and enabling, so the client fields are hidden
            // entirely while not editable. The AddressTextBlock label below has no visibility
            // binding and is shown in both states.
            clientAddressFields.SetBinding(VisualElement.IsVisibleProperty, "AddressClientIsEditable");
            clientAddressFields.SetBinding(VisualElement.IsEnabledProperty, "AddressClientIsEditable");
            clientAddressFields.Children.Add(CreateEntry("AddressClient.Name1"));
            clientAddressFields.Children.Add(CreateEntry("AddressClient.Name2"));
            clientAddressFields.Children.Add(CreateEntry("AddressClient.Name3"));
            clientAddressFields.Children.Add(CreateEntry("AddressClient.Street"));

            var clientCountryPicker = new Picker();
            clientCountryPicker.SetBinding(Picker.ItemsSourceProperty, "Countries");
            clientCountryPicker.SetBinding(Picker.SelectedItemProperty, "AddressClientCountry");
            clientCountryPicker.Unfocused += (sender, e) =>
            {
                // The handler acts only if BindingContext is a NewOrderViewModel with a non-null
                // command. CanExecute and Execute both receive the view model itself as their
                // parameter. The delivery picker has no such handler.
                var viewModel = BindingContext as NewOrderViewModel;
                if (viewModel?.CountryDropDownUnfocusedCommand != null && viewModel.CountryDropDownUnfocusedCommand.CanExecute(viewModel))
                {
                    viewModel.CountryDropDownUnfocusedCommand.Execute(viewModel);
                }
            };
            clientAddressFields.Children.Add(clientCountryPicker);

            clientAddressFields.Children.Add(CreateEntry("AddressClient.ZipCode"));
            clientAddressFields.Children.Add(CreateEntry("AddressClient.Location"));
            section.Children.Add(clientAddressFields);

            var clientAddressLabel = new Label();
            clientAddressLabel.SetBinding(Label.TextProperty, "AddressTextBlock");
            section.Children.Add(clientAddressLabel);

            var clientEditableSwitch = new Switch();
            // IsToggled binds two-way by default, so flipping the switch sets
            // AddressClientIsEditable and shows or hides the client fields above.
            clientEditableSwitch.SetBinding(Switch.IsToggledProperty, "AddressClientIsEditable");
            section.Children.Add(clientEditableSwitch);

            // Delivery address
            var deliverySelection = new StackLayout { Orientation = StackOrientation.Horizontal };
            // The delivery buttons appear only while ShowAddressDeliverySelection is true.
            deliverySelection.SetBinding(VisualElement.IsVisibleProperty, "ShowAddressDeliverySelection");
            var selectDeliveryAddressButton = new Button();
            selectDeliveryAddressButton.SetBinding(Button.CommandProperty, "SelectAddressButtonClicked");
            var editDeliveryAddressButton = new Button();
            editDeliveryAddressButton.SetBinding(Button.CommandProperty, "EditAddressButtonClicked");
            deliverySelection.Children.Add(selectDeliveryAddressButton);
            deliverySelection.Children.Add(editDeliveryAddressButton);
            section.Children.Add(deliverySelection);

            var deliveryEditableSwitch = new Switch();
            // This switch has no visibility binding, so it stays shown even when
            // ShowAddressDeliverySelection hides the delivery buttons and fields.
            deliveryEditableSwitch.SetBinding(Switch.IsToggledProperty, "AddressDeliveryIsEditable");
            section.Children.Add(deliveryEditableSwitch);

            var deliveryAddressFields = new StackLayout();
            // Unlike the client block, visibility here follows ShowAddressDeliverySelection and
            // only enabling follows AddressDeliveryIsEditable. When the fields are not editable,
            // they stay visible but disabled.
            deliveryAddressFields.SetBinding(VisualElement.IsVisibleProperty, "ShowAddressDeliverySelection");
            deliveryAddressFields.SetBinding(VisualElement.IsEnabledProperty, "AddressDeliveryIsEditable");
            deliveryAddressFields.Children.Add(CreateEntry("AddressDelivery.Name1"));
            deliveryAddressFields.Children.Add(CreateEntry("AddressDelivery.Name2"));
            deliveryAddressFields.Children.Add(CreateEntry("AddressDelivery.Name3"));
            deliveryAddressFields.Children.Add(CreateEntry("AddressDelivery.Street"));

            var deliveryCountryPicker = new Picker();
            deliveryCountryPicker.SetBinding(Picker.ItemsSourceProperty, "Countries");
            deliveryCountryPicker.SetBinding(Picker.SelectedItemProperty, "AddressDeliveryCountry");
            deliveryAddressFields.Children.Add(deliveryCountryPicker);

            // The delivery block ends with zip code and location entries, like the client block.
            deliveryAddressFields.Children.Add(CreateEntry("AddressDelivery.ZipCode"));
            deliveryAddressFields.Children.Add(CreateEntry("AddressDelivery.Location"));
            section.Children.Add(deliveryAddressFields);

            return section;
        }
    }
}
