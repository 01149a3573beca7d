/*
 * Builds the scheduler's appointment cell in code. The constructor loads the view's markup and
 * then gives the scheduler a DataTemplate whose factory creates a three-row grid for each
 * appointment. The top row shows the staff name on the left and type and state on the right. The
 * middle row stacks the subject, date, order number and name, and delivery address, and the bottom
 * row draws a thin separator. Each label binds by property name, so each appointment's binding
 * context must expose those names.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NortaTro.Views
{
	/// <summary>
	/// Content view for scheduling appointments.
	/// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SchedulerView : ContentView
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="SchedulerView"/> class.
		/// </summary>
		public SchedulerView()
		{
			// This must run first because it creates the Scheduler element that the next statement
			// sets.
			InitializeComponent();

			// Scheduler Appointment Template
			this.Scheduler.AppointmentTemplate = new DataTemplate((() => {
				// The factory runs each time the template is instantiated, so appointments do not
				// share controls.
				var grid = new Grid { BackgroundColor = Color.FromRgba(225, 241, 250, 255) };
				grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
				grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
				// This row is fixed at one unit high and holds only the separator frame.
				grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) });

				var topLayout = new Grid()
				{
					BackgroundColor = Color.FromRgba(225, 241, 250, 255),
					VerticalOptions = LayoutOptions.Start,
					HorizontalOptions = LayoutOptions.Fill,
					Margin = new Thickness(0)
				};
				// The star column gives the name the leftover width, and the auto column fits the
				// type and state text.
				topLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
				topLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
				var nameLabel = new Label()
				{
					FontSize = 10,
					HorizontalOptions = LayoutOptions.Start
				};
				nameLabel.SetBinding(Label.TextProperty, "StaffName");
				topLayout.Children.Add(nameLabel);

				var typeLayout = new StackLayout()
				{
					Orientation = StackOrientation.Horizontal,
				};
				// Column 1 is the auto column; nameLabel has no column set, so it stays in column
				// 0.
				Grid.SetColumn(typeLayout, 1);
				var typeLabel = new Label
				{
					FontSize = 10,
					HorizontalOptions = LayoutOptions.End
				};
				typeLabel.SetBinding(Label.TextProperty, "TypeString");
				typeLayout.Children.Add(typeLabel);

				// This literal dash sits between the bound values, so type A and state B render as
				// "A - B".
				var divideLabel = new Label
				{
					Text = "-",
					FontSize = 10,
					HorizontalOptions = LayoutOptions.End
				};
				typeLayout.Children.Add(divideLabel);

				var stateLabel = new Label()
				{
					FontSize = 10,
					HorizontalOptions = LayoutOptions.End
				};
				stateLabel.SetBinding(Label.TextProperty, "StateString");
				typeLayout.Children.Add(stateLabel);
				topLayout.Children.Add(typeLayout);
				var bottomLayout = new StackLayout()
				{
					VerticalOptions = LayoutOptions.FillAndExpand,
					BackgroundColor = Color.FromRgba(225, 241, 250, 255)
				};
				// Row 1 is the star row, so the details fill the remaining height; topLayout stays
				// in row 0.
				Grid.SetRow(bottomLayout, 1);
				var SubjectLabel = new Label
				{
					FontSize = 14,
					TextColor = Color.Black,
					FontAttributes = FontAttributes.Bold
				};
				SubjectLabel.SetBinding(Label.TextProperty, "Subject");
				bottomLayout.Children.Add(SubjectLabel);
				var DateStringLabel = new Label
				{
					FontSize = 12,
					TextColor = Color.Black
				};
				DateStringLabel.SetBinding(Label.TextProperty, "DateString");
				bottomLayout.Children.Add(DateStringLabel);

				var orderNumberLayout = new StackLayout
				{
					Orientation = StackOrientation.Horizontal
				};
				var orderNumberLabel = new Label()
				{
					FontSize = 10,
					TextColor = Color.Black
				};
				orderNumberLabel.SetBinding(Label.TextProperty, "OrderNumber");
				orderNumberLayout.Children.Add(orderNumberLabel);

				var orderNameLabel = new Label
				{
					FontSize = 10,
					TextColor = Color.Black
				};
				orderNameLabel.SetBinding(Label.TextProperty, "OrderName1");
				orderNumberLayout.Children.Add(orderNameLabel);
				bottomLayout.Children.Add(orderNumberLayout);

				var AddressLabel = new Label
				{
					FontSize = 10,
					TextColor = Color.Black
				};
				AddressLabel.SetBinding(Label.TextProperty, "OrderAddressDeliveryTextLine");
				bottomLayout.Children.Add(AddressLabel);

				grid.Children.Add(topLayout);
				grid.Children.Add(bottomLayout);
				var lineFrame = new Frame
				{
					BorderColor = (Color)Application.Current.Resources["Garrilix_blue"],
					WidthRequest = 1,
					Margin = new Thickness(10, 0),
					VerticalOptions = LayoutOptions.Center
				};
				Grid.SetRow(lineFrame, 2);
				grid.Children.Add(lineFrame);

				return grid;
			}));
		}
	}
}
