using Xamarin.Forms;

namespace Syncfusion.XForms.RichTextEditor
{
    /// <summary>
    /// The rich-text editor control. The toolbar items take the editor they belong to in their
    /// constructors; none of them uses a member of it.
    /// </summary>
    public class SfRichTextEditor : ContentView
    {
    }
}
