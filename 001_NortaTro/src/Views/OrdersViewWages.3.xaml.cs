using NortaTro.Models;
using NortaTro.Resx;
using NortaTro.ViewModels;
using Syncfusion.SfAutoComplete.XForms;
using Syncfusion.SfCalendar.XForms;
using Syncfusion.SfComboBox.XForms;
using Syncfusion.SfDataGrid.XForms;
using Syncfusion.SfListView.XForms;
using Syncfusion.SfNumericTextBox.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NortaTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrdersViewWages : ContentView
    {
    }
}
