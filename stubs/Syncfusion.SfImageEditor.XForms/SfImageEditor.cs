// Stand-in for Syncfusion's SfImageEditor (Syncfusion.SfImageEditor.XForms): the image from Source (a file or
// stream image source), a line describing it, and the toolbar as buttons. "Text" adds a text in the middle and
// selects it (ItemSelected with its TextSettings; an entry edits its words, the Text item's sub-items show);
// "Drehen" turns the image by 90°; "Speichern" draws the image with its turn and texts with SkiaSharp and hands
// it as a JPEG stream to ImageSaving. Every toolbar tap is reported through ToolbarSettings.ToolbarItemSelected.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using SkiaSharp;
using Xamarin.Forms;

namespace Syncfusion.SfImageEditor.XForms
{
    public class SfImageEditor : ContentView
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(SfImageEditor), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SfImageEditor)b).Load((ImageSource)n));

        private class TextElement
        {
            public string Text = "Text";
            public TextSettings Settings = new TextSettings();
        }

        private readonly List<TextElement> _texts = new List<TextElement>();
        private TextElement _selected;
        private SKBitmap _bitmap;
        private int _rotation;

        public SfImageEditor()
        {
            Build();
        }

        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public ToolbarSettings ToolbarSettings { get; } = new ToolbarSettings();
        /// <summary>
        /// Only stored, and nothing in this stub reads it, while Syncfusion's editor uses it to
        /// choose which added elements can be rotated.
        /// </summary>
        public ImageEditorElements RotatableElements { get; set; }

        public event EventHandler<ItemSelectedEventArgs> ItemSelected;
        public event EventHandler<ItemUnselectedEventArgs> ItemUnselected;
        public event EventHandler<ImageSavingEventArgs> ImageSaving;

        private void Load(ImageSource source)
        {
            _bitmap?.Dispose();
            _bitmap = null;
            _texts.Clear();
            _selected = null;
            _rotation = 0;
            Stream stream = source switch
            {
                FileImageSource file when File.Exists(file.File) => File.OpenRead(file.File),
                StreamImageSource streamSource => streamSource.Stream(CancellationToken.None).GetAwaiter().GetResult(),
                _ => null
            };
            if (stream != null)
                using (stream)
                    _bitmap = SKBitmap.Decode(stream);
            Build();
        }

        private void Build()
        {
            var panel = new StackLayout();
            panel.Children.Add(new Image { Source = Source });
            panel.Children.Add(new Label
            {
                Text = _bitmap == null ? "(kein Bild)" : $"Bild {_bitmap.Width}×{_bitmap.Height}, gedreht {_rotation}°, Texte: {string.Join(", ", _texts.Select(t => $"\"{t.Text}\" ({t.Settings.FontSize})"))}"
            });
            if (_selected != null)
            {
                var entry = new Entry { Text = _selected.Text, Placeholder = "Text" };
                var element = _selected;
                entry.TextChanged += (s, e) => element.Text = e.NewTextValue;
                panel.Children.Add(entry);
            }
            var toolbar = new StackLayout { Orientation = StackOrientation.Horizontal };
            foreach (var item in ToolbarSettings.ToolbarItems)
            {
                toolbar.Children.Add(ToolButton(item));
                if (item is FooterToolbarItem footer && _selected != null)
                    foreach (var sub in footer.SubItems)
                        toolbar.Children.Add(ToolButton(sub));
            }
            panel.Children.Add(toolbar);
            Content = panel;
        }

        private Button ToolButton(ToolbarItem item) => new Button { Text = item.Text, Command = new Command(() => OnToolbarItem(item)) };

        private void OnToolbarItem(ToolbarItem item)
        {
            switch (item.Name)
            {
                case "Text":
                    if (_selected != null)
                        ItemUnselected?.Invoke(this, new ItemUnselectedEventArgs());
                    _selected = new TextElement();
                    _texts.Add(_selected);
                    ItemSelected?.Invoke(this, new ItemSelectedEventArgs(_selected.Settings));
                    break;
                case "Rotate":
                    _rotation = (_rotation + 90) % 360;
                    break;
                case "Save":
                    Save();
                    break;
            }
            ToolbarSettings.Select(item);
            Build();
        }

        private void Save()
        {
            if (_bitmap == null)
                return;
            bool turned = _rotation % 180 != 0;
            int width = turned ? _bitmap.Height : _bitmap.Width, height = turned ? _bitmap.Width : _bitmap.Height;
            using var result = new SKBitmap(width, height);
            using (var canvas = new SKCanvas(result))
            {
                canvas.Translate(width / 2f, height / 2f);
                canvas.RotateDegrees(_rotation);
                canvas.DrawBitmap(_bitmap, -_bitmap.Width / 2f, -_bitmap.Height / 2f);
                canvas.ResetMatrix();
                float y = height / 2f;
                foreach (var text in _texts)
                {
                    // Every text is drawn in red, centred, and stacked downward from the image's
                    // middle, with only FontSize taken from its settings. Syncfusion's editor
                    // saves each text where it was placed and in its own colour.
                    using var paint = new SKPaint { Color = SKColors.Red, TextSize = (float)text.Settings.FontSize, IsAntialias = true, TextAlign = SKTextAlign.Center };
                    canvas.DrawText(text.Text ?? "", width / 2f, y, paint);
                    y += paint.TextSize * 1.2f;
                }
            }
            var stream = new MemoryStream();
            using (var image = SKImage.FromBitmap(result))
            using (var data = image.Encode(SKEncodedImageFormat.Jpeg, 90))
                data.SaveTo(stream);
            stream.Position = 0;
            ImageSaving?.Invoke(this, new ImageSavingEventArgs(stream));
        }
    }
}
