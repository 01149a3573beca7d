/*
 * Builds in code the two views the file list of DocuMediaFilesView uses: a horizontal row per
 * file, and a swipe panel whose tap deletes that file. The row binds to ThumbNail, FileType,
 * Subject, FileSize and SyncStateIcon of the file item. The panel sends its tap to
 * SwipeDelete_Tapped in the same partial class. Resources are looked up when a template loads, so
 * the named converters, fonts and colors must exist in the view's or the application's
 * dictionaries by then.
 */
using System;
using NortaTro.Models;
using Xamarin.Forms;

namespace NortaTro.Views
{
    /// <summary>
    /// The templates DocuMediaFilesView's code-built page names: a file row (thumbnail or file
    /// icon, caption, size, sync state) and its swipe action that deletes the file.
    /// </summary>
    public partial class DocuMediaFilesView
    {
        private object LoadFileItemTemplate()
        {
            // A missing key makes the template load fail, and the cast fails if the entry is not a
            // string.
            var fontAwesome = (string)Application.Current.Resources["FontAwesomeRegular"];

            var thumbNail = new Image { WidthRequest = 60, HeightRequest = 60, Aspect = Aspect.AspectFit };
            // The image converter comes from this view's own Resources, not the application's. It
            // returns null for missing or empty bytes, so no image source is set.
            thumbNail.SetBinding(Image.SourceProperty, new Binding("ThumbNail", converter: (IValueConverter)Resources["ByteArrayToImageSourceConverter"]));
            // Visibility follows the same ThumbNail value through a separate application-level
            // converter, independent of the one that builds the source.
            thumbNail.SetBinding(VisualElement.IsVisibleProperty, new Binding("ThumbNail", converter: (IValueConverter)Application.Current.Resources["IsNullToBoolConverter"]));

            var fileIcon = new Label { Text = "\uF15B", FontFamily = fontAwesome, FontSize = 30, WidthRequest = 60, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };
            // Icon color depends on FileType through a converter from this view's resources.
            fileIcon.SetBinding(Label.TextColorProperty, new Binding("FileType", converter: (IValueConverter)Resources["ImageColorConverter"]));
            // Pictures (FileType 0) show their thumbnail instead.
            fileIcon.Triggers.Add(new DataTrigger(typeof(Label)) { Binding = new Binding("FileType"), Value = 0, Setters = { new Setter { Property = VisualElement.IsVisibleProperty, Value = false } } });

            var subject = new Label { FontSize = 14, TextColor = Color.Black, FontAttributes = FontAttributes.Bold };
            subject.SetBinding(Label.TextProperty, "Subject");
            var size = new Label { FontSize = 10 };
            // FileSize is formatted with three decimals, e.g. a value of 1.5 shows as "1.500 MB".
            size.SetBinding(Label.TextProperty, new Binding("FileSize", stringFormat: "{0:F3} MB"));
            // EndAndExpand pushes the sync state label to the row's right edge, after the text
            // column.
            var syncState = new Label { FontFamily = fontAwesome, FontSize = 10, HorizontalOptions = LayoutOptions.EndAndExpand };
            syncState.SetBinding(Label.TextProperty, "SyncStateIcon");

            // Child order sets the layout: the thumbnail and the file icon lead, the text column
            // fills the middle and the sync state ends the row.
            return new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(2),
                Children =
                {
                    thumbNail,
                    fileIcon,
                    new StackLayout { Spacing = 2, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand, Children = { subject, size } },
                    syncState,
                },
            };
        }

        private object LoadRightSwipeTemplate()
        {
            // The grid itself, not only the label, receives the tap, so the whole revealed panel
            // acts as the delete button.
            var grid = new Grid { BackgroundColor = (Color)Application.Current.Resources["Garrilix_red"], Padding = new Thickness(10, 2) };
            grid.Children.Add(new Label
            {
                Text = "\uF2ED Löschen",
                FontFamily = (string)Application.Current.Resources["FontAwesomeRegular"],
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
            });
            // Each loaded instance of the template gets its own recognizer. SwipeDelete_Tapped
            // receives this grid as sender.
            var tap = new TapGestureRecognizer();
            tap.Tapped += SwipeDelete_Tapped;
            grid.GestureRecognizers.Add(tap);
            return grid;
        }
    }
}
