/*
 * Binds a picker's selection, open state and closed command to the staff-filter members of the
 * view model in its binding context, so any picker type can be wired by passing its own
 * properties.
 */
using NortaTro.Common;
using NortaTro.Models;
using NortaTro.ViewModels;
using Syncfusion.SfCalendar.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NortaTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SchedulerView : ContentView
    {
        #region Staff Filter Bindings
        private static void ApplyStaffFilterBindings(BindableObject picker, BindableProperty selectedItemProperty, BindableProperty isOpenProperty, BindableProperty closedCommandProperty)
        {
            // Two-way, so the user's choice writes back to the filter value.
            picker.SetBinding(selectedItemProperty, new Binding(nameof(MainViewModel.SelectedAppointmentStaffFilter), BindingMode.TwoWay));
            picker.SetBinding(isOpenProperty, new Binding(nameof(MainViewModel.AppointmentsStaffFilterPickerIsOpen), BindingMode.TwoWay));
            // Default mode: the command flows from the view model to the picker.
            picker.SetBinding(closedCommandProperty, new Binding(nameof(MainViewModel.AppointmentStaffFilterPickerClosedCommand)));
        }
        #endregion
    }
}
