namespace Syncfusion.XForms.RichTextEditor
{
    /// <summary>
    /// How an inserted image is saved (ImageSource.SaveOption). No caller names a value.
    /// </summary>
    public enum ImageSaveOption
    {
    }
}
