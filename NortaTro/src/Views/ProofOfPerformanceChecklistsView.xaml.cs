using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NortaTro.ViewModels;
using NortaTro.Views;

namespace NortaTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProofOfPerformanceChecklistsView : ContentView
    {
        /// <summary>
        /// The constructor leaves this null; it must be assigned before use.
        /// </summary>
        public EditProofOfPerformanceViewModel viewModel;

        /// <summary>
        /// The checklists list, built in InitializeComponent (.2); the templates bind the page's
        /// commands through its BindingContext.
        /// </summary>
        private SfListView listView;

        public ProofOfPerformanceChecklistsView()
        {
            // Builds the page in code (.2); named controls stay null until this runs.
            InitializeComponent();
        }
    }
}
