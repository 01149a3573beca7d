/*
 * Shows orders in a Syncfusion list whose rows come from an OrderItemTemplate built around that
 * list, and passes each tapped row to the bound MainViewModel.
 */
using NortaTro.ViewModels;
using Syncfusion.ListView.XForms;
using System; 
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NortaTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AllOrdersViewSFList : ContentView
    {
        public AllOrdersViewSFList()
        {
            InitializeComponent();
            // Runs after InitializeComponent, which creates listView.
            listView.ItemTemplate = new DataTemplate(new OrderItemTemplate(listView).LoadDataTemplate);
            listView.ItemTapped += ListView_ItemTapped;
        }

        private async void ListView_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            // Requires BindingContext to be a MainViewModel, because a null from the cast throws
            // here.
            await (BindingContext as MainViewModel).ExecuteShowOrderContextMenuCommand(e);
        }
    }
}
