using Syncfusion.XForms.Buttons;

namespace Syncfusion.XForms.RichTextEditor
{
    /// <summary>
    /// Button of a toolbar item: an SfButton made for the editor it belongs to.
    /// </summary>
    internal class SfCustomButton : SfButton
    {
        internal SfCustomButton(SfRichTextEditor editor)
        {
        }
    }
}
