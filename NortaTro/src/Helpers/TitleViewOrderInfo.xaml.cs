/*
 * A title bar whose constructor flags pick which of its back, sync, home and order-info parts are
 * shown. Its two handlers return the user to the overview. When the sender's binding context is a
 * MainViewModel, they only reset that model's tab indexes; otherwise they pop the navigation stack
 * to its root.
 */
using System;
using Syncfusion.XForms.BadgeView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NortaTro.Helpers
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TitleViewOrderInfo : StackLayout
    {
        public TitleViewOrderInfo(bool backButton, bool syncButton, bool homeButton, bool orderInfo,  string title = "", bool syncIndicator =  false)
        {
            // Must run first, because the named elements used below are created from the XAML.
            InitializeComponent();

            BackButton.IsVisible = backButton;
            SyncButtonBadgeView.IsVisible = syncButton;
            HomeButton.IsVisible = homeButton;
            OrderInfo.IsVisible = orderInfo;
            // The title label and the order info never show together.
            TitleLabel.IsVisible = !orderInfo;
            TitleLabel.Text = title;

            SyncIndicator.IsVisible = syncIndicator;
        }

        async void HomeButton_Clicked(object sender, EventArgs e)
        {
            // The cast throws if the handler is wired to anything other than a Button.
            if (((Button)sender).BindingContext is ViewModels.MainViewModel)
            {
                var context = ((Button)sender).BindingContext as ViewModels.MainViewModel;

                context.SelectedMainTabIndex = 0;
                context.SelectedOverviewTabIndex = 0;
            }
            else
            {
                // Navigation is allowed by default, and only an EditDocuViewModel can cancel it.
                bool canNavigate = true;
                if (((Button)sender).BindingContext is ViewModels.EditDocuViewModel)
                {
                    canNavigate = await (((Button)sender).BindingContext as ViewModels.EditDocuViewModel).AskForAbortEditing();
                }
                if (canNavigate)
                {
                    // This flag is set before the pop starts.
                    App.NavigateToRoot = true;
                    await Navigation.PopToRootAsync();
                }
            }
        }

        async void EditOrder(object sender, EventArgs e)
        {
            Application.Current.MainPage.TabIndex = 0;
            App.OverviewSelectedTabIndex = Convert.ToInt32(App.OverviewOrderTabIndex);

            // The sender must be a StackLayout, or the cast throws.
            if (((StackLayout)sender).BindingContext is ViewModels.MainViewModel)
            {
                var context = ((StackLayout)sender).BindingContext as ViewModels.MainViewModel;

                context.SelectedMainTabIndex = 0;
                context.SelectedOverviewTabIndex = App.OverviewSelectedTabIndex;
            }
            else
            {
                await Navigation.PopToRootAsync();
            }
        }
    }
}
