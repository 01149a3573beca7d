/*
 * Code-behind for a page that shows a searchable list of groups. The constructor binds a resolved
 * view model, sets a custom title view and restricts orientation. Search text replaces the list's
 * source with a filtered sequence, and the back button is handed to the view model.
 */
#pragma warning disable RCS1213 // Remove unused member declaration.
#pragma warning disable RCS1102 // Make class static.
using NortaTro.Helpers;
using NortaTro.Models;
using NortaTro.ViewModels;
using NortaTro.ViewModels.Base;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NortaTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderPartialGroupsView : ContentPage
    {
        private readonly OrderPartialGroupsViewModel viewModel;

        public OrderPartialGroupsView()
        {
            InitializeComponent();

            // The same instance goes into the field so the handlers below can reach it without
            // casting BindingContext.
            BindingContext = viewModel = ViewModelLocator.Resolve<OrderPartialGroupsViewModel>();
            NavigationPage.SetTitleView(this, new TitleViewOrderInfo(true, false, true, true, "", false));
            viewModel.RestrictOrientation();
        }

        /// <summary>
        /// Returning true stops the platform from popping the page, so back goes home as the view
        /// model says.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            viewModel.BackButtonPressed();
            return true;
        }

        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Cleared text restores the full collection and drops any earlier filter.
            if (string.IsNullOrEmpty(e.NewTextValue))
            {
                listView.ItemsSource = viewModel.OrderPartialGroups;
            }
            else
            {
                // Both sides are lowercased, so the match ignores case. Dates are formatted as
                // dd.MM.yyyy first, so typing "05.03" matches the 5th of March in any year.
                var searchText = e.NewTextValue.ToLower();
                listView.ItemsSource = viewModel.OrderPartialGroups.Where(i =>
                    i.Name.ToLower().Contains(searchText) ||
                    (i.Number != null && i.Number.ToLower().Contains(searchText)) ||
                    (i.Date.HasValue && i.Date.Value.ToString("dd.MM.yyyy").Contains(searchText))
                );
            }
        }
    }
}
