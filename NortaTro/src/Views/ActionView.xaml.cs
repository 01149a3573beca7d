/*
 * Shows an order-info panel beside the main action layout and decides how it appears on the
 * device. On non-phone idioms the panel is shown only in landscape, through the width of its grid
 * column. On phones the panel's enclosing grid spans both columns and slides sideways; a tap or
 * swipe flips OrderInfoIsToggled, whose setter runs the slide and arrow animations.
 */
namespace NortaTro.Views
{
    using System;

    using NortaTro.ViewModels;
    using NortaTro.Models;

    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using Syncfusion.SfCalendar.XForms;
    using Syncfusion.SfAutoComplete.XForms;
    using ZXing.Net.Mobile.Forms;
    using Syncfusion.SfListView.XForms;

    using ZXing.Mobile;

    using Plugin.Media;
    using Plugin.Media.Abstractions;

    using Microsoft.AppCenter.Crashes;

    using Acr.UserDialogs;
    using Xamarin.Essentials;

    using Syncfusion.SfBusyIndicator.XForms;

    using SkiaSharp;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActionView : ContentView
    {
        bool _orderInfoIsToggled = false;
        public bool OrderInfoIsToggled
        {
            get { return _orderInfoIsToggled; }
            // Neither animation is awaited, so the setter returns before they finish. Open
            // position: with mainGrid 400 wide, 20 horizontal padding and orderInfoGrid 300 wide,
            // x = 400 - 10 - 300 = 90.
            set {
                _orderInfoIsToggled = value;
                var parent = OrderInfoGrid.Parent.Parent as Grid;
                if (value == true)
                {
                    parent.TranslateTo((mainGrid.Width - (mainGrid.Padding.HorizontalThickness / 2)) - orderInfoGrid.Width, 0, animationDuration);
                    orderInfoArrowLabel.RotateTo(180, animationDuration);
                }
                else
                {
                    // Closed position leaves only the arrow plus 5 units on screen: with a 30-wide
                    // arrow, x = 390 - 30 - 5 = 355.
                    orderInfoArrowLabel.RotateTo(0, animationDuration);
                    parent.TranslateTo((mainGrid.Width - (mainGrid.Padding.HorizontalThickness / 2)) - orderInfoArrow.Width - 5, 0, animationDuration);
                }
            }
        }
        /// <summary>
        /// True on every idiom except phone, which selects the column layout over the sliding
        /// panel.
        /// </summary>
        private bool adjustMenu = Device.Idiom != TargetIdiom.Phone;
        private uint animationDuration = 250;
        public ActionView()
        {
            InitializeComponent();
            BuildActionLayout();
            // The arrow is visible only on phones.
            orderInfoArrow.IsVisible = !adjustMenu;
        }

		public void AdjustMenuDisplay(double width, double height)
		{
            if (adjustMenu)
            {
                OrderInfoGrid.IsVisible = width > height;
                if (OrderInfoGrid.IsVisible)
                {
                    orderInfoColumn.Width = new GridLength(1, GridUnitType.Star);
                }
                else if (!OrderInfoGrid.IsVisible)
                {
                    // A 1-unit absolute width collapses the column in portrait.
                    orderInfoColumn.Width = new GridLength(1, GridUnitType.Absolute);
                }
            }
            else
            {

                // On phones the panel spans columns 0 and 1 and is reset to closed, which slides
                // it to the arrow-only position.
                orderInfoColumn.Width = new GridLength(1, GridUnitType.Absolute);
                var parent = OrderInfoGrid.Parent.Parent as Grid;
                parent.SetValue(Grid.ColumnProperty, 0);
                parent.SetValue(Grid.ColumnSpanProperty, 2);
                OrderInfoIsToggled = false;
            }
        }

        void ExtendOrderInfoTapped(object sender, EventArgs e)
        {
            ToggleOrderInfoVisibility();
        }

        void ToggleOrderInfoVisibility()
        {
            OrderInfoIsToggled = !OrderInfoIsToggled;
        }

        void ExtendedOrderInfoSwiped(object sender, EventArgs e)
        {
            var swipedEvent = e as SwipedEventArgs;
            // Only a right swipe while open or a left swipe while closed changes the state; other
            // swipes are ignored.
            if ((OrderInfoIsToggled && swipedEvent.Direction == SwipeDirection.Right) || (!OrderInfoIsToggled && swipedEvent.Direction == SwipeDirection.Left))
            {
                OrderInfoIsToggled = !OrderInfoIsToggled;
            }
        }
    }
}
