/*
 * Code-behind for a view whose destListView toggles an item's selection on a hold gesture, adding
 * it to SelectedItems if absent and removing it if present.
 */
using NortaTro.Models;
using Syncfusion.ListView.XForms;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NortaTro.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditDocuMembersView : ContentView
    {
        public EditDocuMembersView()
        {
            InitializeComponent();

            // Subscribed after InitializeComponent, which creates destListView from the XAML.
            destListView.ItemHolding += DestListView_ItemHolding;
        }

        private void DestListView_ItemHolding(Object sender, ItemHoldingEventArgs e)
        {
            if (destListView.SelectedItems.Contains(e.ItemData as DocuAddressAssignModel))
            {
                destListView.SelectedItems.Remove(e.ItemData as DocuAddressAssignModel);
                // Returning here stops the item from being re-added, so a second hold deselects
                // it.
                return;
            }

            destListView.SelectedItems.Add(e.ItemData as DocuAddressAssignModel);
        }
    }
}
