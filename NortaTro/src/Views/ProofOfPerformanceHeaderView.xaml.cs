/*
 * Code-behind for a XAML content view whose layout is compiled at build time.
 */
using NortaTro.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NortaTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProofOfPerformanceHeaderView : ContentView
    {
        public ProofOfPerformanceHeaderView()
        {
            // Builds the XAML-declared elements; without this call the view shows nothing.
            InitializeComponent();
        }
    }
}
