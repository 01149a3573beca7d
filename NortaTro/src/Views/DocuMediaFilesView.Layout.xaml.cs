/*
 * Builds the media-files page in code: a four-row grid holding a title, a toolbar, five capture
 * and pick buttons with captions, a swipeable file list, a file count and a transfer busy overlay.
 * Every element binds by name to the page's BindingContext.
 */
namespace NortaTro.Views
{
  using System;
  using Xamarin.Forms;
  using NortaTro.Models;
  using NortaTro.ViewModels;
  using Acr.UserDialogs;
  using Plugin.Media.Abstractions;
  using Plugin.Media;
  using Plugin.Permissions.Abstractions;
  using Plugin.Permissions;
  using NortaTro.Services;
  using System.Net.Http.Headers;
  using System.Net.Http;
  using System.Linq;
  using Plugin.FilePicker;
  using System.IO.Compression;
  using Xamarin.Essentials;
  using Syncfusion.ListView.XForms;
  using Syncfusion.SfBusyIndicator.XForms;

  public partial class DocuMediaFilesView : ContentPage
  {
    private Button takePhoto;
    private Button pickPhoto;
    private Button takeVideo;
    private Button pickVideo;
    private Button pickFile;
    /// <summary>
    /// Its tap behavior binds to OnImageTappedCommand with the list itself as source, so the
    /// command is looked up through the list's BindingContext.
    /// </summary>
    private SfListView listView;
    private DataTemplate RightSwipeTemplate;
    private SfBusyIndicator busyindicator;

    private void InitializeComponent()
    {
      NavigationPage.SetHasBackButton(this, false);
      Resources.Add("ImageColorConverter", new ImageColorConverter());
      Resources.Add("ByteArrayToImageSourceConverter", new ByteArrayToImageSourceConverter());

      var garrilixBlue = (Color)Application.Current.Resources["Garrilix_blue"];
      var fontAwesome = (string)Application.Current.Resources["FontAwesomeRegular"];

      var mainGrid = new Grid
      {
        Padding = new Thickness(10, 10),
        BackgroundColor = Color.White
      };
      mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
      mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
      mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
      mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });

      // Title and document name
      var titleLayout = new StackLayout();
      Grid.SetRow(titleLayout, 0);
      titleLayout.Children.Add(new Label
      {
        Text = "Bilder, Videos, Dateien",
        TextColor = Color.Black,
        FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
      });
      var docuNameLabel = new Label
      {
        TextColor = Color.Black,
        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
      };
      docuNameLabel.SetBinding(Label.TextProperty, "DocuName");
      Grid.SetRow(docuNameLabel, 1);
      titleLayout.Children.Add(docuNameLabel);
      mainGrid.Children.Add(titleLayout);

      // Open folder and transfer buttons
      var toolbarLayout = new StackLayout
      {
        Orientation = StackOrientation.Horizontal,
        HorizontalOptions = LayoutOptions.End
      };
      Grid.SetRow(toolbarLayout, 0);

      var openPathButton = new Button
      {
        TextColor = garrilixBlue,
        BackgroundColor = Color.Transparent,
        BorderColor = Color.Transparent,
        Text = "\uF08E",
        FontFamily = fontAwesome,
        FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Button)),
        WidthRequest = 50,
        IsVisible = new OnIdiom<bool> { Default = false, Desktop = true }
      };
      openPathButton.SetBinding(Button.CommandProperty, "OnFilePathOpenCommand");
      toolbarLayout.Children.Add(openPathButton);

      var transferButton = new Button
      {
        Text = "\uF019",
        FontFamily = fontAwesome,
        FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Button)),
        HorizontalOptions = LayoutOptions.End,
        WidthRequest = 50,
        TextColor = garrilixBlue,
        BackgroundColor = Color.Transparent
      };
      var transferBehavior = new EventToCommandBehavior();
      transferBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "Clicked");
      transferBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "TransferFilesFromServerCommand");
      transferButton.Behaviors.Add(transferBehavior);
      toolbarLayout.Children.Add(transferButton);
      mainGrid.Children.Add(toolbarLayout);

      // Media actions
      var actionGrid = new Grid { Margin = new Thickness(5, 2) };
      Grid.SetRow(actionGrid, 1);
      actionGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(38) });
      actionGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
      for (int column = 0; column < 5; column++)
      {
        actionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
      }

      Button CreateIconButton(string icon, int column)
      {
        var button = new Button
        {
          Text = icon,
          FontFamily = fontAwesome,
          FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Button)),
          Margin = new Thickness(1)
        };
        Grid.SetColumn(button, column);
        actionGrid.Children.Add(button);
        return button;
      }

      Label CreateCaption(string text, int column)
      {
        var label = new Label
        {
          Text = text,
          FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
          HorizontalTextAlignment = TextAlignment.Center,
          Margin = new Thickness(1)
        };
        Grid.SetRow(label, 1);
        Grid.SetColumn(label, column);
        actionGrid.Children.Add(label);
        return label;
      }

      takePhoto = CreateIconButton("\uF030", 0);
      pickPhoto = CreateIconButton("\uF1C5", 1);
      takeVideo = CreateIconButton("\uF03D", 2);
      pickVideo = CreateIconButton("\uF1C8", 3);
      pickFile = CreateIconButton("\uF15B", 4);

      CreateCaption("Foto", 0);
      var openPhotoCaption = CreateCaption("Foto öffnen", 1);
      openPhotoCaption.VerticalTextAlignment = TextAlignment.Start;
      openPhotoCaption.VerticalOptions = LayoutOptions.Start;
      CreateCaption("Video", 2);
      CreateCaption("Video öffnen", 3);
      CreateCaption("Datei", 4);
      mainGrid.Children.Add(actionGrid);

      // Attached files
      listView = new SfListView
      {
        FocusBorderThickness = new Thickness(0),
        SelectionMode = Syncfusion.ListView.XForms.SelectionMode.Single,
        SelectionGesture = TouchGesture.Tap,
        ItemSpacing = new Thickness(5, 2, 5, 2),
        AllowSwiping = true,
        AutoFitMode = AutoFitMode.Height,
        SelectionBackgroundColor = Color.FromHex("#E1F1FA")
      };
      Grid.SetRow(listView, 2);
      listView.SetBinding(SfListView.ItemsSourceProperty, "DocuMediaFiles");
      listView.ItemTemplate = new DataTemplate(LoadFileItemTemplate);
      RightSwipeTemplate = new DataTemplate(LoadRightSwipeTemplate);
      listView.RightSwipeTemplate = RightSwipeTemplate;

      var tapBehavior = new EventToCommandBehavior();
      tapBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "ItemTapped");
      tapBehavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("BindingContext.OnImageTappedCommand", source: listView));
      listView.Behaviors.Add(tapBehavior);
      mainGrid.Children.Add(listView);

      // Files count
      var filesCountLabel = new Label
      {
        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
        HorizontalOptions = LayoutOptions.End,
        VerticalOptions = LayoutOptions.End,
        Margin = new Thickness(50, 2),
        VerticalTextAlignment = TextAlignment.Center
      };
      filesCountLabel.SetBinding(Label.TextProperty, "FilesCount");
      Grid.SetRow(filesCountLabel, 3);
      mainGrid.Children.Add(filesCountLabel);

      var activityIndicator = new ActivityIndicator();
      Grid.SetRowSpan(activityIndicator, 4);
      mainGrid.Children.Add(activityIndicator);

      // Transfer progress
      busyindicator = new SfBusyIndicator
      {
        Title = "Bilder werden an den Server übertragen ...",
        AnimationType = AnimationTypes.Print,
        ViewBoxHeight = 50,
        ViewBoxWidth = 50,
        BackgroundColor = Color.Transparent,
        TextColor = Color.Red
      };
      busyindicator.SetBinding(VisualElement.IsVisibleProperty, "TransferIsBusy");
      Grid.SetRow(busyindicator, 2);
      busyindicator.SetBinding(SfBusyIndicator.IsBusyProperty, "TransferIsBusy");
      mainGrid.Children.Add(busyindicator);

      Content = mainGrid;
    }

    // ##############################################################################################
  }
}
