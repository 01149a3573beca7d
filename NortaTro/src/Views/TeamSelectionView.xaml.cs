/*
 * Code-behind for a Xamarin.Forms content view whose layout comes from XAML compiled at build
 * time.
 */
using NortaTro.Services;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NortaTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TeamSelectionView : ContentView
    {
        public TeamSelectionView()
        {
            // Builds the view's XAML-defined elements; named XAML fields stay null until this call
            // runs.
            InitializeComponent();
        }
    }
}
