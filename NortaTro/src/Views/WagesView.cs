/*
 * Builds the wages screen's selection controls in code and binds them to the view model by path.
 * InitializePickerBindings adds six dialog pickers, made by CreateSelectionPicker, to mainGrid. It
 * then binds the existing TimeFromPicker and adds a command button to mainStackLayout. Each path
 * is a nameof string on WagesViewModel, so it is only a member name and resolves against the
 * view's binding context at runtime.
 */
using NortaTro.Helpers;
using NortaTro.ViewModels;
using Syncfusion.SfPicker.XForms;
using Xamarin.Forms;

namespace NortaTro.Views {
    
    
    /// <summary>
    /// WagesView
    /// </summary>
    public partial class WagesView {

        /// <summary>
        /// None of the added pickers gets a grid row or column, so each sits in mainGrid's first
        /// cell and appears as a popup only when its open flag becomes true.
        /// </summary>
        private void InitializePickerBindings() {
            // Wage type and appointment state pass null for the header, so those two pickers keep
            // the control's default header text.
            mainGrid.Children.Add(CreateSelectionPicker(nameof(WagesViewModel.WageTypeList), nameof(WagesViewModel.SelectedWageType), null, nameof(WagesViewModel.WageTypePickerIsOpen)));
            mainGrid.Children.Add(CreateSelectionPicker(nameof(WagesViewModel.Wage1Groups), nameof(WagesViewModel.SelectedWage1Group), nameof(WagesViewModel.settingWageGroup1Name), nameof(WagesViewModel.WageGroup1PickerIsOpen)));
            mainGrid.Children.Add(CreateSelectionPicker(nameof(WagesViewModel.Wage2Groups), nameof(WagesViewModel.SelectedWage2Group), nameof(WagesViewModel.settingWageGroup2Name), nameof(WagesViewModel.WageGroup2PickerIsOpen)));
            mainGrid.Children.Add(CreateSelectionPicker(nameof(WagesViewModel.Wage3Groups), nameof(WagesViewModel.SelectedWage3Group), nameof(WagesViewModel.settingWageGroup3Name), nameof(WagesViewModel.WageGroup3PickerIsOpen)));
            mainGrid.Children.Add(CreateSelectionPicker(nameof(WagesViewModel.AppointmentStates), nameof(WagesViewModel.SelectedAppointmentState), null, nameof(WagesViewModel.AppointmentStatePickerIsOpen)));
            mainGrid.Children.Add(CreateSelectionPicker(nameof(WagesViewModel.OrderPartialGroups), nameof(WagesViewModel.SelectedOrderPartialGroup), nameof(WagesViewModel.OrderPartialGroupName), nameof(WagesViewModel.OrderPartialGroupPickerIsOpen)));

            // Selection and open state are two-way, so the view model can preset a time or open
            // the picker, and user choices flow back.
            TimeFromPicker.SetBinding(TimeSelectionPicker.SelectedItemProperty, nameof(WagesViewModel.PickerStartTime), BindingMode.TwoWay);
            TimeFromPicker.SetBinding(TimeSelectionPicker.IsOpenProperty, nameof(WagesViewModel.TimeFromPickerIsOpen), BindingMode.TwoWay);
            TimeFromPicker.SetBinding(TimeSelectionPicker.SelectionChangedCommandProperty, nameof(WagesViewModel.TimeFromPickerChangedCommand));

            // The button has no layout set here; it only forwards taps to the bound command.
            var setStartTimeNowButton = new Button { Text = "Jetzt" };
            setStartTimeNowButton.SetBinding(Button.CommandProperty, nameof(WagesViewModel.SetStartTimeNowButtonClicked));
            mainStackLayout.Children.Add(setStartTimeNowButton);

            TimeFromPicker.SetBinding(TimeSelectionPicker.ClosedCommandProperty, nameof(WagesViewModel.TimeFromPickerClosedCommand));
        }

        private static SfPicker CreateSelectionPicker(string itemsSourcePath, string selectedItemPath, string headerTextPath, string isOpenPath) {
            // DisplayMemberPath makes each item show its Name property, so every list bound here
            // needs items with that member.
            var picker = new SfPicker { PickerMode = PickerMode.Dialog, DisplayMemberPath = "Name" };
            picker.SetBinding(SfPicker.ItemsSourceProperty, itemsSourcePath);
            picker.SetBinding(SfPicker.SelectedItemProperty, selectedItemPath, BindingMode.TwoWay);
            if (headerTextPath != null) {
                picker.SetBinding(SfPicker.HeaderTextProperty, headerTextPath);
            }
            // With two-way IsOpen, the view model can open the dialog by setting its flag, and
            // closing the dialog writes false back.
            picker.SetBinding(SfPicker.IsOpenProperty, isOpenPath, BindingMode.TwoWay);
            return picker;
        }
    }
}
