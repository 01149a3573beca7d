/*
 * Toolbar item that owns a picker control, created once when the item is built for an editor.
 */
using Syncfusion.SfPicker.XForms;
namespace Syncfusion.XForms.RichTextEditor
{
    internal class PickerExt : SfToolbarItem
    {
        #region Private Proeprties        
        
        /// <summary>
        /// Picker shown by the toolbar item
        /// </summary>
        internal SfPicker.XForms.SfPicker Picker { get; set; }
        #endregion
        internal PickerExt (SfRichTextEditor editor)
            : base(editor)
        {
            // Created here so Picker is set as soon as the item exists.
            this.Picker = new SfPicker.XForms.SfPicker();
        }
    }
}
