// Stand-in for Telerik's rich text editor (Telerik.XamarinForms.RichTextEditor): an editor (typed into by its
// x:Name) that shows the HTML of its Source; GetHtmlAsync returns what it holds, typed plain text as HTML
// paragraphs. The toolbar only names its editor; formatting needs no buttons here.
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Telerik.XamarinForms.RichTextEditor
{
    public class RichTextSource
    {
        private RichTextSource(string html) { Html = html; }

        internal string Html { get; }

        public static RichTextSource FromString(string html) => new RichTextSource(html);
    }

    public class RadRichTextEditor : ContentView
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(RichTextSource), typeof(RadRichTextEditor), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((RadRichTextEditor)b)._editor.Text = ((RichTextSource)n)?.Html);

        private readonly Editor _editor = new Editor { AutoSize = EditorAutoSizeOption.TextChanges };

        public RadRichTextEditor()
        {
            Content = _editor;
        }

        public RichTextSource Source { get => (RichTextSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }

        public Task<string> GetHtmlAsync()
        {
            string text = _editor.Text ?? "";
            if (text.Contains('<'))
                return Task.FromResult(text);
            return Task.FromResult(string.Concat(text.Split('\n').Select(line => "<p>" + WebUtility.HtmlEncode(line.TrimEnd('\r')) + "</p>")));
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == nameof(StyleId))
                _editor.StyleId = StyleId;
        }
    }

    public class RadRichTextEditorToolbar : ContentView
    {
        public RadRichTextEditor RichTextEditor { get; set; }
    }
}
