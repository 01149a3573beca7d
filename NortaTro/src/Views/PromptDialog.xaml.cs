/*
 * Code-behind for a content view whose layout is declared in XAML and compiled at build time.
 */
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NortaTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PromptDialog : ContentView
    {
        public PromptDialog()
        {
            // Builds the elements declared in the XAML, so named children exist only after this
            // call.
            InitializeComponent();
        }
    }
}
