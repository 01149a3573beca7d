/*
 * Supplies ActionView with binding and template factories whose paths resolve against the view's
 * binding context, such as the MainViewModel. Each getter creates a new object on every access, so
 * callers never share one Binding or DataTemplate.
 */
using NortaTro.Helpers;
using NortaTro.Models;
using NortaTro.Services;
using NortaTro.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NortaTro.Views
{
    public partial class ActionView : ContentView
    {
        #region 1、开始 Xaml控件定义 
        #endregion  结束 Xaml控件定义  开始 变量定义

        // Bindings against MainViewModel as binding context
        internal static BindingBase MainViewModelBinding => new Binding(".");

        /// <summary>
        /// Order-related paths go through ActiveOrderModel, so these bindings follow whichever
        /// order is currently active.
        /// </summary>
        internal static BindingBase ActiveOrderModelBinding => new Binding("ActiveOrderModel");

        internal static BindingBase LocalExistingDeliveryNotesBinding => new Binding("ActiveOrderModel.LocalExistingDeliveryNotes");

        internal static BindingBase LocalExistingProofsOfPerformanceBinding => new Binding("ActiveOrderModel.LocalExistingProofsOfPerformance");

        internal static BindingBase LocalExistingDocusBinding => new Binding("ActiveOrderModel.LocalExistingDocus");

        internal static BindingBase LocalExistingOrderPartialGroupsBinding => new Binding("ActiveOrderModel.LocalExistingOrderPartialGroups");

        internal static BindingBase AddressTextBlockBinding => new Binding("ActiveOrderModel.AddressTextBlock");

        internal static BindingBase AddressDeliveryTextBlockBinding => new Binding("ActiveOrderModel.AddressDeliveryTextBlock");

        // Template for the recently used items
        internal static DataTemplate RecentlyUsedItemTemplate => new DataTemplate(() =>
        {
            // The factory lambda runs once per templated item, so each item gets its own grid.
            var grid = new RecentlyUsedItemsTemplateGrid();
            // With Self as source, the path starts at the grid and reads its parent's
            // BindingContext.RecentlyUsedItemToActiveOrder, instead of the item the template is
            // bound to.
            grid.SetBinding(BindingContextProperty, new Binding("Parent.BindingContext.RecentlyUsedItemToActiveOrder", source: RelativeBindingSource.Self));
            return grid;
        });
    }
}
