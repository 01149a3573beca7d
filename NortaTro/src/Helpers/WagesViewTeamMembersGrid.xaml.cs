/*
 * Code-behind for a Grid whose layout comes from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NortaTro.Helpers
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WagesViewTeamMembersGrid : Grid
    {
        
        public WagesViewTeamMembersGrid()
        {
            // Without this call, the children declared in the XAML are never created.
            InitializeComponent();
        }
    }
}
