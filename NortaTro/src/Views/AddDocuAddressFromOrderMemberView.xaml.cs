/*
 * Filters a Syncfusion list of members as the user types: the text-changed handler keeps the
 * search bar, sets the filter predicate on the list's data source and refreshes it.
 */
using NortaTro.Models;
using NortaTro.ViewModels;
using Syncfusion.ListView.XForms;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NortaTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddDocuAddressFromOrderMemberView : ContentView
    {
        /// <summary>
        /// Stays null until the first text change, so until then the filter passes every item.
        /// </summary>
        SearchBar searchBar;

        public AddDocuAddressFromOrderMemberView()
        {
            InitializeComponent();
        }

        void OrderMembersFilterText_TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            searchBar = sender as SearchBar;

            if (listView.DataSource != null)
            {
                listView.DataSource.Filter = FilterOrderMembers;
                // Re-runs the predicate over all items, which reads the search bar stored just
                // above.
                listView.DataSource.RefreshFilter();
            }
        }

        private bool FilterOrderMembers(object obj)
        {
            // Null text shows the whole list.
            if (searchBar == null || searchBar.Text == null)
                return true;

            var order = obj as MemberModel;
            // Matches, ignoring case, if the text appears in any of these fields, e.g. "ab"
            // matches Name "Abc"; null optional fields are skipped.
            if ((order.Name.ToLower().Contains(searchBar.Text.ToLower()))
                        || (order.MemberType != null && order.MemberType.Name.ToLower().Contains(searchBar.Text.ToLower()))
                        || (order.Description != null && order.Description.ToLower().Contains(searchBar.Text.ToLower()))
                        || (order.MemberFunction != null && order.MemberFunction.ToLower().Contains(searchBar.Text.ToLower()))
                        || (order.Info != null && order.Info.ToLower().Contains(searchBar.Text.ToLower())))
                return true;
            return false;
        }
    }
}
