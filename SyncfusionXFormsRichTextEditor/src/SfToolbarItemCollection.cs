/*
 * Observable list of toolbar items that raises change notifications on add, remove or reset.
 */
using Xamarin.Forms;
namespace Syncfusion.XForms.RichTextEditor
{ 
    internal class SfToolbarItemCollection : System.Collections.ObjectModel.ObservableCollection<SfToolbarItem>
    {
        
    }
}
