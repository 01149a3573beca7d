/*
 * A Label whose look and bindings come from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NortaTro.Helpers
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MailCounterLabel : Label
    {
        public MailCounterLabel()
        {
            InitializeComponent();
        }
    }
}
