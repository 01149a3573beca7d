/*
 * Sets up the application root: the constructor loads the XAML resources, registers two wage list
 * templates, wires dependencies, and OnStart then initializes navigation. WageItemTemplate builds
 * the selected wage row in code. The row is a grid holding a white block of info labels and a
 * separator, with lock and sync icons laid over it. The labels bind to the wage item's properties,
 * or through a relative source to the enclosing SfListView's binding context.
 */
using NortaTro.Helpers;
using NortaTro.Services;
using NortaTro.ViewModels.Base;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;

namespace NortaTro
{
	public partial class App : Application
	{
		public App()
		{
			// This must run first because the next line reads WageTemplateSelector from the
			// resources it loads, and LoadDataTemplate later reads Garrilix_blue,
			// FontAwesomeRegular and the converter from the same dictionary.
			InitializeComponent();
			// The wage lists of a staff day: rows as in the dashboard, the selected one as WageItemTemplate builds it.
			Resources.Add("WageListTemplate", Resources["WageTemplateSelector"]);
			// The method group is the template factory, so LoadDataTemplate runs each time the
			// template is realized and every item gets its own controls; Resources.Add throws if
			// either key already exists.
			Resources.Add("SelectedWageListTemplate", new DataTemplate(new WageItemTemplate().LoadDataTemplate));

			// Registration has to precede OnStart, which resolves INavigationService through the
			// locator.
			ViewModelLocator.RegisterDependencies();
			App.InitializeProperties();
		}

		/// <summary>
		/// OnStart returns to the caller at the first await, so navigation setup completes after
		/// this override has returned.
		/// </summary>
		protected override async void OnStart()
		{
			// Handle when your app starts
			await ViewModelLocator.Resolve<INavigationService>().InitializeAsync();
		}

		protected override void OnSleep()
		{
            // Handle when your app sleeps
		}

		/// <summary>
		/// Only the isResuming flag is set here; navigation is not initialized again.
		/// </summary>
		protected override void OnResume()
		{
			// Handle when your app resumes
			isResuming = true;
		}

		/// <summary>
		/// Static so any code can read the screen size; this class does not assign these
		/// properties.
		/// </summary>
		public static double ScreenWidth {get;set;}
		public static double ScreenHeight {get;set;}

        /// <summary>
        /// Item template of the wage list.
        /// </summary>
        private sealed class WageItemTemplate
        {
            /// <summary>
            /// This returns object to fit DataTemplate's factory delegate; the outer grid declares
            /// no rows or columns, so contentGrid and iconStack share one cell.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var staffNameLabel = new Label
                {
                    FontSize = 10,
                    TextColor = Color.Black
                };
                staffNameLabel.SetBinding(Label.TextProperty, "StaffName");
                // FindAncestor makes the source the SfListView, so the path reads the list's view
                // model rather than the wage item, and the name shows only when
                // TeamLeaderIsSelected is true there.
                staffNameLabel.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding("BindingContext.TeamLeaderIsSelected",
                        source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(SfListView))));

                var dateLabel = new Label
                {
                    FontSize = 14,
                    TextColor = Color.Black,
                    FontAttributes = FontAttributes.Bold
                };
                dateLabel.SetBinding(Label.TextProperty, "DateString");

                var infoLabel = new Label
                {
                    FontSize = 12,
                    TextColor = Color.Black
                };
                infoLabel.SetBinding(Label.TextProperty, "InfoString");

                var descriptionLabel = new Label
                {
                    FontSize = 12,
                    TextColor = Color.Black,
                    FontAttributes = FontAttributes.Italic
                };
                descriptionLabel.SetBinding(Label.TextProperty, "Description");
                // The same ancestor lookup applies here: settingFieldDescription on the list's
                // view model decides whether the description is shown.
                descriptionLabel.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding("BindingContext.settingFieldDescription",
                        source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(SfListView))));

                var infoStack = new StackLayout
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.White,
                    Children =
                    {
                        staffNameLabel,
                        dateLabel,
                        infoLabel,
                        descriptionLabel
                    }
                };
                // Row 0 is star-sized and takes all height except the 1-unit row 1 that holds the
                // separator.
                Grid.SetRow(infoStack, 0);

                var separator = new Frame
                {
                    BorderColor = (Color)Application.Current.Resources["Garrilix_blue"],
                    WidthRequest = 1,
                    Margin = new Thickness(10, 0),
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetRow(separator, 1);

                var contentGrid = new Grid
                {
                    BackgroundColor = Color.White,
                    RowDefinitions =
                    {
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                        new RowDefinition { Height = 1 }
                    },
                    Children =
                    {
                        infoStack,
                        separator
                    }
                };

                var lockIconLabel = new Label
                {
                    VerticalOptions = LayoutOptions.Start,
                    FontFamily = (string)Application.Current.Resources["FontAwesomeRegular"]
                };
                // The converter turns AmountProofed into glyph text, which the FontAwesomeRegular
                // family draws as an icon.
                lockIconLabel.SetBinding(Label.TextProperty,
                    new Binding("AmountProofed",
                        converter: (IValueConverter)Application.Current.Resources["AmountProofedToLockIconConverter"]));

                var syncStateLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Start,
                    FontFamily = (string)Application.Current.Resources["FontAwesomeRegular"]
                };
                syncStateLabel.SetBinding(Label.TextProperty, "SyncStateIcon");

                var iconStack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Start,
                    Children =
                    {
                        lockIconLabel,
                        syncStateLabel
                    }
                };

                // Later children draw on top, so the icons overlay the content at its top-right
                // corner.
                return new Grid
                {
                    Children =
                    {
                        contentGrid,
                        iconStack
                    }
                };
            }
        }
    }
}
