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

        public ProofOfPerformanceChecklistsView()
        {
            // Builds the compiled XAML; named controls stay null until this runs.
            InitializeComponent();
        }
    }
}
