using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NortaTro.Views
{
    /// <summary>
    /// All orders view.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AllOrdersView : ContentView
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:NortaTro.Views.AllOrdersView"/> class.
        /// </summary>
        public AllOrdersView()
        {
            // Builds the controls declared in the XAML; named elements stay null until this call
            // returns.
            InitializeComponent();
        }
    }
}
