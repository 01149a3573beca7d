/*
 * Builds a Xamarin.Forms page for documedia files and, in code rather than XAML, the list cell
 * that shows one file. The constructor creates a view model from the page parameter, sets it as
 * the binding context and then refreshes its files. The back button is routed to the view model's
 * command. DocuFileTemplate builds each cell through CreateDocuFileCell, binding to DocuFileModel
 * properties and reading converters, fonts and colours through FindResource.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NortaTro.Configs;
using NortaTro.Utilities;
using NortaTro.Services.LocalDB;
using NortaTro.ViewModels;
using NortaTro.Models;

namespace NortaTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocuMediaFilesView : ContentPage
    {
        DocuMediaFilesViewModel VM { get; set; }
        public DocuMediaFilesView(DocumediaPage Param)
        {
            InitializeComponent();
            VM = new DocuMediaFilesViewModel(Param);
            BindingContext = VM;
            // Runs last in the constructor, after BindingContext is set.
            VM.Refresh_Files();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override bool OnBackButtonPressed()
        {
            VM.BackToBrowserCommand.Execute(null);
            // Returning true marks the press as handled, so Xamarin.Forms does not pop the page
            // itself and the command alone decides what happens.
            return true;
        }

        /// <summary>
        /// Expression-bodied, so every read returns a new DataTemplate; it calls CreateDocuFileCell
        /// each time a cell is needed.
        /// </summary>
        DataTemplate DocuFileTemplate => new DataTemplate(CreateDocuFileCell);

        ViewCell CreateDocuFileCell()
        {
            // Row 0 is 100 units tall for content and row 1 is 1 unit for the separator; column 0
            // is a fixed 100-unit thumbnail column and column 1 takes the remaining width.
            var grid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = 100 },
                    new RowDefinition { Height = 1 }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = 100 },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };

            var thumbNail = new Image
            {
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // The ThumbNail property is turned into an image source by the converter found under
            // this resource key.
            thumbNail.SetBinding(Image.SourceProperty, new Binding(nameof(DocuFileModel.ThumbNail),
                converter: (IValueConverter)FindResource("ByteArrayToImageSourceConverter")));
            var thumbNailView = new ContentView { Content = thumbNail };
            Grid.SetColumn(thumbNailView, 0);
            Grid.SetRow(thumbNailView, 0);
            grid.Children.Add(thumbNailView);

            var docuFileText = new Label
            {
                LineBreakMode = LineBreakMode.WordWrap,
                FontSize = SubjectFontSize()
            };
            docuFileText.SetBinding(Label.TextProperty, nameof(DocuFileModel.Subject));
            var textStack = new StackLayout
            {
                Padding = new Thickness(5, 0, 0, 0),
                VerticalOptions = new OnPlatform<LayoutOptions>
                {
                    Platforms =
                    {
                        new On { Platform = new List<string> { Device.macOS }, Value = LayoutOptions.CenterAndExpand }
                    }
                }
            };
            textStack.Children.Add(docuFileText);
            Grid.SetColumn(textStack, 1);
            Grid.SetRow(textStack, 0);
            grid.Children.Add(textStack);

            // The sync icon and the size label share row 0, column 1 with the subject stack and
            // overlap it; both align right, and the size label also sits at the bottom.
            var syncStateLabel = new Label
            {
                HorizontalOptions = LayoutOptions.End,
                FontFamily = (string)FindResource("FontAwesomeRegular")
            };
            syncStateLabel.SetBinding(Label.TextProperty, nameof(DocuFileModel.SyncStateIcon));
            Grid.SetRow(syncStateLabel, 0);
            Grid.SetColumn(syncStateLabel, 1);
            grid.Children.Add(syncStateLabel);

            var fileSizeLabel = new Label
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label))
            };
            // The value is formatted to two decimals, so 1.5 shows as "1.50 MB".
            fileSizeLabel.SetBinding(Label.TextProperty, new Binding(nameof(DocuFileModel.FileSize), stringFormat: "{0:0.00} MB"));
            Grid.SetRow(fileSizeLabel, 0);
            Grid.SetColumn(fileSizeLabel, 1);
            grid.Children.Add(fileSizeLabel);

            // Placed in row 1 and spanning both columns, it draws a thin line under each entry,
            // inset 10 units at each side.
            var separator = new Frame
            {
                BorderColor = (Color)FindResource("Garrilix_blue"),
                WidthRequest = 1,
                Margin = new Thickness(10, 0),
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.White
            };
            Grid.SetRow(separator, 1);
            Grid.SetColumnSpan(separator, 2);
            grid.Children.Add(separator);

            return new ViewCell { View = grid };
        }

        static double SubjectFontSize()
        {
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                case Device.iOS:
                    // OnIdiom converts to the value for the current idiom, giving 14 on phones and
                    // 16 on tablets.
                    return new OnIdiom<double> { Phone = 14, Tablet = 16 };
                case Device.UWP:
                    return new OnIdiom<double> { Phone = 12, Tablet = 20, Desktop = 22 };
                case Device.macOS:
                    return 22;
                case Device.WPF:
                    return 26;
                default:
                    // Falls back to the default value of Label's FontSize bindable property.
                    return (double)Label.FontSizeProperty.DefaultValue;
            }
        }

        object FindResource(string key)
        {
            // The page's own dictionary is searched first, so a key defined there overrides the
            // application-wide resource of the same name.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }
    }
}
