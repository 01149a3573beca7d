// Stand-in for Syncfusion's tab item and the tab view's settings (Syncfusion.SfTabView.XForms).
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Syncfusion.XForms.TabView
{
    public enum TabDisplayMode { Text, ImageWithText }

    public enum TabHeaderPosition { Top, Bottom }

    public enum OverflowMode { Scroll, CenterButton }

    public enum SelectionIndicatorPosition { Top, Fill }

    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(int index) { Index = index; }
        public int Index { get; }
    }

    public class SelectionIndicatorSettings
    {
        public Color Color { get; set; }
        public SelectionIndicatorPosition Position { get; set; }
        public double StrokeThickness { get; set; }
    }

    public class TabItemCollection : ObservableCollection<SfTabItem>
    {
    }

    /// <summary>
    /// A tab: its title is a button in the tab view's header; its Content is shown while it is selected.
    /// </summary>
    public class SfTabItem : View
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(SfTabItem));
        public static readonly BindableProperty TitleFontColorProperty = BindableProperty.Create(nameof(TitleFontColor), typeof(Color), typeof(SfTabItem), Color.Default);
        public static readonly BindableProperty TitleFontSizeProperty = BindableProperty.Create(nameof(TitleFontSize), typeof(double), typeof(SfTabItem), 14d);
        public static readonly BindableProperty SelectionColorProperty = BindableProperty.Create(nameof(SelectionColor), typeof(Color), typeof(SfTabItem), Color.Default);

        private View _content;

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public Color TitleFontColor { get => (Color)GetValue(TitleFontColorProperty); set => SetValue(TitleFontColorProperty, value); }
        public double TitleFontSize { get => (double)GetValue(TitleFontSizeProperty); set => SetValue(TitleFontSizeProperty, value); }
        public Color SelectionColor { get => (Color)GetValue(SelectionColorProperty); set => SetValue(SelectionColorProperty, value); }
        public View Content { get => _content; set { _content = value; OnPropertyChanged(); } }
        /// <summary>
        /// The icon properties are stored but never read here, so no icon is drawn even with
        /// TabDisplayMode.ImageWithText, unlike Syncfusion's tab item, which shows its font icon in
        /// that mode.
        /// </summary>
        public string IconFont { get; set; }
        public string FontIconFontFamily { get; set; }
        public double FontIconFontSize { get; set; }
        public Color FontIconFontColor { get; set; }
    }
}

namespace Syncfusion.SfTabView.XForms
{
    /// <summary>
    /// SchedulerView imports this namespace (the assembly's name); the tab view lives in Syncfusion.XForms.TabView.
    /// </summary>
    public static class NamespaceMarker
    {
    }
}
