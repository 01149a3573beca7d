/*
 * A Xamarin.Forms page that binds to a DbViewModel from the locator, forwards keyboard messages to
 * it while the page is shown, hands back presses to it, and deletes the selected data grid rows
 * through it.
 */
using NortaTro.Helpers;
using NortaTro.Services.KeyboardListener;
using NortaTro.ViewModels;
using NortaTro.ViewModels.Base;
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NortaTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DbView : ContentPage
    {
        private DbViewModel viewModel;
        public NortaTro.Services.INavigationService NavigationService;
        public DbView()
        {
            // The same resolved instance is both the binding source and the target of every
            // forwarded call in this page.
            BindingContext = viewModel = ViewModelLocator.Resolve<DbViewModel>();
            InitializeComponent();


            MessagingCenter.Subscribe<IKeyboardListener, string>(this, "KeyboardListener", (sender, args) =>
            {
                viewModel.OnKeyDown(args);
            });

            viewModel.AllowLandscapeOrientation();
            TitleViewOrderInfo titleView = new TitleViewOrderInfo(true, false, true, false, "Datenbank", false);
            NavigationPage.SetTitleView(this, titleView);
        }

        protected override bool OnBackButtonPressed()
        {
            viewModel.BackButtonPressed();
            // Returning true stops the platform's default back navigation, so the view model
            // decides what happens.
            return true;
        }

        private void BackButton_Clicked(object sender, EventArgs e)
        {
            OnBackButtonPressed();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Removing first keeps exactly one handler registered, even after the constructor's
            // subscription or repeated appearances.
            MessagingCenter.Unsubscribe<IKeyboardListener, string>(this, "KeyboardListener");
            MessagingCenter.Subscribe<IKeyboardListener, string>(this, "KeyboardListener", (sender, args) =>
            {
                viewModel.OnKeyDown(args);
            });
        }

        protected override void OnDisappearing()
        {
            // Key messages are ignored while another page covers this one.
            MessagingCenter.Unsubscribe<IKeyboardListener, string>(this, "KeyboardListener");
        }

        private void DbDataGrid_SelectionChanged(object sender, Syncfusion.SfDataGrid.XForms.GridSelectionChangedEventArgs e)
        {
            // For example, deselecting the last row gives a count of 0 and disables the button.
            DeleteButton.IsEnabled = DbDataGrid.SelectedItems.Count > 0;
        }

        private void DeleteButton_Clicked(object sender, EventArgs e)
        {
            viewModel.ExecuteDeleteElementCommand(DbDataGrid.SelectedItems);
        }
    }
}
