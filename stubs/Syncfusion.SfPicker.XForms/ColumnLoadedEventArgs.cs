// Stand-in for Syncfusion's picker column arguments (Syncfusion.SfPicker.XForms): ArticlesSelectionView has a
// handler taking them (SfPicker_OnColumnLoaded) that nothing hooks; the stand-in's picker has one column and
// raises no such event.
using System;

namespace Syncfusion.SfPicker.XForms
{
    public class ColumnLoadedEventArgs : EventArgs
    {
        public double ColumnWidth { get; set; }
    }
}
