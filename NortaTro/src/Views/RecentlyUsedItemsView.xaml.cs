/*
 * Code-behind for a view whose list selects an entry when the user holds it down.
 */
using NortaTro.ViewModels;
using Plugin.Media.Abstractions;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using NortaTro.Models;

namespace NortaTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RecentlyUsedItemsView : ContentView
    {
        public RecentlyUsedItemsView()
        {
            InitializeComponent();
            // Subscribed after InitializeComponent, which creates RecentItemsListView from the
            // XAML.
            RecentItemsListView.ItemHolding += RecentItemsListView_ItemHolding;
        }

        private void RecentItemsListView_ItemHolding(object sender, ItemHoldingEventArgs e)
        {
            // If the held data is not a RecentlyUsedItemModel, the cast gives null and the
            // selection is cleared.
            RecentlyUsedItemModel item = e.ItemData as RecentlyUsedItemModel;
            RecentItemsListView.SelectedItem = item;
        }
    }
}
