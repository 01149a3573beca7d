using System;

namespace Syncfusion.XForms.RichTextEditor
{
    /// <summary>
    /// Base of the editor's toolbar items: the item's button, and the event the item raises when it
    /// is used (SfButtonItemExt raises it on a click of its button).
    /// </summary>
    internal class SfToolbarItem
    {
        internal SfToolbarItem(SfRichTextEditor editor)
        {
        }

        /// <summary>
        /// Button of the item
        /// </summary>
        internal SfCustomButton Button { get; set; }

        /// <summary>
        /// Raised when the item is used
        /// </summary>
        internal event EventHandler Clicked;

        internal void RaiseEvent()
        {
            Clicked?.Invoke(this, EventArgs.Empty);
        }
    }
}
