/*
 * Month-view settings for the Syncfusion calendar, configured by its compiled XAML.
 */
using Syncfusion.SfCalendar.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NortaTro.Behaviors
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalendarMonthViewSettings : MonthViewSettings
    {
        public CalendarMonthViewSettings()
        {
            // Applies the XAML-declared property values to this instance.
            InitializeComponent();
        }
    }
}
