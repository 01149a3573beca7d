// Stand-in for Syncfusion's list view (Syncfusion.SfListView.XForms): its enums and event arguments.
using System;

namespace Syncfusion.ListView.XForms
{
    public enum SelectionMode { None, Single, SingleDeselect, Multiple }

    public enum TouchGesture { Tap, DoubleTap }

    /// <summary>Rows always take the height their view asks for.</summary>
    public enum AutoFitMode { None, Height, DynamicHeight }

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object itemData) { ItemData = itemData; }
        public object ItemData { get; }
        /// <summary>The same item (ArticlesSelectionView reads it as Item).</summary>
        public object Item => ItemData;
    }

    public class ItemHoldingEventArgs : EventArgs
    {
        public ItemHoldingEventArgs(object itemData) { ItemData = itemData; }
        public object ItemData { get; }
    }

    public class ItemSelectionChangingEventArgs : EventArgs
    {
        public bool Cancel { get; set; }
    }

    public class ItemSelectionChangedEventArgs : EventArgs
    {
    }
}

namespace Syncfusion.SfListView.XForms
{
    /// <summary>
    /// Some views import this namespace (the assembly's name); the list view lives in Syncfusion.ListView.XForms.
    /// </summary>
    public static class NamespaceMarker
    {
    }
}
