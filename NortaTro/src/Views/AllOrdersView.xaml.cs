/*
 * Shows a list of orders with pull-to-refresh through the shared view model; off desktop, it hides
 * the filter bar and the main view's bottom tabs while the filter box has focus.
 */
using System;
using NortaTro.ViewModels;
using Telerik.XamarinForms.DataControls.ListView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NortaTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AllOrdersView : ContentView
    {
        MainViewModel viewModel;
        MainView mainView;

        public AllOrdersView(MainViewModel mainViewModel, MainView mainView)
        {
            InitializeComponent();
            listView.ItemTemplate = new DataTemplate(LoadDataTemplate);
            // On desktop these handlers are not attached, so the filters and tabs always stay
            // visible there.
            if(Device.Idiom != TargetIdiom.Desktop)
            {
                OrderFilterText.Focused += OrderFilterText_Focused;
                OrderFilterText.Unfocused += OrderFilterText_Unfocused;
            }
            
            viewModel = mainViewModel;
            this.mainView = mainView;
        }

        private void OrderFilterText_Focused(object sender, FocusEventArgs e)
        {
            this.OrderFiltersScrollView.IsVisible = false;
            mainView.HideBottomTabs();
        }

        /// <summary>
        /// Restores exactly what the focus handler hid, so the two handlers must stay paired.
        /// </summary>
        private void OrderFilterText_Unfocused(object sender, FocusEventArgs e)
        {
            this.OrderFiltersScrollView.IsVisible = true;
            mainView.ShowBottomTabs();
        }

        private async void listView_RefreshRequested(object sender, PullToRefreshRequestedEventArgs e)
        {
            await viewModel.LoadOrders(false);
            // Runs only after LoadOrders completes, so the refresh indicator stays until loading
            // ends; if LoadOrders throws, this line is skipped.
            this.listView.EndRefresh(false);
        }
    }
}
