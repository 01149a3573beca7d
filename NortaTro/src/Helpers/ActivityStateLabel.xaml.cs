/*
 * A Xamarin.Forms Label subclass whose settings come from its compiled XAML file.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NortaTro.Helpers
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActivityStateLabel : Label
    {
        public ActivityStateLabel()
        {
            // Applies the XAML-declared settings; without this call they are never applied.
            InitializeComponent();
        }
    }
}
