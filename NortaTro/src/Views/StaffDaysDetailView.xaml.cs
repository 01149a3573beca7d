#pragma warning disable IDE0007, IDE1006
#pragma warning restore IDE0007, IDE1006
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NortaTro.Views
{
    /// <summary>
    /// StaffDaysDetailView.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StaffDaysDetailView : ContentView
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="StaffDaysDetailView"/> class.
        /// </summary>
        public StaffDaysDetailView() => this.InitializeComponent();
    }
}
