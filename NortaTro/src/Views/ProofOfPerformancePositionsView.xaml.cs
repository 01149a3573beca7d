using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NortaTro.Views
{
    /// <summary>
    /// The "Positionen" tab of a proof of performance: its positions, taken over from the open
    /// positions, and the buttons for its bookings. Its BindingContext is the page's
    /// EditProofOfPerformanceViewModel.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProofOfPerformancePositionsView : ContentView
    {
        public ProofOfPerformancePositionsView()
        {
            InitializeComponent();
        }
    }
}
