/*
 * Builds, in code, the item template for a list of appointments: each item is a vertical stack of
 * eight labels, each bound by property name to one value of the item's binding context. The
 * template holds only a factory, so every displayed item gets its own labels. Names come from
 * AppointmentModel through nameof, so renaming those properties keeps the bindings in step.
 */
using NortaTro.Models;
using NortaTro.Utils;
using NortaTro.ViewModels;
using Syncfusion.XForms.Shimmer;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NortaTro.Views
{
    public partial class DashboardView : ContentView
    {
        private static DataTemplate CreateAppointmentItemTemplate()
        {
            // Xamarin.Forms runs this lambda each time it needs a new item view, so labels are
            // never shared between items.
            return new DataTemplate(() =>
            {
                var staffNameLabel = new Label();
                // With no source given, the binding resolves at runtime against the item's
                // BindingContext; a context without the property leaves the text unset instead of
                // throwing.
                staffNameLabel.SetBinding(Label.TextProperty, nameof(AppointmentModel.StaffName));

                var typeLabel = new Label();
                typeLabel.SetBinding(Label.TextProperty, nameof(AppointmentModel.TypeString));

                var stateLabel = new Label();
                stateLabel.SetBinding(Label.TextProperty, nameof(AppointmentModel.StateString));

                var subjectLabel = new Label();
                subjectLabel.SetBinding(Label.TextProperty, nameof(AppointmentModel.Subject));

                var dateLabel = new Label();
                dateLabel.SetBinding(Label.TextProperty, nameof(AppointmentModel.DateString));

                var orderNumberLabel = new Label();
                orderNumberLabel.SetBinding(Label.TextProperty, nameof(AppointmentModel.OrderNumber));

                var orderNameLabel = new Label();
                orderNameLabel.SetBinding(Label.TextProperty, nameof(AppointmentModel.OrderName1));

                var deliveryAddressLabel = new Label();
                deliveryAddressLabel.SetBinding(Label.TextProperty, nameof(AppointmentModel.OrderAddressDeliveryTextLine));

                // StackLayout defaults to vertical orientation, so the order of Children is the
                // top-to-bottom order on screen.
                return new StackLayout
                {
                    Children =
                    {
                        staffNameLabel,
                        typeLabel,
                        stateLabel,
                        subjectLabel,
                        dateLabel,
                        orderNumberLabel,
                        orderNameLabel,
                        deliveryAddressLabel
                    }
                };
            });
        }
    }
}
