/*
 * Code-behind for a content view that only loads its layout from XAML and adds no behavior.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NortaTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeliveryNoteTextView : ContentView
    {
        public DeliveryNoteTextView()
        {
            InitializeComponent();
        }
    }
}
