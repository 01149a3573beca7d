/*
 * Builds the article-selection page in code and binds its back and filter buttons, group-filter
 * picker, search bar, article list and add button to properties and commands of
 * ArticlesSelectionViewModel. Tapping an article updates the list's data-source selection.
 * Pressing search selects the first displayed article whose text contains the search text,
 * ignoring case, and then clears the search bar.
 */
using NortaTro.Custom_Helpers;
using NortaTro.ViewModels;
using Syncfusion.ListView.XForms;
using Syncfusion.SfPicker.XForms;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NortaTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ArticlesSelectionView : ContentPage
    {
        private SearchBar searchBar;

        public ArticlesSelectionView()
        {
            // BuildLayout has to run first because it creates searchBar and listView, and the
            // event subscriptions below would fail on null fields.
            BuildLayout();

            listView.ItemTapped += SelectItem;

            // The view model is read from listView.BindingContext each time search is pressed, not
            // when the handler is attached, so a context set later is still used.
            searchBar.SearchButtonPressed += (s, args) => TrySelectItem(listView, (ArticlesSelectionViewModel)listView.BindingContext, searchBar);

            BindSearchBarTxtStringToSearchCommand(this.searchBar, this.listView, TimeSpan.FromSeconds(0.5));
        }

        private void BuildLayout()
        {
            var backButton = new Button();
            backButton.SetBinding(Button.CommandProperty, nameof(ArticlesSelectionViewModel.BackButtonClickedCommand));

            var filterButton = new Button();
            filterButton.SetBinding(Button.TextProperty, nameof(ArticlesSelectionViewModel.ArticleGroupsFilterButtonName));
            filterButton.SetBinding(Button.CommandProperty, nameof(ArticlesSelectionViewModel.ArticleGroupsFilterButtonClicked));

            var filterPicker = new SfPicker();
            filterPicker.SetBinding(SfPicker.ItemsSourceProperty, nameof(ArticlesSelectionViewModel.ArticleGroupFilters));
            // Two-way bindings let the picker's chosen filter and its open or closed state flow
            // back into the view model.
            filterPicker.SetBinding(SfPicker.SelectedItemProperty, nameof(ArticlesSelectionViewModel.SelectedArticleGroupFilter), BindingMode.TwoWay);
            filterPicker.SetBinding(SfPicker.IsOpenProperty, nameof(ArticlesSelectionViewModel.ArticleGroupFilterPickerIsOpen), BindingMode.TwoWay);

            searchBar = new SearchBar();
            // Two-way, so clearing searchBar.Text in TrySelectItem also clears
            // SearchedArticlesText.
            searchBar.SetBinding(SearchBar.TextProperty, nameof(ArticlesSelectionViewModel.SearchedArticlesText), BindingMode.TwoWay);

            // FillAndExpand lets the list take the vertical space left between the search bar and
            // the add button.
            listView = new SfListView { VerticalOptions = LayoutOptions.FillAndExpand };
            listView.SetBinding(SfListView.ItemsSourceProperty, nameof(ArticlesSelectionViewModel.Articles));
            listView.SetBinding(SfListView.HoldCommandProperty, nameof(ArticlesSelectionViewModel.AskForPositionAmountCommand));

            var addButton = new Button();
            addButton.SetBinding(Button.TextProperty, nameof(ArticlesSelectionViewModel.AddPositionsButtonText));
            addButton.SetBinding(Button.IsEnabledProperty, nameof(ArticlesSelectionViewModel.PositionsButtonIsEnabled));
            addButton.SetBinding(Button.CommandProperty, nameof(ArticlesSelectionViewModel.AddSelectedArticlesButtonClicked));

            var header = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { backButton, filterButton }
            };

            // The order of the children sets their top-to-bottom order on screen.
            Content = new StackLayout
            {
                Children = { header, filterPicker, searchBar, listView, addButton }
            };
        }

        /// <summary>
        /// With nothing selected, the tapped item becomes the data-source selection. If the current
        /// selection's Id is missing from SelectedItems, the tapped item replaces it, and otherwise
        /// the selection is cleared. Every item is cast to ArticleModel.
        /// </summary>
        private void SelectItem(object sender, ItemTappedEventArgs e)
        {
            if (listView.DataSource.SelectedItem == null)
                listView.DataSource.SelectedItem = e.Item;
            else if (!listView.SelectedItems.Select(x => ((Models.ArticleModel)x).Id).Contains(((Models.ArticleModel)listView.DataSource.SelectedItem).Id))
                listView.DataSource.SelectedItem = e.Item;
            else
                listView.DataSource.SelectedItem = null;
        }

        private void TrySelectItem(SfListView listView, ArticlesSelectionViewModel viewModel, SearchBar searchBar)
        {
            // Null or empty search text does nothing.
            if (string.IsNullOrEmpty(searchBar.Text))
                return;

            if (listView.DataSource.SelectedItem == null)
            {
                // Each item's ToString is compared in upper case, so "abc" matches an item shown
                // as "xABCy", and the first match in display order wins.
                var data = listView.DataSource.DisplayItems.Where(n => n.ToString().ToUpper().Contains(searchBar.Text.ToUpper()));

                var match = data.FirstOrDefault();
                if (match == null)
                    return;

                listView.SelectedItem = match;
                // Clearing the text after a match is done only when something was found.
                searchBar.Text = "";

            }
            else if (!listView.SelectedItems.Select(x => ((Models.ArticleModel)x).Id).Contains(((Models.ArticleModel)listView.DataSource.SelectedItem).Id))
            {
                // Same search as above, run only when the current selection's Id is absent from
                // SelectedItems. When it is present, pressing search changes nothing.
                var data = listView.DataSource.DisplayItems.Where(n => n.ToString().ToUpper().Contains(searchBar.Text.ToUpper()));

                var match = data.FirstOrDefault();
                if (match == null)
                    return;

                listView.SelectedItem = match;
                searchBar.Text = "";
            }
        }
    }
}
