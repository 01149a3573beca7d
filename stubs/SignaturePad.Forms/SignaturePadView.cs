// Stand-in for SignaturePad.Forms' SignaturePadView: a pad with its caption, a line telling how many strokes it
// holds and, when ClearText is given, a clear button. There is no touch screen: the device draws a stroke on
// the visible pad of a screen through DrawStroke. GetImageStreamAsync renders the strokes with SkiaSharp (black
// on transparent, as PNG) over the pad's size, or cropped to the strokes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SkiaSharp;
using Xamarin.Forms;

namespace SignaturePad.Forms
{
    public enum SignatureImageFormat { Png }

    public class SignaturePadView : ContentView
    {
        private readonly List<Point[]> _strokes = new List<Point[]>();
        private string _captionText, _clearText;

        public SignaturePadView()
        {
            Build();
        }

        public string CaptionText { get => _captionText; set { _captionText = value; Build(); } }
        public string ClearText { get => _clearText; set { _clearText = value; Build(); } }
        /// <summary>All points of all strokes.</summary>
        public IEnumerable<Point> Points => _strokes.SelectMany(s => s);

        public void Clear()
        {
            _strokes.Clear();
            Build();
        }

        /// <summary>
        /// The device's input: a stroke (points in the pad's coordinates) drawn on the visible signature pad of the
        /// screen (a page or view). Throws when the screen shows no pad.
        /// </summary>
        public static void DrawStroke(Element screen, params Point[] stroke)
        {
            var pad = Find(screen) ?? throw new InvalidOperationException("keine Unterschrift offen");
            if (stroke.Length == 0)
                throw new ArgumentException("ein Strich braucht Punkte");
            pad._strokes.Add(stroke);
            pad.Build();
        }

        private static SignaturePadView Find(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return null;
            if (element is SignaturePadView pad)
                return pad;
            return ((IElementController)element).LogicalChildren.Select(Find).FirstOrDefault(p => p != null);
        }

        public Task<Stream> GetImageStreamAsync(SignatureImageFormat imageFormat, bool shouldCrop = true, bool keepAspectRatio = true)
        {
            var points = Points.ToList();
            if (points.Count == 0)
                return Task.FromResult<Stream>(null);
            const float margin = 5;
            float left = shouldCrop ? (float)points.Min(p => p.X) - margin : 0, top = shouldCrop ? (float)points.Min(p => p.Y) - margin : 0;
            float right = (float)points.Max(p => p.X) + margin, bottom = (float)points.Max(p => p.Y) + margin;
            if (!shouldCrop)
            {
                right = Math.Max(right, (float)Width);
                bottom = Math.Max(bottom, (float)Height);
            }
            using var bitmap = new SKBitmap((int)Math.Ceiling(right - left), (int)Math.Ceiling(bottom - top));
            using (var canvas = new SKCanvas(bitmap))
            using (var paint = new SKPaint { Color = SKColors.Black, StrokeWidth = 3, IsAntialias = true, Style = SKPaintStyle.Stroke, StrokeCap = SKStrokeCap.Round })
            {
                canvas.Clear(SKColors.Transparent);
                canvas.Translate(-left, -top);
                foreach (var stroke in _strokes)
                {
                    using var path = new SKPath();
                    path.MoveTo((float)stroke[0].X, (float)stroke[0].Y);
                    foreach (var p in stroke.Skip(1))
                        path.LineTo((float)p.X, (float)p.Y);
                    canvas.DrawPath(path, paint);
                }
            }
            var stream = new MemoryStream();
            using (var image = SKImage.FromBitmap(bitmap))
            using (var data = image.Encode(SKEncodedImageFormat.Png, 100))
                data.SaveTo(stream);
            stream.Position = 0;
            return Task.FromResult<Stream>(stream);
        }

        private void Build()
        {
            var panel = new StackLayout();
            if (!string.IsNullOrEmpty(CaptionText))
                panel.Children.Add(new Label { Text = CaptionText });
            panel.Children.Add(new Label { Text = _strokes.Count == 0 ? "(Unterschriftsfeld leer)" : $"(Unterschrift: {_strokes.Count} Striche)" });
            if (!string.IsNullOrEmpty(ClearText))
                panel.Children.Add(new Button { Text = ClearText, Command = new Command(Clear) });
            Content = panel;
        }
    }
}
