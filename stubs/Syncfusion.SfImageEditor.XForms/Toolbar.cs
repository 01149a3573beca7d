// Stand-in for Syncfusion's image editor toolbar and settings (Syncfusion.SfImageEditor.XForms).
using System;
using System.Collections.Generic;

namespace Syncfusion.SfImageEditor.XForms
{
    public enum ImageEditorElements { Text }

    public class ToolbarItem
    {
        public string Name { get; set; }
        public string Text { get; set; }
    }

    /// <summary>A toolbar item whose sub-items show while it is in use.</summary>
    public class FooterToolbarItem : ToolbarItem
    {
        public List<ToolbarItem> SubItems { get; } = new List<ToolbarItem>();
    }

    public class ToolbarItemSelectedEventArgs : EventArgs
    {
        public ToolbarItemSelectedEventArgs(ToolbarItem toolbarItem) { ToolbarItem = toolbarItem; }
        public ToolbarItem ToolbarItem { get; }
    }

    public class ToolbarSettings
    {
        /// <summary>Text (adds a text; its sub-items follow), rotate, save.</summary>
        public List<ToolbarItem> ToolbarItems { get; } = new List<ToolbarItem>
        {
            new FooterToolbarItem { Name = "Text", Text = "Text" },
            new ToolbarItem { Name = "Rotate", Text = "Drehen" },
            new ToolbarItem { Name = "Save", Text = "Speichern" }
        };

        public event EventHandler<ToolbarItemSelectedEventArgs> ToolbarItemSelected;

        internal void Select(ToolbarItem item) => ToolbarItemSelected?.Invoke(this, new ToolbarItemSelectedEventArgs(item));
    }

    /// <summary>The settings of a text on the image.</summary>
    public class TextSettings
    {
        public double FontSize { get; set; } = 24;
    }

    public class ItemSelectedEventArgs : EventArgs
    {
        public ItemSelectedEventArgs(object settings) { Settings = settings; }
        public object Settings { get; }
    }

    public class ItemUnselectedEventArgs : EventArgs
    {
    }

    public class ImageSavingEventArgs : EventArgs
    {
        public ImageSavingEventArgs(System.IO.Stream stream) { Stream = stream; }
        /// <summary>The edited image as JPEG.</summary>
        public System.IO.Stream Stream { get; }
    }
}

namespace Syncfusion.Drawing.Infrastructure
{
    /// <summary>
    /// EditImageView imports this namespace; nothing of it is used.
    /// </summary>
    public static class NamespaceMarker
    {
    }
}
