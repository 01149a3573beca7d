/*
 * Code-behind for a page that edits a proof of performance, with one view model resolved in the
 * constructor and shared by every handler. When the view model raises VmInitialized, the tab view
 * is rebuilt with three fixed tabs and up to two more, depending on whether its checklist lists
 * have entries. OnAppearing and OnDisappearing pair up to attach and detach the init handler, the
 * keyboard message subscription and the title view. Back presses are sent to the view model and
 * never left to the platform.
 */
using System;
using NortaTro.ViewModels;
using NortaTro.ViewModels.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NortaTro.Helpers;
using NortaTro.Services.KeyboardListener;
using NortaTro.Models;
using Syncfusion.XForms.TabView;
using Xamarin.Essentials;
using Device = Xamarin.Forms.Device;
using Label = Xamarin.Forms.Label;

namespace NortaTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditProofOfPerformanceView : ContentPage
    {
        private EditProofOfPerformanceViewModel viewModel;

        public EditProofOfPerformanceView()
        {
            InitializeComponent();

            // The same instance is kept in the field so the event handlers and lifecycle overrides
            // all act on the bound view model.
            BindingContext = viewModel = ViewModelLocator.Resolve<EditProofOfPerformanceViewModel>();
            viewModel.AllowLandscapeOrientation();

            // Set here and again in OnAppearing, because OnDisappearing clears the title view.
            NavigationPage.SetTitleView(this, new TitleViewOrderInfo(true, false, true, true, "", false));

            CalendarOverlay.PropertyChanged += CalendarOverlay_PropertyChanged;
        }

        private void CalendarOverlay_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The calendar view is built only once, the first time IsVisible changes while the
            // content slot is empty, and is reused on later changes.
            var contentView = CalendarOverlay.FindByName<ContentView>("content");

            if (e.PropertyName == "IsVisible" && contentView.Content == null)
            {
                contentView.Content = new DateSelectionCalendarView();
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Only phones react. At 800 by 400 the title is hidden, and at 400 by 800 it is shown
            // again. Other idioms leave it unchanged.
            if (Device.Idiom == TargetIdiom.Phone)
            {
                if (width > height)
                {
                    EditPopTitle.IsVisible = false;
                    return;
                }
                EditPopTitle.IsVisible = true;
            }
        }

        protected override async void OnAppearing()
        {
            // Attached on every appearance and detached in OnDisappearing, so the handler is never
            // registered twice.
            viewModel.VmInitialized += InitTabItems;

            // Unsubscribing first keeps repeated appearances from stacking handlers, so each
            // keyboard message reaches OnKeyDown once.
            MessagingCenter.Unsubscribe<IKeyboardListener, string>(this, "KeyboardListener");
            MessagingCenter.Subscribe<IKeyboardListener, string>(this, "KeyboardListener", (sender, args) =>
            {
                viewModel.OnKeyDown(args);
            });

            // The shared flag is cleared only after the update completes, so the edited wage is
            // applied once each time the flag is set.
            if (App.popWageEditing)
            {
                await viewModel.UpdateEditedWage();
                App.popWageEditing = false;
            }

            if (NavigationPage.GetTitleView(this) == null)
            {
                NavigationPage.SetTitleView(this, new TitleViewOrderInfo(true, false, true, true, "", false));
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // The view model's back handling runs only when CloseDetailViews returns false.
            // Returning true suppresses the default back navigation either way.
            if (!viewModel.CloseDetailViews())
            {
                viewModel.BackButtonPressed();
            }

            return true;
        }

        private void BackButton_Clicked(object sender, EventArgs e)
        {
            OnBackButtonPressed();
        }

        protected override void OnDisappearing()
        {
            NavigationPage.SetTitleView(this, null);

            // The keyboard subscription is kept when the view model's navigateToWagesViewModel is
            // set, so key input still reaches it on that route.
            if (!viewModel.navigateToWagesViewModel)
            {
                MessagingCenter.Unsubscribe<IKeyboardListener, string>(this, "KeyboardListener");
            }
            viewModel.VmInitialized -= InitTabItems;

            viewModel.CloseDetailViews();
        }

        private async void InitTabItems(object sender, EventArgs eventArgs)
        {
            // A null list makes the comparison false, so a missing list is treated like an empty
            // one and its tab is left out.
            var hasChecklists = viewModel.Checklists?.Count > 0;
            var hasChecklistsForHTML = viewModel.ChecklistsForHTML?.Count > 0;

            var garrilixBlue = (Color)Application.Current.Resources["Garrilix_blue"];
            var titleSize = 15;

            // A fresh collection replaces the old one, so a repeated init doesn't append duplicate
            // tabs.
            ProofOfPerformanceTabView.Items = new TabItemCollection();
            ProofOfPerformanceTabView.Items.Add(new SfTabItem
            {
                Title = "Daten",
                TitleFontColor = Color.White,
                SelectionColor = garrilixBlue,
                TitleFontSize = titleSize,
                Content = new ScrollView
                {
                    Content = new ProofOfPerformanceHeaderView()
                }
            });
            ProofOfPerformanceTabView.Items.Add(new SfTabItem
            {
                Title = "Texte",
                TitleFontColor = Color.White,
                SelectionColor = garrilixBlue,
                TitleFontSize = titleSize,
                Content = new ProofOfPerformanceTextView()
            });
            ProofOfPerformanceTabView.Items.Add(new SfTabItem
            {
                Title = "Positionen",
                TitleFontColor = Color.White,
                SelectionColor = garrilixBlue,
                TitleFontSize = titleSize,
                Content = new ProofOfPerformancePositionsView()
            });

            if (hasChecklists)
            {
                ProofOfPerformanceTabView.Items.Add(new SfTabItem
                {
                    Title = "Sonstiges",
                    TitleFontColor = Color.White,
                    SelectionColor = garrilixBlue,
                    TitleFontSize = titleSize,
                    Content = new ProofOfPerformanceChecklistsView()
                });
            }

            if (hasChecklistsForHTML)
            {
                var tabItemHtml = new SfTabItem()
                {
                    Title = "Zusatz",
                    TitleFontColor = Color.White,
                    SelectionColor = garrilixBlue,
                    TitleFontSize = titleSize,
                    Content = new ChecklistWebViewView(viewModel.ChecklistsForHTML),
                    StyleId = "htmlChecklistTab"
                };
                ProofOfPerformanceTabView.Items.Add(tabItemHtml);
                // The tab is added before the HTML is initialized.
                await viewModel.ChecklistWebViewVM.InitializeHtmlView();
            }

            // The stored index is applied only after every tab exists. The reported count is 3
            // with no checklists and 5 when both lists have entries.
            ProofOfPerformanceTabView.SelectedIndex = viewModel.SelectedEditPoPTabIndex;
            viewModel.PopTabsVisibleHeaderCount = ProofOfPerformanceTabView.Items.Count;
        }
    }
}
