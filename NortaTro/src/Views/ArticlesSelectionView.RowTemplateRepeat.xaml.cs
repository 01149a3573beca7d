/*
 * Builds the row template for a list of articles: each row pairs an amount entry with a grid of
 * read-only article details, all bound to the row's ArticleModel item.
 */
using NortaTro.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NortaTro.Views
{	
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ArticlesSelectionView : ContentPage
	{
		public ArticlesSelectionView ()
		{
			InitializeComponent ();
		}

		/// <summary>
		/// An expression-bodied property, so every read creates a new DataTemplate whose factory
		/// runs once per realized cell.
		/// </summary>
		private DataTemplate ArticleItemTemplate => new DataTemplate(() =>
		{
			var amountEntry = new Entry { Keyboard = Keyboard.Numeric };
			var amountLayout = new StackLayout { Children = { amountEntry } };
			amountLayout.SetBinding(BindableObject.BindingContextProperty, ".");
			// Two-way, so text typed into the entry is written back to the item's PositionAmount.
			amountEntry.SetBinding(Entry.TextProperty, nameof(ArticleModel.PositionAmount), BindingMode.TwoWay);

			var numberLabel = new Label();
			var descriptionLabel = new Label();
			var priceLabel = new Label();
			var unitLabel = new Label();

			// The description column takes the remaining width; the number, price and unit columns
			// size to their text.
			var infoGrid = new Grid
			{
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = GridLength.Auto },
					new ColumnDefinition { Width = GridLength.Star },
					new ColumnDefinition { Width = GridLength.Auto },
					new ColumnDefinition { Width = GridLength.Auto }
				}
			};
			infoGrid.SetBinding(BindableObject.BindingContextProperty, ".");
			infoGrid.Children.Add(numberLabel, 0, 0);
			infoGrid.Children.Add(descriptionLabel, 1, 0);
			infoGrid.Children.Add(priceLabel, 2, 0);
			infoGrid.Children.Add(unitLabel, 3, 0);

			numberLabel.SetBinding(Label.TextProperty, nameof(ArticleModel.Number));
			descriptionLabel.SetBinding(Label.TextProperty, nameof(ArticleModel.Description));
			priceLabel.SetBinding(Label.TextProperty, nameof(ArticleModel.Price1));
			unitLabel.SetBinding(Label.TextProperty, nameof(ArticleModel.Unit));

			// The horizontal stack puts the amount entry left of the detail grid.
			return new ViewCell
			{
				View = new StackLayout
				{
					Orientation = StackOrientation.Horizontal,
					Children = { amountLayout, infoGrid }
				}
			};
		});
	}
}
