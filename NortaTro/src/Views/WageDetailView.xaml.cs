/*
 * Shows one wage entry and its order by copying model values into the named XAML controls. Setting
 * Wage or Order stores the model and, when it is non-null, refreshes only that model's controls,
 * so setting null leaves the old display in place. The wage refresh also hands the wage to the
 * edit and delete buttons' command behaviors, so their commands act on the entry shown. The two
 * refreshes touch separate controls, so either property may be set first.
 */
using Syncfusion.XForms.Buttons;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using NortaTro.Models;
using NortaTro.Converters;
using Xamarin.Forms.Internals;
using NortaTro.ViewModels;

namespace NortaTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WageDetailView : ContentView
    {
        private Models.WageModel _wage;
        private Models.OrderModel _order;
        public Models.WageModel Wage
        {
            get { return _wage; }
            set
            {
                _wage = value;
                if (_wage != null)
                {
                    UpdateWageUI();
                }
            }
        }
        public Models.OrderModel Order
        {
            get { return _order; }
            set
            {
                _order = value;
                if (_order != null)
                {
                    UpdateOrderUI();
                }
            }
        }

        /// <summary>
        /// InitializeComponent creates the named controls, so it must run before either property is
        /// set.
        /// </summary>
        public WageDetailView()
        {
            InitializeComponent();
        }

        private void UpdateWageUI()
        {
            date.Text = string.Format("{0:dd.MM.yyyy }", Wage.Date);

            dateString.Text = Wage.DateString;
            // The wage type label and name appear only for time-type wages.
            wageTypeLabel.IsVisible = Wage.IsWageTimeType;
            wageTypeName.IsVisible = Wage.IsWageTimeType;

            wageTypeName.Text = Wage.WageTypeName;
            amountOrder.Text = Wage.AmountOrderString;

            group1Name.Text = Wage.WageGroup1Name;
            group2Name.Text = Wage.WageGroup2Name;
            group3Name.Text = Wage.WageGroup3Name;
            orderPartialGroupName.Text = Wage.OrderPartialGroupName;

            billable.IsChecked = Wage.Billable;
            afterEffort.IsChecked = Wage.AfterEffort;
            description.Text = Wage.Description;
            info.Text = Wage.Info;
            descriptionOrder.Text = Wage.DescriptionOrder;
            infoOrder.Text = Wage.InfoOrder;
            // A GarrilixId of 0 is shown as not synchronized, and any other value as synchronized.
            if (Wage.GarrilixId == 0)
            {
                syncLabel.Text = "nicht synchronisiert";
            }
            else
            {
                syncLabel.Text = "synchronisiert";
            }

            // Each button's first behavior must be an EventToCommandBehavior, or the cast gives
            // null and the assignment throws.
            editBtn.IsEnabled = Wage.IsEditable;
            (editBtn.Behaviors.First() as EventToCommandBehavior).CommandParameter = Wage;

            deleteBtn.IsEnabled = Wage.IsEditable;
            // A wage that is deletable but not editable shows a disabled delete button.
            deleteBtn.IsVisible = Wage.IsDeletable;
            (deleteBtn.Behaviors.First() as EventToCommandBehavior).CommandParameter = Wage;
        }

        private void UpdateOrderUI()
        {
            orderNumber.Text = Order.DocumentNumber;
            orderName1.Text = Order.Name1;
            orderSubject.Text = Order.Subject;
        }
    }
}
