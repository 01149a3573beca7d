using Syncfusion.SfDataGrid.XForms;
using NortaTro.Models;
using NortaTro.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NortaTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WageAccountMonthView : ContentView
    {
        #region Constructors

        public WageAccountMonthView()
        {
            // Loads the compiled XAML; wageAccountViewDataGrid stays null until this runs.
            InitializeComponent();
        }

        #endregion
    }
}
