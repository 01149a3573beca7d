/*
 * Builds, in code, the list cell for one article row: a left column with increase and decrease
 * buttons around a numeric quantity box, and a right column with the article number, a bold
 * description and a price line, above a one-unit separator row. Text fields bind to the row item.
 * Commands and the price-visibility flag bind through the element named "listView" to its
 * BindingContext, so page-level commands receive the row item as parameter. Two helpers build the
 * buttons and the event-to-command behaviors, and resources come from GetStaticResource, which
 * tries the page's dictionary before the application's.
 */
using Syncfusion.SfNumericTextBox.XForms;
using Xamarin.Forms;

namespace NortaTro.Views
{
	public partial class ArticlesSelectionView : ContentPage
	{
		private object LoadDataTemplate()
		{
			// Used as the binding source wherever a path starts with BindingContext, so those
			// paths reach the list's context rather than the row item.
			var listViewReference = this.FindByName<object>("listView");

			// Column 0 is a fixed 50 units for the quantity controls and column 1 takes the rest;
			// row 0 sizes to the article number, row 1 fills with details, row 2 is a one-unit
			// line.
			var grid = new Grid();
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
			grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });

			var amountMargin = new OnPlatform<Thickness>();
			amountMargin.Platforms.Add(new On { Platform = new[] { "iOS", "Android" }, Value = new Thickness(0, 0, 0, 0) });
			var amountLayout = new StackLayout
			{
				Spacing = 0,
				VerticalOptions = LayoutOptions.Center,
				BackgroundColor = Color.White,
				Margin = amountMargin
			};
			// Spanning rows 0 and 1 keeps the quantity controls beside both the number and the
			// details, while the separator row stays free.
			Grid.SetColumn(amountLayout, 0);
			Grid.SetRow(amountLayout, 0);
			Grid.SetRowSpan(amountLayout, 2);

			// The up glyph sits above the box and calls the plus command with the row item as
			// parameter.
			amountLayout.Children.Add(CreateAmountButton("\uF0DE", "BindingContext.PosAmountPlus", listViewReference));

			var boxMargin = new OnPlatform<Thickness>();
			// The negative vertical margin on iOS and Android pulls the box closer to the buttons
			// above and below it.
			boxMargin.Platforms.Add(new On { Platform = new[] { "iOS", "Android" }, Value = new Thickness(0, -10) });
			boxMargin.Platforms.Add(new On { Platform = new[] { "UWP", "WinRT", "WinPhone" }, Value = new Thickness(0, 0) });
			var amountBox = new SfNumericTextBox
			{
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center,
				BackgroundColor = Color.White,
				Margin = boxMargin
			};
			// Two-way so typed quantities are written back to the row, which the command on
			// Completed or Unfocused then receives.
			amountBox.SetBinding(SfNumericTextBox.ValueProperty, new Binding("PositionAmount", BindingMode.TwoWay));
			// Allowing null lets the box be cleared, and two decimal digits let quantities such as
			// 1.25 be entered.
			amountBox.SetValue(SfNumericTextBox.AllowNullProperty, true);
			amountBox.SetValue(SfNumericTextBox.MaximumNumberDecimalDigitsProperty, 2);
			amountBox.SetValue(SfNumericTextBox.FontSizeProperty, 15d);
			amountBox.SetValue(SfNumericTextBox.TextColorProperty, Color.FromHex("#000001"));
			// Both Completed and Unfocused call the same changed command, so an edit is reported
			// whether the user confirms it or leaves the field.
			amountBox.Behaviors.Add(CreateAmountChangedBehavior("Completed", listViewReference));
			amountBox.Behaviors.Add(CreateAmountChangedBehavior("Unfocused", listViewReference));
			amountLayout.Children.Add(amountBox);

			amountLayout.Children.Add(CreateAmountButton("\uF0DD", "BindingContext.PosAmountMinus", listViewReference));
			grid.Children.Add(amountLayout);

			var numberGrid = new Grid { BackgroundColor = Color.White };
			Grid.SetRow(numberGrid, 0);
			Grid.SetColumn(numberGrid, 1);
			var numberLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
			// Column 0 here refers to numberGrid's own single column, not the outer grid.
			Grid.SetColumn(numberLayout, 0);
			numberLayout.Children.Add(new Label { Text = "Artikelnr.: ", FontSize = 10, TextColor = Color.Black });
			var numberLabel = new Label { FontSize = 10, TextColor = Color.Black };
			numberLabel.SetBinding(Label.TextProperty, new Binding("Number"));
			numberLayout.Children.Add(numberLabel);
			numberGrid.Children.Add(numberLayout);
			grid.Children.Add(numberGrid);

			var detailLayout = new StackLayout
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				Spacing = 0,
				Margin = new Thickness(0, 0),
				BackgroundColor = Color.White
			};
			Grid.SetColumn(detailLayout, 1);
			Grid.SetRow(detailLayout, 1);

			var descriptionLabel = new Label { FontSize = 12, TextColor = Color.Black, FontAttributes = FontAttributes.Bold };
			descriptionLabel.SetBinding(Label.TextProperty, new Binding("Description"));
			detailLayout.Children.Add(descriptionLabel);

			var priceLayout = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 2 };
			// InverseBoolConverter flips the flag, so the price line shows only while
			// SettingHideArticlePrice is false.
			priceLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding(
				"BindingContext.SettingHideArticlePrice",
				converter: (IValueConverter)GetStaticResource("InverseBoolConverter"),
				source: listViewReference));

			var priceLabel = new Label { FontSize = 10, TextColor = Color.Gray };
			// The format always shows two decimals, so a price of 3.5 reads "3.50".
			priceLabel.SetBinding(Label.TextProperty, new Binding("Price1", stringFormat: "{0:0.00}"));
			priceLayout.Children.Add(priceLabel);
			priceLayout.Children.Add(new Label { Text = " €/", FontSize = 10, TextColor = Color.Gray });
			// The -2 horizontal margin pulls the unit text close to the "€/" label.
			var unitLabel = new Label { FontSize = 10, TextColor = Color.Gray, Margin = new Thickness(-2, 0) };
			unitLabel.SetBinding(Label.TextProperty, new Binding("Unit"));
			priceLayout.Children.Add(unitLabel);
			detailLayout.Children.Add(priceLayout);
			grid.Children.Add(detailLayout);

			var separator = new Frame
			{
				BorderColor = (Color)GetStaticResource("Garrilix_blue"),
				WidthRequest = 1,
				Margin = new Thickness(10, 0),
				VerticalOptions = LayoutOptions.Center,
				BackgroundColor = Color.White
			};
			// Placed in the one-unit row and spanning both columns, the frame draws a divider
			// across the whole cell.
			Grid.SetRow(separator, 2);
			Grid.SetColumnSpan(separator, 2);
			grid.Children.Add(separator);

			return new ViewCell { View = grid };
		}

		/// <summary>
		/// Creates a transparent icon-font button whose command comes from commandPath on the
		/// list's context and whose parameter is the row item; its visual states turn the glyph
		/// gray while pressed and blue otherwise, with the background transparent in both.
		/// </summary>
		private Button CreateAmountButton(string glyph, string commandPath, object listViewReference)
		{
			var button = new Button
			{
				Text = glyph,
				FontFamily = (string)GetStaticResource("FontAwesomeRegular"),
				FontSize = 20,
				BorderColor = Color.Transparent,
				BackgroundColor = Color.Transparent,
				TextColor = (Color)GetStaticResource("Garrilix_blue"),
				VerticalOptions = LayoutOptions.Center,
				Padding = new Thickness(0),
				HeightRequest = 25
			};
			button.SetBinding(Button.CommandProperty, new Binding(commandPath, source: listViewReference));
			button.SetBinding(Button.CommandParameterProperty, new Binding("."));

			var normal = new VisualState { Name = "Normal" };
			normal.Setters.Add(new Setter { Property = Button.TextColorProperty, Value = GetStaticResource("Garrilix_blue") });
			normal.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent });
			var pressed = new VisualState { Name = "Pressed" };
			pressed.Setters.Add(new Setter { Property = Button.TextColorProperty, Value = Color.Gray });
			pressed.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent });
			var commonStates = new VisualStateGroup { Name = "CommonStates" };
			commonStates.States.Add(normal);
			commonStates.States.Add(pressed);
			VisualStateManager.SetVisualStateGroups(button, new VisualStateGroupList { commonStates });

			return button;
		}

		/// <summary>
		/// Creates a behavior that turns the named event of the quantity box into a
		/// PosAmountChangedCommand call with the row item as parameter.
		/// </summary>
		private static EventToCommandBehavior CreateAmountChangedBehavior(string eventName, object listViewReference)
		{
			var behavior = new EventToCommandBehavior();
			behavior.SetValue(EventToCommandBehavior.EventNameProperty, eventName);
			behavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("BindingContext.PosAmountChangedCommand", source: listViewReference));
			behavior.SetBinding(EventToCommandBehavior.CommandParameterProperty, new Binding("."));
			return behavior;
		}

		/// <summary>
		/// Resources defined on the page take precedence; a key missing there is read from the
		/// application dictionary, whose indexer throws when the key is absent there too.
		/// </summary>
		private object GetStaticResource(string key)
		{
			if (Resources != null && Resources.TryGetValue(key, out var value))
				return value;
			return Application.Current.Resources[key];
		}
	}
}
