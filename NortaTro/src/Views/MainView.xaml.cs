/*
 * Code-behind for the main page, which hosts a bottom tab view with a nested overview tab view in
 * its first item and a center button bound to a view model command. Overview tabs are filled
 * lazily: a tab's content is created, and its data loaded through the view model, the first time
 * it is selected after the view model reports its tab collection is initialized. View model
 * property changes and main tab switches rebuild the navigation title view, so the sync icon
 * appears only on the first main tab. OnAppearing and OnDisappearing pair the connectivity and
 * keyboard subscriptions. The back button steps the tabs back to index 0 before it lets the page
 * close.
 */
using NortaTro.Helpers;
using NortaTro.Models;
using NortaTro.Services.Data;
using NortaTro.Services.KeyboardListener;
using NortaTro.Services.Settings;
using NortaTro.ViewModels;
using NortaTro.ViewModels.Base;
using Syncfusion.SfNumericTextBox.XForms;
using Syncfusion.XForms.PopupLayout;
using System;
using System.Linq;
using System.Timers;
using Syncfusion.XForms.TabView;
using Telerik.XamarinForms.DataControls.ExpanderView;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SelectionChangedEventArgs = Syncfusion.XForms.TabView.SelectionChangedEventArgs;

namespace NortaTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainView : ContentPage
    {
        #region Test
        /// <summary>
        /// Resolved once in the constructor; it is the binding context and the target of every
        /// handler here.
        /// </summary>
        MainViewModel viewModel;
        /// <summary>
        /// Whether the title view shows the sync button; set true only while the first main tab is
        /// selected, and read again on each OnAppearing.
        /// </summary>
        public bool showSyncButton;
        public const string MIME_TYPE = "application/com.altenex.garrilix_mobil";
        /// <summary>
        /// The nested tab view found by name inside the first main tab item; lazy tab loading
        /// always indexes into its Items.
        /// </summary>
        private SfTabView OverViewTopTabs;
        #endregion
        public MainView()
        {
            IsBusy = true;
            InitializeComponent();
         
            // The view model must be assigned before the handlers below are attached, because they
            // all dereference it.
            BindingContext = viewModel = ViewModelLocator.Resolve<MainViewModel>();

            showSyncButton = true;
            viewModel.RestrictOrientation();

            MainTabView.SelectionChanged += MainTabView_SelectionChanged;
            //Nested-TabView => erste TabView im TabView-Item holen
            var TabViewContent = MainTabView.Items.First().Content;
            // The cast throws if the first item's content has no element named OverviewTopTabs, so
            // construction depends on that name.
            OverViewTopTabs = (SfTabView)TabViewContent.FindByName("OverviewTopTabs");

            OverViewTopTabs.SelectionChanged += OverViewTabs_SelectionChanged;

            //PropertyChanged-Event
            viewModel.PropertyChanged += ViewModel_PropertyChanged;
            AddGestureRecognizerToCenterButton();
        }

        /// <summary>
        /// The image and its grid share one recognizer instance. The Count checks keep repeated
        /// calls from ShowBottomTabs from stacking duplicates, so one tap fires the command once.
        /// </summary>
        private void AddGestureRecognizerToCenterButton()
        {
            var centerButtonTapGestureRecognizer = new TapGestureRecognizer { Command = viewModel.CenterButtonTappedCommand };
            if(CenterButtonImage.GestureRecognizers.Count==0)
                CenterButtonImage.GestureRecognizers.Add(centerButtonTapGestureRecognizer);
            if(CenterButtonImageGrid.GestureRecognizers.Count==0)
                CenterButtonImageGrid.GestureRecognizers.Add(centerButtonTapGestureRecognizer);
        }

        #region TabItemEvents

        private void OverViewTabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
               var selectedIndex = e.Index;
               // The index is compared as a string against App's tab index constants; index 2, for
               // example, matches only a constant of "2".
               var activeTab = selectedIndex.ToString();

               // Before initialization, the PropertyChanged handler does the first fill instead.
               if (viewModel.OverViewTabItemCollIsInitialized)
               {
                  var tabItem = ((SfTabView)sender).Items.ElementAt(selectedIndex);
                  SetTabItemContent(selectedIndex);
               }

               if (activeTab == App.OverviewOrderTabIndex)
               {
                  if (Device.RuntimePlatform == Device.UWP)
                  {
                     // The search bar is focused only on UWP; the null-conditionals leave nothing
                     // focused if the tab has no content yet or no element named OrderFilterText.
                     var orderFilterSearchBar = (SearchBar)((SfTabView)sender).Items[e.Index].Content?.FindByName("OrderFilterText");
                     orderFilterSearchBar?.Focus();
                  }
               }
            }
            catch (Exception) {}
        }

        /// <summary>
        /// Callers don't await this async void method, so a second selection can start another load
        /// before the first finishes. The null Content check only prevents refilling a tab that
        /// already has content.
        /// </summary>
        async void SetTabItemContent(int tabIndex)
        {
            try
            {
                var oldContent = OverViewTopTabs.Items.ElementAt(tabIndex).Content;
                // Existing content means the tab was filled earlier, so nothing is reloaded and
                // only the finally block runs.
                if (oldContent == null)
                {
                    viewModel.IsBusy = true;
                    var activeTab = tabIndex.ToString();
                    if (activeTab == App.OverviewDashboardTabIndex)
                    {
                        // The dashboard view is set before its data loads, unlike the other tabs,
                        // so it appears at once and fills as the awaited loads complete.
                        OverViewTopTabs.Items.ElementAt(tabIndex).Content = new DashboardView();
                        // Team and wage loads need the wage license; the staff day update also
                        // needs the personal wage license.
                        if (viewModel.LicenseWage)
                        {
                            await viewModel.LoadTeam();
                            await viewModel.LoadWages();
                            if (viewModel.LicenseWagePersonal)
                            {
                                await viewModel.UpdateStaffDay(false);
                            }
                        }
                        if (viewModel.LicenseAppointments)
                        {
                            await viewModel.LoadAppointments();
                        }
                        return;
                    }

                    if (activeTab == App.OverviewWageAccountTabIndex)
                    {
                        // These loads run in sequence before the view is created, so the view is
                        // built with its data present and with the hide-month-overview setting
                        // passed in.
                        await viewModel.UpdateStaffDay(false);
                        await viewModel.UpdateStaffWageAccount();
                        await viewModel.LoadStaffMonthSummary();
                        OverViewTopTabs.Items.ElementAt(tabIndex).Content = new WageAccountView(viewModel.settingHideStaffMonthOverview);
                        return;
                    }

                    if (activeTab == App.OverviewOrderTabIndex)
                    {
                        await viewModel.LoadOrders(true);
                        // UWP gets a different order list view; other platforms get one that
                        // receives the view model and this page.
                        if (Device.RuntimePlatform == Device.UWP)
                        {
                            OverViewTopTabs.Items.ElementAt(tabIndex).Content = new AllOrdersViewSFList();
                            return;
                        }

                        OverViewTopTabs.Items.ElementAt(tabIndex).Content = new AllOrdersView(viewModel, this);
                        return;
                    }

                    if (activeTab == App.OverviewCalendarTabIndex)
                    {
                        // Appointments may already be loaded by the dashboard branch, in which
                        // case the load is skipped.
                        if (!viewModel.appointmentsIsInitialized)
                        {
                            await viewModel.LoadAppointments();
                        }
                        OverViewTopTabs.Items.ElementAt(tabIndex).Content = new AppointmentsView();
                        return;
                    }

                    // Any index that matches none of the constants falls through to the recently
                    // used items tab.
                    await viewModel.LoadRecentlyUsedItems();
                    OverViewTopTabs.Items.ElementAt(tabIndex).Content = new RecentlyUsedItemsView();
                }
                
            }
            catch (Exception) { }
            finally
            {
                // Runs on every exit, including the early returns and caught exceptions, so the
                // busy indicator is cleared.
                viewModel.IsBusy = false;
            }
        }

        #endregion

        #region Handler PropertyChanged

        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            
            // Sync state changes the title only while the first main tab is shown, which matches
            // how the main tab handler hides the sync button elsewhere.
            if (MainTabView.SelectedIndex == 0 && e.PropertyName == "SyncIsBusy")
            {
                //SyncIcon vom Objekt-Menu beachten
                try
                {
                    // The second and last flags are complements: the sync button shows while idle,
                    // and the busy indicator shows while syncing.
                    NavigationPage.SetTitleView(this, new TitleViewOrderInfo(false, !viewModel.SyncIsBusy, false, true, "", viewModel.SyncIsBusy));
                }
                catch (Exception) {}                
            }
            else if(e.PropertyName== "OverViewTabItemCollIsInitialized")
            {
                // Fills the currently selected overview tab once the collection becomes ready,
                // which covers a tab selected before initialization.
                if (viewModel.OverViewTabItemCollIsInitialized)
                    {
                        int selectedTab = OverViewTopTabs.SelectedIndex;
                        SetTabItemContent(selectedTab);
                    }

            }
        }

        #endregion



        #region Handler TabView-Control


        //Funktionen ausführen wenn, die Main-TabView-Seite gewechselt wurde
        private void MainTabView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            showSyncButton = MainTabView.SelectedIndex == 0;
            // Example: on main tab 2 while a sync runs, showSyncButton is false, so both sync
            // flags are false and the third flag is true.
            NavigationPage.SetTitleView(this, new TitleViewOrderInfo(false, showSyncButton && !viewModel.SyncIsBusy, !showSyncButton, true, "", showSyncButton && viewModel.SyncIsBusy));

        }
        



        #endregion

        #region EventHandler Pageview

        //OnAppearing-Event
        protected override async void OnAppearing()
        {
            // The title is rebuilt here because OnDisappearing clears it; the busy flag starts as
            // false whatever the sync state.
            NavigationPage.SetTitleView(this, new TitleViewOrderInfo(false, showSyncButton, !showSyncButton,true,"", false));

            viewModel.LastSyncDateTime = viewModel.LastSyncDateTimeNoUI;
            // Subscribed on each appearance and removed in OnDisappearing, so the handler is
            // attached once per visible period.
            Connectivity.ConnectivityChanged += viewModel.Connectivity_ConnectivityChanged;

            //Metoden die die OnAppearing-Methode auslösen ausgelöst haben ignorieren bzw- nicht ausführen. Handler wurde geupdatet.
            if (App.isResuming)
            {
                // Resetting the flag means only the first OnAppearing after a resume is skipped;
                // the early return also skips the keyboard subscription below.
                App.isResuming = false;
                return;
            }
            
            // Everything below except the keyboard subscription runs only when a staff member is
            // logged in.
            if (viewModel.LoggedInStaff != null)
            {
                
                // Compared to true because the value can be null; after use it is set to null, not
                // false.
                if (App.NavigateToRoot==true)
                {
                    //Auf obere Index-Stellungen navigieren
                    viewModel.SelectedOverviewTabIndex = 0;
                    viewModel.SelectedMainTabIndex = 0;                    
                    App.NavigateToRoot = null; 
                }
                else if (App.OverviewSelectedTabIndex > 0)
                {
                    //Auf obere Index-Stellungen navigieren
                    viewModel.SelectedOverviewTabIndex = App.OverviewSelectedTabIndex;
                    // A saved overview index above 0 is restored once and then reset to 0, so
                    // later appearances don't jump back to it.
                    viewModel.SelectedMainTabIndex = 0;

                    App.OverviewSelectedTabIndex = 0;
                }

                //Timer neustart wenn nötig
                if (viewModel.SyncTimer == null)
                {
                    // A null timer means the sync tasks are not running, and starting them only
                    // then avoids a second timer.
                    viewModel.StartSyncTimerTasks();
                }

                try
                {
                    // The date check runs before the reload. A failure in either is logged and
                    // skips the remaining awaited call, but IsBusy is still cleared below.
                    await viewModel.CheckDateChange();
                    await viewModel.ReloadOnAppearing();
                }
                catch (Exception e)
                {
                    var log = ViewModelLocator.Resolve<LogService>();
                    if (log != null)
                        await log.WriteLogAsync(e, "C:\\TFS_Projects\\GarrilixMobilApp\\NortaTro\\Views\\MainView.xaml.cs", "OnAppearing");
                }
                viewModel.IsBusy = false;
            }

            //Keyboard-Listener (PC)
            MessagingCenter.Subscribe<IKeyboardListener, string>(this, "KeyboardListener", (sender, args) =>
            {
                // While the page is visible, every key string sent under "KeyboardListener" is
                // forwarded to the view model.
                viewModel.OnKeyDown(args);
            });

        }

        /// <summary>
        /// Undoes OnAppearing's subscriptions and clears the title view.
        /// </summary>
        protected override void OnDisappearing()
        {
            viewModel.CloseDetailViews();
            viewModel.DeviceIsListening = false;

            // If the selected filter's Id differs from the one stored in App, the stored filter is
            // selected again; FirstOrDefault leaves the selection null when no filter matches.
            if (viewModel.SelectedOrderFilter?.Id.ToString() != App.selectedOrderFilterId)
            {
                //"Gespeicherten" Filter prüfen.
                viewModel.SelectedOrderFilter = viewModel.OrderFilters.Where(i => i.Id.ToString() == App.selectedOrderFilterId).FirstOrDefault();
            }


            //Keyboard-Listener (PC)
            MessagingCenter.Unsubscribe<IKeyboardListener, string>(this, "KeyboardListener");

            Connectivity.ConnectivityChanged -= viewModel.Connectivity_ConnectivityChanged;
            NavigationPage.SetTitleView(this, null);
        }

        /// <summary>
        /// A tab height of 0 hides the bottom strip. Clearing the recognizers on both elements
        /// stops the center command from firing while the strip is hidden.
        /// </summary>
        public void HideBottomTabs()
        {
            MainTabView.TabHeight = 0;
            CenterButtonImage.IsVisible = false;
            CenterButtonImage.GestureRecognizers.Clear();
            CenterButtonImageGrid.GestureRecognizers.Clear();
        }

        public void ShowBottomTabs()
        {
            // A height of 60 restores the strip, and the recognizers are re-added with the
            // duplicate guard.
            MainTabView.TabHeight = 60;
            CenterButtonImage.IsVisible = true;
            AddGestureRecognizerToCenterButton();
        }

        /// <summary>
        /// Returning true consumes the back press. Any open detail view closes first; otherwise the
        /// page goes to main tab 0, then to overview tab 0. Only when all are already at rest does
        /// false let the page handle back.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            var close = viewModel.CloseDetailViews();
            if (!close)
            {
                if (viewModel.SelectedMainTabIndex != 0)
                {
                    viewModel.SelectedMainTabIndex = 0;
                    close = true;
                }
                else if (viewModel.SelectedOverviewTabIndex != 0)
                {
                    viewModel.SelectedOverviewTabIndex = 0;
                    close = true;
                }
            }
            return close;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            // After the base call, the action view resizes its menu to the new size, but only when
            // it is actionViewTab's content.
            base.OnSizeAllocated(width, height);
            (actionViewTab.Content as ActionView)?.AdjustMenuDisplay(width, height); 
        }

        #endregion
    }
}
