using Syncfusion.XForms.ComboBox; 
using Xamarin.Forms;

namespace Syncfusion.XForms.RichTextEditor
{
    /// <summary>
    /// Toolbar item that hosts a combo box.
    /// </summary>
    internal class SfComboBoxExt : SfToolbarItem
    {
        /// <summary>
        /// Backing combo box of the toolbar item
        /// </summary>
        internal SfComboBox Combobox { get; set; }
        #region Internal Properties

        /// <summary>
        /// Combo box shown by the toolbar item
        /// </summary>
        internal SfComboBox ComboBox 
        {
            get { return Combobox; }
            set { Combobox  = value; } 
        }

        #endregion
        internal SfComboBoxExt(SfRichTextEditor editor)
            : base(editor)
        {
            // The 5-unit side margins keep the combo box off neighbouring toolbar items.
            this.ComboBox = new SfComboBox ()
            {
                Margin = new Thickness(5, 0, 5, 0)  
                
            };
        }
    }
}
