/*
 * Builds in code the cell for one checklist row: a two-row grid whose first row holds one input
 * layout per field type (text, email, date, date and time, time, password, yes/no, integer) and
 * whose second row holds a thin separator. Each layout binds its IsVisible to a flag of the row
 * item, such as IsMail or IsTime, so those flags choose which layouts show. Values bind to
 * properties of the row item. User actions run commands taken from the BindingContext of listView,
 * and each command gets the row item as its parameter. Small factory methods make new labels,
 * buttons, check boxes and entries for each use, and FindResource resolves styles, colors and
 * fonts from this view or from the application.
 */
using System.Collections.Generic;
using NortaTro.Behaviors;

using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace NortaTro.Views
{
	public partial class ProofOfPerformanceChecklistsView : ContentView
	{
		/// <summary>
		/// Each call builds a new ViewCell with its own controls, so no element is shared between
		/// rows. Nothing here sets a binding context, so the bindings resolve against whatever item
		/// the cell is given.
		/// </summary>
		internal object LoadDataTemplate()
		{
			var textEditor = new Editor
			{
				AutoSize = EditorAutoSizeOption.TextChanges,
				Behaviors =
				{
					CreateCommandBehavior("Focused", "BindingContext.OpenTextEditorCommand"),
				},
			};
			// The integer entry binds to the same InputString, so only the IsString and IsInteger
			// flags tell the two apart.
			textEditor.SetBinding(Editor.TextProperty, "InputString");
			textEditor.SetValue(LineColorBehavior.LineColorProperty, Color.Aqua);

			var stringInputLayout = new SfTextInputLayout
			{
				VerticalOptions = LayoutOptions.Center,
				Margin = new Thickness(0, 8, 0, 0),
				MinimumHeightRequest = 40,
				InputView = textEditor,
			};
			// Row 0 is also the grid default, so the other layouts, which never get a row, land in
			// this same cell and overlap this one.
			Grid.SetRow(stringInputLayout, 0);
			stringInputLayout.SetBinding(VisualElement.IsVisibleProperty, "IsString");

			// Besides opening the text editor on focus, this entry raises
			// EmailInputUnfocusedCommand when it loses focus, with the row item as parameter.
			var emailEntry = new Entry
			{
				Keyboard = Keyboard.Email,
				ClearButtonVisibility = ClearButtonVisibility.WhileEditing,
				Behaviors =
				{
					CreateCommandBehavior("Focused", "BindingContext.OpenTextEditorCommand"),
					CreateCommandBehavior("Unfocused", "BindingContext.EmailInputUnfocusedCommand"),
				},
			};
			emailEntry.SetBinding(Entry.TextProperty, "InputMail");

			var emailInputLayout = new SfTextInputLayout
			{
				VerticalOptions = LayoutOptions.Center,
				ErrorText = "keine gültige Email-Adresse",
				Margin = new Thickness(0, 8, 0, 0),
				InputView = emailEntry,
			};
			emailInputLayout.SetBinding(VisualElement.IsVisibleProperty, "IsMail");
			// The ErrorText shows under the entry while the row item's IsInvalidEmail is true.
			// Nothing in this layout sets that flag.
			emailInputLayout.SetBinding(SfTextInputLayout.HasErrorProperty, "IsInvalidEmail");

			var dateLayout = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.Center,
				Children =
				{
					CreateNameLabel(),
					CreateSelectDateButton(),
					CreateIsEmptyCheckBox(),
				},
			};
			dateLayout.SetBinding(VisualElement.IsVisibleProperty, "IsDate");

			// On phones the name label sits above the date and time controls; on tablet and
			// desktop they share one line.
			var dateTimeLayout = new StackLayout
			{
				Orientation = new OnIdiom<StackOrientation>
				{
					Tablet = StackOrientation.Horizontal,
					Phone = StackOrientation.Vertical,
					Desktop = StackOrientation.Horizontal
				},
				VerticalOptions = LayoutOptions.Center,
				Children =
				{
					CreateNameLabel(),
					new StackLayout
					{
						Orientation = StackOrientation.Horizontal,
						Children =
						{
							CreateSelectDateButton(),
							CreateIsEmptyCheckBox(),
							new Grid
							{
								ColumnDefinitions =
								{
									new ColumnDefinition { Width = CreateTimeColumnWidth() },
									new ColumnDefinition { Width = GridLength.Star },
								},
								Children =
								{
									{ CreateTimeEntry(BindingMode.Default), 0, 0 },
									{ CreateTimeButton(), 1, 0 },
								},
							},
						},
					},
				},
			};
			dateTimeLayout.SetBinding(VisualElement.IsVisibleProperty, "IsDateTime");

			// The time row gets its own button, pinned to the start. The date-and-time row builds
			// another one because a view can have only one parent.
			var timeButton = CreateTimeButton();
			timeButton.HorizontalOptions = LayoutOptions.Start;

			var timeLayout = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Children =
				{
					CreateNameLabel(),
					new Grid
					{
						HorizontalOptions = LayoutOptions.FillAndExpand,
						ColumnDefinitions =
						{
							new ColumnDefinition { Width = CreateTimeColumnWidth() },
							new ColumnDefinition { Width = GridLength.Star },
						},
						Children =
						{
							{ CreateTimeEntry(BindingMode.Default), 0, 0 },
							{ timeButton, 1, 0 },
						},
					},
				},
			};
			timeLayout.SetBinding(VisualElement.IsVisibleProperty, "IsTime");

			var passwordEntry = new Entry
			{
				IsPassword = true,
				ClearButtonVisibility = ClearButtonVisibility.WhileEditing,
				Behaviors =
				{
					CreateCommandBehavior("Focused", "BindingContext.OpenTextEditorCommand"),
				},
			};
			passwordEntry.SetBinding(Entry.TextProperty, "InputPassword");

			var passwordInputLayout = new SfTextInputLayout
			{
				EnablePasswordVisibilityToggle = true,
				VerticalOptions = LayoutOptions.Center,
				Margin = new Thickness(0, 8, 0, 0),
				InputView = passwordEntry,
			};
			passwordInputLayout.SetBinding(VisualElement.IsVisibleProperty, "IsPassword");

			var booleanCheckBox = new SfCheckBox();
			// TwoWay: ticking the box is the field's answer.
			booleanCheckBox.SetBinding(ToggleButton.IsCheckedProperty, "InputBoolean", BindingMode.TwoWay);

			var booleanLayout = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.Center,
				Children =
				{
					CreateNameLabel(),
					booleanCheckBox,
				},
			};
			booleanLayout.SetBinding(VisualElement.IsVisibleProperty, "IsBoolean");

			// TextChanged runs TextEditorNumericInputChangeCommand on every edit with the row
			// item. The entry sets no numeric keyboard itself.
			var integerEntry = new Entry
			{
				Behaviors =
				{
					CreateCommandBehavior("Focused", "BindingContext.OpenTextEditorCommand"),
					CreateCommandBehavior("TextChanged", "BindingContext.TextEditorNumericInputChangeCommand"),
				},
			};
			integerEntry.SetBinding(Entry.TextProperty, "InputString");

			var integerInputLayout = new SfTextInputLayout
			{
				VerticalOptions = LayoutOptions.Center,
				Margin = new Thickness(0, 8, 0, 0),
				InputView = integerEntry,
			};
			integerInputLayout.SetBinding(VisualElement.IsVisibleProperty, "IsInteger");

			// The frame sits in the grid's row 1, which is 1 unit high, and is drawn in
			// Garrilix_blue and inset 30 on the left and right.
			var separator = new Frame
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Center,
				BorderColor = FindResource<Color>("Garrilix_blue"),
				Margin = new Thickness(30, 0),
			};
			Grid.SetRow(separator, 1);

			// The eight type layouts all share the Auto-height row 0, and the row item's Is* flags
			// decide which of them are visible.
			var grid = new Grid
			{
				RowDefinitions = {
					new RowDefinition { Height = GridLength.Auto },
					new RowDefinition { Height = 1 },
				},
				Padding = new Thickness(2),
				Children = {
					stringInputLayout,
					emailInputLayout,
					dateLayout,
					dateTimeLayout,
					timeLayout,
					passwordInputLayout,
					booleanLayout,
					integerInputLayout,
					separator,
				}
			};

			var viewCell = new ViewCell { View = grid };
			// A new name scope for each cell lets every row register the same name "EmailEntry"
			// without clashing with other rows.
			var nameScope = new NameScope();
			NameScope.SetNameScope(viewCell, nameScope);
			((INameScope)nameScope).RegisterName("EmailEntry", emailEntry);
			// StyleId takes the same name only when no other id is set.
			if (emailEntry.StyleId == null)
				emailEntry.StyleId = "EmailEntry";

			return viewCell;
		}

		/// <summary>
		/// The command binds through listView, so it comes from that list's BindingContext and not
		/// from the row item. The parameter path "." resolves against the behavior's own binding
		/// context.
		/// </summary>
		private EventToCommandBehavior CreateCommandBehavior(string eventName, string commandPath)
		{
			var behavior = new EventToCommandBehavior
			{
				EventName = eventName,
			};
			behavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding(commandPath, source: listView));
			behavior.SetBinding(EventToCommandBehavior.CommandParameterProperty, ".");
			return behavior;
		}

		/// <summary>
		/// Returns a new label bound to the row's Name. Each layout that shows a caption needs its
		/// own label, because one label cannot sit in two layouts.
		/// </summary>
		private static Label CreateNameLabel()
		{
			var label = new Label
			{
				VerticalTextAlignment = TextAlignment.Center,
			};
			label.SetBinding(Label.TextProperty, "Name");
			return label;
		}

		/// <summary>
		/// The button text comes from SelectDateButtonName. Clicks run
		/// OpenCalendarButtonClickedCommand on listView's BindingContext, with the button's
		/// inherited binding context as parameter.
		/// </summary>
		private Button CreateSelectDateButton()
		{
			var button = new Button
			{
				Style = FindResource<Style>("SelectionButtonStyle"),
				Padding = new Thickness(10, 2),
				Margin = new Thickness(0, 5),
				HeightRequest = 30,
			};
			button.SetBinding(Button.TextProperty, "SelectDateButtonName");
			button.SetBinding(Button.CommandProperty, new Binding("BindingContext.OpenCalendarButtonClickedCommand", source: listView));
			button.SetBinding(Button.CommandParameterProperty, ".");
			return button;
		}

		private SfCheckBox CreateIsEmptyCheckBox()
		{
			var checkBox = new SfCheckBox
			{
				Text = "leer",
				Behaviors =
				{
					CreateCommandBehavior("StateChanged", "BindingContext.EvaluateIsEmptyCheckbox"),
				},
			};
			// The binding is one-way, so ticking the box never writes IsDateEmpty back. The
			// StateChanged behavior sends the change to EvaluateIsEmptyCheckbox instead.
			checkBox.SetBinding(ToggleButton.IsCheckedProperty, "IsDateEmpty", BindingMode.OneWay);
			return checkBox;
		}

		/// <summary>
		/// Android, iOS and WinPhone get a time column 100 wide; UWP and WinRT get an Auto column
		/// that sizes to the entry.
		/// </summary>
		private static OnPlatform<GridLength> CreateTimeColumnWidth()
		{
			var width = new OnPlatform<GridLength>();
			width.Platforms.Add(new On { Platform = new List<string> { "Android", "iOS", "WinPhone" }, Value = "100" });
			width.Platforms.Add(new On { Platform = new List<string> { "UWP", "WinRT" }, Value = "Auto" });
			return width;
		}

		private Entry CreateTimeEntry(BindingMode textMode)
		{
			// MaxLength 5 holds hours, a colon and minutes, for example 23:59. Unfocused and
			// Completed run the same TimeEditorUnfocusedCommand, so leaving the field and pressing
			// enter finish the edit in the same way.
			var entry = new Entry
			{
				MaxLength = 5,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HorizontalTextAlignment = TextAlignment.Center,
				Behaviors = {
					CreateCommandBehavior("Unfocused", "BindingContext.TimeEditorUnfocusedCommand"),
					CreateCommandBehavior("Completed", "BindingContext.TimeEditorUnfocusedCommand"),
				},
			};
			// Both rows pass Default, which is two-way for an entry's text, so typed text reaches
			// SelectTimeButtonName before the unfocus command checks it.
			entry.SetBinding(Entry.TextProperty, "SelectTimeButtonName", textMode);
			return entry;
		}

		/// <summary>
		/// The text is a glyph from the FontAwesomeRegular font resource, drawn in Garrilix_blue on
		/// a transparent background. Clicks run TimeButtonClicked on listView's BindingContext with
		/// the row item.
		/// </summary>
		private Button CreateTimeButton()
		{
			var button = new Button
			{
				Text = "\uF017",
				FontFamily = FindResource<string>("FontAwesomeRegular"),
				TextColor = FindResource<Color>("Garrilix_blue"),
				BackgroundColor = Color.Transparent,
				Padding = new Thickness(0),
				WidthRequest = 30,
			};
			button.SetBinding(Button.CommandProperty, new Binding("BindingContext.TimeButtonClicked", source: listView));
			button.SetBinding(Button.CommandParameterProperty, ".");
			return button;
		}

		private T FindResource<T>(string key)
		{
			object value;
			// Looks in this view's own Resources first and falls back to the application
			// dictionary only when the key is not found here.
			if (!Resources.TryGetValue(key, out value))
				value = Application.Current.Resources[key];
			// A resource stored as OnPlatform<T> is returned through its implicit conversion,
			// which gives the value for the running platform. Any other value is cast straight to
			// T, so a key that holds another type fails at the cast.
			if (value is OnPlatform<T> onPlatform)
				return onPlatform;
			return (T)value;
		}
	}
}
