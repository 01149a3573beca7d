// Stand-in for Syncfusion's SfListView (Syncfusion.SfListView.XForms). So far only its type is
// used (App's wage templates look up their list with RelativeSource AncestorType); the members
// come with the screens that show lists.
using Xamarin.Forms;

namespace Syncfusion.ListView.XForms
{
    public class SfListView : ContentView
    {
    }
}
