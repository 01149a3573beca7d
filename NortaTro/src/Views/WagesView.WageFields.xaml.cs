/*
 * Builds, in code, a vertical column of input controls for editing one wage entry and the field
 * settings of its wage type. Each control is tied by name to a property or command of the page's
 * binding context and has no handler of its own. The method only creates and wires controls, and
 * all state lives in the bound object, which must expose every named path for its control to work.
 * The text block buttons share two commands and pass a field name as parameter, so one handler per
 * command serves several fields.
 */
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;

namespace NortaTro.Views
{
    public partial class WagesView : ContentPage
    {
        /// <summary>
        /// Returns a new control tree on every call, so calling it twice gives two independent sets
        /// of controls bound to the same properties; the caller decides where the section is
        /// placed.
        /// </summary>
        private View CreateWageSettingsSection()
        {
            var wage2GroupButton = new Button { Text = "Lohngruppe 2" };
            // Command is bound rather than assigned, so the button reads its ICommand from the
            // binding context at runtime; if the name does not resolve, Xamarin.Forms leaves the
            // command null and a tap does nothing instead of throwing.
            wage2GroupButton.SetBinding(Button.CommandProperty, new Binding("WageGroup2ButtonClicked"));

            var wage2GroupCheckBox = new SfCheckBox();
            // TwoWay lets a tap write the new checked state back into Wage2GroupIsChecked; the
            // other direction only refreshes the box when the source raises PropertyChanged for
            // that name.
            wage2GroupCheckBox.SetBinding(SfCheckBox.IsCheckedProperty, new Binding("Wage2GroupIsChecked", BindingMode.TwoWay));

            var wage3Editor = new Entry();
            // Nested path: the entry edits Name on whatever object SelectedWage3Group currently
            // holds; while that property is null there is no object to write into, so typed text
            // does not reach the source.
            wage3Editor.SetBinding(Entry.TextProperty, new Binding("SelectedWage3Group.Name", BindingMode.TwoWay));

            var wage3GroupButton = new Button { Text = "Lohngruppe 3" };
            wage3GroupButton.SetBinding(Button.CommandProperty, new Binding("WageGroup3ButtonClicked"));

            var wage3GroupCheckBox = new SfCheckBox();
            wage3GroupCheckBox.SetBinding(SfCheckBox.IsCheckedProperty, new Binding("Wage3GroupIsChecked", BindingMode.TwoWay));

            var orderPartialGroupEditor = new Entry();
            orderPartialGroupEditor.SetBinding(Entry.TextProperty, new Binding("OrderPartialGroupButtonName", BindingMode.TwoWay));

            var orderPartialGroupButton = new Button { Text = "Abschnitt" };
            orderPartialGroupButton.SetBinding(Button.CommandProperty, new Binding("OrderPartialGroupButtonClicked"));

            var orderPartialGroupSwitch = new Switch();
            // The switch and OrderPartialGroupIsVisible mirror each other, so toggling here
            // changes the flag directly; whatever reacts to that flag lives in the bound object.
            orderPartialGroupSwitch.SetBinding(Switch.IsToggledProperty, new Binding("OrderPartialGroupIsVisible", BindingMode.TwoWay));

            var appointmentStateEditor = new Entry();
            appointmentStateEditor.SetBinding(Entry.TextProperty, new Binding("SelectedAppointmentState.Name", BindingMode.TwoWay));

            var appointmentStateButton = new Button { Text = "Terminstatus" };
            appointmentStateButton.SetBinding(Button.CommandProperty, new Binding("AppointmentStateButtonClicked"));

            var wageOnAppointmentSwitch = new Switch();
            wageOnAppointmentSwitch.SetBinding(Switch.IsToggledProperty, new Binding("IsWageOnAppointment", BindingMode.TwoWay));

            var billableCheckBox = new CheckBox();
            // Billable is read and written on WageToEdit, so once WageToEdit is replaced and
            // change notification is raised, this checkbox follows the new instance without
            // rebuilding the section.
            billableCheckBox.SetBinding(CheckBox.IsCheckedProperty, new Binding("WageToEdit.Billable", BindingMode.TwoWay));

            var billableVisibleSwitch = new Switch();
            // Unlike the checkbox above it, this switch edits a page-level flag,
            // CheckBoxBillableIsVisible, not a property of the wage itself.
            billableVisibleSwitch.SetBinding(Switch.IsToggledProperty, new Binding("CheckBoxBillableIsVisible", BindingMode.TwoWay));

            var afterEffortCheckBox = new CheckBox();
            afterEffortCheckBox.SetBinding(CheckBox.IsCheckedProperty, new Binding("WageToEdit.AfterEffort", BindingMode.TwoWay));

            var afterEffortVisibleSwitch = new Switch();
            afterEffortVisibleSwitch.SetBinding(Switch.IsToggledProperty, new Binding("CheckBoxAfterEffortIsVisible", BindingMode.TwoWay));

            var fieldDescriptionSwitch = new Switch();
            fieldDescriptionSwitch.SetBinding(Switch.IsToggledProperty, new Binding("FieldDescriptionIsVisible", BindingMode.TwoWay));

            var fieldDescriptionNameEditor = new Entry();
            // Binds to settingFieldNameDescription exactly as written; binding paths are
            // case-sensitive, so the bound object needs a public property with this exact
            // spelling.
            fieldDescriptionNameEditor.SetBinding(Entry.TextProperty, new Binding("settingFieldNameDescription", BindingMode.TwoWay));

            var obligatoryDescriptionCheckBox = new CheckBox();
            // Obligatory flags sit on SelectedWageType, not WageToEdit, so the type's setting and
            // the edited wage can come from different objects.
            obligatoryDescriptionCheckBox.SetBinding(CheckBox.IsCheckedProperty, new Binding("SelectedWageType.ObligatoryDescription", BindingMode.TwoWay));

            // Each text block button passes the name of its field.
            var getDescriptionTextBlockButton = new Button { Text = "Textblock Beschreibung", CommandParameter = "Description" };
            // CommandParameter is set in the initializer before the command is bound, so the first
            // CanExecute check already receives the field name.
            getDescriptionTextBlockButton.SetBinding(Button.CommandProperty, new Binding("GetTextBlockButtonClicked"));

            var addDescriptionTextBlockButton = new Button { Text = "Beschreibung als Textblock", CommandParameter = "Description" };
            addDescriptionTextBlockButton.SetBinding(Button.CommandProperty, new Binding("AddTextBlockButtonClicked"));

            var descriptionEditor = new Editor();
            descriptionEditor.SetBinding(Editor.TextProperty, new Binding("WageToEdit.Description", BindingMode.TwoWay));

            var descriptionChangedButton = new Button();
            // A tap runs PossiblyMandatoryFieldsChangedCommand with no parameter; the info section
            // below binds a second button to the same command, so the parameter cannot tell the
            // handler which field changed.
            descriptionChangedButton.SetBinding(Button.CommandProperty, new Binding("PossiblyMandatoryFieldsChangedCommand"));

            var fieldInfoSwitch = new Switch();
            fieldInfoSwitch.SetBinding(Switch.IsToggledProperty, new Binding("FieldInfoIsVisible", BindingMode.TwoWay));

            var fieldInfoNameEditor = new Entry();
            fieldInfoNameEditor.SetBinding(Entry.TextProperty, new Binding("settingFieldNameInfo", BindingMode.TwoWay));

            var obligatoryInfoCheckBox = new CheckBox();
            obligatoryInfoCheckBox.SetBinding(CheckBox.IsCheckedProperty, new Binding("SelectedWageType.ObligatoryInfo", BindingMode.TwoWay));

            var getInfoTextBlockButton = new Button { Text = "Textblock Info", CommandParameter = "Info" };
            // Same commands as the description buttons; only the parameter "Info" differs, and it
            // is the only thing telling the handler which field is meant.
            getInfoTextBlockButton.SetBinding(Button.CommandProperty, new Binding("GetTextBlockButtonClicked"));

            var addInfoTextBlockButton = new Button { Text = "Info als Textblock", CommandParameter = "Info" };
            addInfoTextBlockButton.SetBinding(Button.CommandProperty, new Binding("AddTextBlockButtonClicked"));

            var infoEditor = new Editor();
            infoEditor.SetBinding(Editor.TextProperty, new Binding("WageToEdit.Info", BindingMode.TwoWay));

            var infoChangedButton = new Button();
            infoChangedButton.SetBinding(Button.CommandProperty, new Binding("PossiblyMandatoryFieldsChangedCommand"));

            var fieldDescriptionOrderSwitch = new Switch();
            // The third field group repeats the pattern of a visibility switch, a name entry and
            // an obligatory checkbox on SelectedWageType.
            fieldDescriptionOrderSwitch.SetBinding(Switch.IsToggledProperty, new Binding("FieldDescriptionOrderIsVisible", BindingMode.TwoWay));

            var fieldDescriptionOrderNameEditor = new Entry();
            fieldDescriptionOrderNameEditor.SetBinding(Entry.TextProperty, new Binding("settingFieldNameDescriptionOrder", BindingMode.TwoWay));

            var obligatoryDescriptionOrderCheckBox = new CheckBox();
            obligatoryDescriptionOrderCheckBox.SetBinding(CheckBox.IsCheckedProperty, new Binding("SelectedWageType.ObligatoryDescriptionOrder", BindingMode.TwoWay));

            var getDescriptionOrderTextBlockButton = new Button { Text = "Textblock Beschreibung Auftrag", CommandParameter = "DescriptionOrder" };
            getDescriptionOrderTextBlockButton.SetBinding(Button.CommandProperty, new Binding("GetTextBlockButtonClicked"));

            // Children are stacked top to bottom in list order, which is the on-screen order;
            // moving a control here moves it visually but leaves every binding unchanged.
            return new StackLayout
            {
                Children =
                {
                    wage2GroupButton,
                    wage2GroupCheckBox,
                    wage3Editor,
                    wage3GroupButton,
                    wage3GroupCheckBox,
                    orderPartialGroupEditor,
                    orderPartialGroupButton,
                    orderPartialGroupSwitch,
                    appointmentStateEditor,
                    appointmentStateButton,
                    wageOnAppointmentSwitch,
                    billableCheckBox,
                    billableVisibleSwitch,
                    afterEffortCheckBox,
                    afterEffortVisibleSwitch,
                    fieldDescriptionSwitch,
                    fieldDescriptionNameEditor,
                    obligatoryDescriptionCheckBox,
                    getDescriptionTextBlockButton,
                    addDescriptionTextBlockButton,
                    descriptionEditor,
                    descriptionChangedButton,
                    fieldInfoSwitch,
                    fieldInfoNameEditor,
                    obligatoryInfoCheckBox,
                    getInfoTextBlockButton,
                    addInfoTextBlockButton,
                    infoEditor,
                    infoChangedButton,
                    fieldDescriptionOrderSwitch,
                    fieldDescriptionOrderNameEditor,
                    obligatoryDescriptionOrderCheckBox,
                    getDescriptionOrderTextBlockButton
                }
            };
        }
    }
}
