/*
 * Tests the main screen in two ways. Most tests tap through tabs, lists and overlays on the device
 * and check the screen text and the server store. The rule tests seed rows into the local
 * database. They then set choices on the MainViewModel and call its loaders directly, reading
 * which orders or bookings it shows and which may be changed. Vm, OnUi and Db reach the view
 * model, run work on the platform and wait for the UI, or query the database. Booking builds the
 * wage rows the seeds use.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using NortaTro.Data.Entities;
using NortaTro.Device;
using NortaTro.Enums;
using NortaTro.Services.Database;
using NortaTro.ViewModels;
using NortaTro.ViewModels.Base;
using NortaTro.Views;
using Xamarin.Forms;
using Xunit;

namespace NortaTro.Tests
{
    /// <summary>
    /// The main screen, its tabs and their lists on the device stand-in
    /// with the real head against the connector stand-in, then the rules they rest on.
    /// </summary>
    [Collection("app")]
    public class MainScreenTests
    {
        /// <summary>
        /// Fetches the root page's MainViewModel on the platform; tests keep this instance and set
        /// its properties from later Platform.Run calls.
        /// </summary>
        private static MainViewModel Vm(AndroidDevice device) =>
            device.Platform.Run(() => Task.FromResult((MainViewModel)((NavigationPage)Application.Current.MainPage).RootPage.BindingContext));

        /// <summary>
        /// Platform.Run needs a result, so the action is wrapped to return 0. WaitIdle then lets
        /// the screens catch up with the change before the test reads them.
        /// </summary>
        private static void OnUi(AndroidDevice device, Func<Task> action)
        {
            device.Platform.Run(async () => { await action(); return 0; });
            device.WaitIdle();
        }

        private static T Db<T>(AndroidDevice device, Func<IDbService, Task<T>> query) =>
            device.Platform.Run(() => query(ViewModelLocator.Resolve<IDbService>()));

        /// <summary>
        /// Builds an open booking for staff 1 that starts at the given hour of that day and has no
        /// end, with wage type 1 unless given. TimeFromDate is the day plus the hour, e.g. hour 8
        /// gives 08:00 of that day.
        /// </summary>
        private static Wage Booking(int orderGarrilixId, string orderNumber, DateTime day, int hour, int wageTypeId = 1) => new Wage
        {
            ClientId = 1, StaffId = 1, GarrilixStaffId = 1, CreateUserId = 1, WageTypeId = wageTypeId, Date = day.Date,
            GarrilixOrderId = orderGarrilixId, OrderNumber = orderNumber, TimeFrom = new TimeSpan(hour, 0, 0), TimeFromDate = day.Date.AddHours(hour),
            Valid = true, Visible = true, Billable = true
        };

        [Fact]
        public async Task MainScreen_InfoPanel_SyncUpload_LogoutAndLoginAgain_StoredLoginStart()
        {
            var (device, host) = await AppHost.StartOnMainScreenAsync();
            await using var _ = host;

            var screen = device.Screen();
            Assert.Contains("[Übersicht]", screen);
            Assert.Contains("[Aktionen]", screen);
            Assert.Contains("[Dashboard]", screen);
            // The time account tab appears only once the WagesStaff licence is added.
            Assert.DoesNotContain("[Zeitkonto]", screen);

            AppHost.AddLicenses(device, SysLicenseEnum.WagesStaff);
            screen = device.Screen();
            Assert.Contains("[Zeitkonto]", screen);
            device.Tap("Tagesbeginn");
            // The day begin stays on the device; the server has no wage rows until the sync.
            Assert.Empty(host.Store.Rows("Wages"));

            // The centre button opens the info panel, which shows no sync since start and the app
            // version.
            screen = device.Tap("CenterButtonImage");
            Assert.Contains("Monteure", screen);
            Assert.Contains("keine Sync. seit Programmstart", screen);
            Assert.Contains("1.0.0.0", screen);

            // The sync uploads the day-begin booking and shows today's date as the last sync. The
            // time account tab is gone again after it.
            screen = device.Tap("SyncButton");
            Assert.Single(host.Store.Rows("Wages"));
            Assert.Contains(DateTime.Now.ToString("dd.MM.yyyy"), screen);
            Assert.DoesNotContain("[Zeitkonto]", screen);

            // In offline mode a sync is refused with a message that has to be confirmed; the
            // checkbox is then turned off again.
            Assert.Contains("offline", device.Tap("offlineModeCheckbox"));
            Assert.Contains("offline-Modus ist aktiv", device.Tap("SyncButton"));
            device.Answer("OK");
            device.Tap("offlineModeCheckbox");

            device.Tap("Abmelden");
            Assert.Contains("[Anmelden]", device.Answer("Ja"));
            device.Type("Benutzername", "mmuster");
            device.Type("PasswordEntry", "geheim");
            // Typing the password is enough to land on MainView here; no extra login tap is made.
            Assert.IsType<MainView>(device.TopPage);

            // A second device on the same data folder starts straight on the main screen, so the
            // login is kept between starts.
            var restarted = AndroidDevice.Start(typeof(NortaTro.Droid.MainActivity).Assembly, device.DataFolder);
            Assert.IsType<MainView>(restarted.TopPage);
            Assert.Contains("[Aktionen]", restarted.Screen());
        }

        [Fact]
        public async Task OrdersList_SearchFilterSort_ContextMenu_ActiveOrder_Overlays_ArchiveLink()
        {
            var (device, host) = await AppHost.StartOnMainScreenAsync();
            await using var _ = host;

            Assert.Contains("Aufträge (2)", device.Tap("Aufträge"));
            // The search is matched without regard to case: sonnenhang keeps only the order that
            // isn't 24017.
            var screen = device.Type("OrderFilterText", "sonnenhang");
            Assert.Contains("Aufträge (1)", screen);
            Assert.DoesNotContain("24017", screen);
            device.Type("OrderFilterText", "");

            // The Service subtype leaves no orders; choosing alle restores both before sorting.
            device.Tap("OrdersSubTypeFilterButton");
            device.Tap("Service");
            Assert.Contains("Aufträge (0)", device.Tap("OK"));
            device.Tap("OrdersSubTypeFilterButton");
            device.Tap("alle");
            device.Tap("OK");

            // The descending order-number sort puts 24018 before 24017 on the screen.
            device.Tap("OrdersSortButton");
            device.Tap("Auftragsnr. abst.");
            screen = device.Tap("OK");
            Assert.True(screen.IndexOf("24018") < screen.IndexOf("24017"));

            device.Tap("24017");
            screen = device.Answer("als aktiven Auftrag setzen");
            Assert.Contains("24017: Bäckerei Huber", screen);

            device.Tap("24018");
            screen = device.Answer("Details");
            Assert.Contains("Auftragsdetails", screen);
            Assert.Contains("Sanierung Bad Top 4", screen);
            device.Tap("CloseOverlayButton");

            // Each overlay is closed before the next order is tapped, so its context menu opens
            // again.
            device.Tap("24017");
            Assert.Contains("+43 732 123456", device.Answer("Kontakt"));
            device.Tap("CloseOverlayButton");
            device.Tap("24017");
            Assert.Contains("Auftragsbeteiligte", device.Answer("Beteiligte"));
            device.Tap("CloseOverlayButton");

            device.Tap("OrdersFilterButton");
            device.Tap("Favoriten");
            Assert.Contains("Aufträge (0)", device.Tap("OK"));

            device.Tap("Aktionen");
            // Opening the archive link is written to the console, so Console.Out is captured while
            // it is tapped and restored in finally even if the tap throws.
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try { device.Tap("Archiv"); }
            finally { Console.SetOut(console); }
            // The link's path parameter is the order's folder path, UTF-8 encoded and then Base64.
            string path = Convert.ToBase64String(Encoding.UTF8.GetBytes("Auftraege/24017"));
            Assert.Contains("open: https://dms.muster-haustechnik.example/akte?auftrag=24017&pfad=" + path, output.ToString());
        }

        [Fact]
        public async Task DayBegin_Pause_Resume_DayEnd_UploadedWithTheNextSync_DeleteABooking()
        {
            var (device, host) = await AppHost.StartOnMainScreenAsync();
            await using var _ = host;
            AppHost.AddLicenses(device, SysLicenseEnum.WagesStaff);

            // Each action adds a booking listed with its number: day begin shows 9001, pause start
            // 9003, and pause end brings the pause button back.
            var screen = device.Tap("Tagesbeginn");
            Assert.Contains("9001 | Arbeitszeit", screen);
            screen = device.Tap("Pause starten");
            Assert.Contains("9003 | Arbeitszeit", screen);
            screen = device.Tap("Pause beenden");
            Assert.Contains("[Pause starten]", screen);
            device.Tap("Tagesende");

            // the date button opens the calendar; a day picked there shows that day's bookings
            device.Tap(Vm(device).SelectDateButtonName);
            // Yesterday shows none of today's bookings; picking today again brings them back.
            screen = device.Tap(DateTime.Today.AddDays(-1).ToString("dd.MM."));
            Assert.DoesNotContain("9003 | Arbeitszeit", screen);
            device.Tap(Vm(device).SelectDateButtonName);
            Assert.Contains("9003 | Arbeitszeit", device.Tap(DateTime.Today.ToString("dd.MM.")));
            // the grid view lists the bookings in place of the list, in its six columns; a header tap sorts the
            // bookings by its column, a second tap reverses; a tapped row opens its details
            screen = device.Tap("\uf00a");
            // Columns show by their bound names: StaffName is one of them, OrderNumber is not.
            Assert.Contains("[StaffName]", screen);
            Assert.DoesNotContain("[OrderNumber]", screen);
            // After the first tap on the InfoString header the order ids read 1, 1, 3; after the
            // second they read 3, 1, 1.
            device.Tap("InfoString");
            Assert.Equal(new int?[] { 1, 1, 3 }, Vm(device).Wages.Select(w => w.GarrilixOrderId));
            device.Tap("InfoString");
            Assert.Equal(new int?[] { 3, 1, 1 }, Vm(device).Wages.Select(w => w.GarrilixOrderId));
            Assert.Contains("Buchungsdetails", device.Tap("9003"));
            device.Tap("CloseOverlayButton");

            // Three bookings, all closed, in creation order: day begin, pause, resume. The pause
            // belongs to order 3 and the other two to order 1.
            var wages = Db(device, db => db.GetDbTable<Wage>());
            Assert.Equal(3, wages.Count);
            Assert.All(wages, w => Assert.NotNull(w.TimeToDate));
            Assert.Equal(new[] { 1, 3, 1 }, wages.OrderBy(w => w.Id).Select(w => w.GarrilixOrderId ?? 0));

            device.Tap("CenterButtonImage");
            device.Tap("SyncButton");
            // All three reach the server in one sync.
            Assert.Equal(3, host.Store.Rows("Wages").Count);
            // the bookings the sync brings back keep their start's day
            Assert.All(Db(device, db => db.GetDbTable<Wage>()), w => Assert.Equal(w.Date, w.TimeFromDate?.Date));
            device.Tap("CloseOverlayButton");

            // the grid's row is deleted through its details, with no booking selected in the list
            AppHost.AddLicenses(device, SysLicenseEnum.WagesStaff);
            screen = device.Tap("9003");
            Assert.Contains("Buchungsdetails", screen);
            device.Tap("deleteBtn");
            screen = device.Answer("Ja");
            Assert.DoesNotContain("9003", screen);
            // Two valid bookings remain after the delete.
            Assert.Equal(2, Db(device, db => db.GetDbTable<Wage>()).Count(w => w.Valid));
        }

        [Fact]
        public async Task WageAccountSummary_Month_StaffDayDetail()
        {
            var (device, host) = await AppHost.StartOnMainScreenAsync();
            await using var _ = host;
            AppHost.AddLicenses(device, SysLicenseEnum.WagesStaff);
            device.Tap("Tagesbeginn");

            var screen = device.Tap("Zeitkonto");
            // The account shows -4 in the current culture's number format, next to the leave
            // account.
            Assert.Contains((-4m).ToString("0.00"), screen);
            Assert.Contains("Urlaubskonto", screen);

            screen = device.Tap("Monatsübersicht");
            var german = new System.Globalization.CultureInfo("de-DE");
            // The month view is titled with month and year in German. Tapping today's row opens
            // the day detail with the weekday and the day-begin booking.
            Assert.Contains(DateTime.Today.ToString("MMMM yyyy", german), screen);
            screen = device.Tap(DateTime.Today.ToString("dd.MM.yy"));
            Assert.Contains(DateTime.Today.ToString("dddd, dd.MM.yyyy", german), screen);
            Assert.Contains("9001 | Arbeitszeit", screen);
        }

        [Fact]
        public async Task AppointmentsList_Filters_Search_Detail_Calendar()
        {
            var (device, host) = await AppHost.StartOnMainScreenAsync();
            await using var _ = host;
            AppHost.AddLicenses(device, SysLicenseEnum.Appointments);

            // By default only one of the two appointments shows. The future filter together with
            // one staff member shows the other one only.
            var screen = device.Tap("Termine");
            Assert.Contains("Wartung Bäckerei Huber", screen);
            Assert.DoesNotContain("Bad Top 4 Rohinstallation", screen);

            device.Tap("AppointmentsFilterButton");
            device.Tap("zukünftig");
            device.Tap("OK");
            device.Tap("AppointmentsStaffFilterButton");
            device.Tap("Anna Kurz");
            screen = device.Tap("OK");
            Assert.Contains("Bad Top 4 Rohinstallation", screen);
            Assert.DoesNotContain("Wartung Bäckerei Huber", screen);
            device.Tap("AppointmentsStaffFilterButton");
            device.Tap("alle");
            device.Tap("OK");

            screen = device.Type("Suche...", "bäckerei");
            Assert.Contains("Wartung Bäckerei Huber", screen);
            Assert.DoesNotContain("Bad Top 4 Rohinstallation", screen);

            screen = device.Tap("Wartung Bäckerei Huber");
            Assert.Contains("Termindetails", screen);
            Assert.Contains("Heizungswartung", screen);
            device.Tap("CloseOverlayButton");

            // The calendar view lists today's appointment under today's date, and tapping it opens
            // the same details.
            device.Tap("SwitchAppointmentsViewButton");
            screen = device.Tap(DateTime.Today.ToString("dd.MM."));
            Assert.Contains("Wartung Bäckerei Huber", screen);
            Assert.Contains("Termindetails", device.Tap("Wartung Bäckerei Huber"));
        }

        [Fact]
        public async Task RecentlyUsedItems_TypeFilter_FavouriteOrder()
        {
            var (device, host) = await AppHost.StartOnMainScreenAsync();
            await using var _ = host;
            AppHost.AddLicenses(device, SysLicenseEnum.WagesStaff, SysLicenseEnum.DeliveryNotes);
            device.Tap("Tagesbeginn");

            // The day begin is among the recent items; filtering to delivery notes hides it.
            var screen = device.Tap("Zuletzt");
            Assert.Contains("Tagesbuchung", screen);
            device.Tap("Alle");
            device.Tap("Lieferscheine");
            Assert.DoesNotContain("Tagesbuchung", device.Tap("OK"));

            device.Tap("Aufträge");
            device.Tap("24018");
            // Marking 24018 as favourite makes it the only order under the favourites filter.
            device.Answer("als Favorit markieren");
            device.Tap("OrdersFilterButton");
            device.Tap("Favoriten");
            screen = device.Tap("OK");
            Assert.Contains("Aufträge (1)", screen);
            Assert.Contains("24018", screen);
        }

        [Fact]
        public async Task OrderFilterSortAndSearch_Rules()
        {
            var (device, host) = await AppHost.StartOnMainScreenAsync();
            await using var _ = host;
            var vm = Vm(device);
            // Seeds order 12 as subtype 2 and favourite, and a booking on order 11 today, before
            // any list is read.
            OnUi(device, async () =>
            {
                var db = ViewModelLocator.Resolve<IDbService>();
                var order = await db.GetItemByGarrilixIdAsync<Order>(12);
                order.SubType = 2;
                order.IsFavorite = true;
                await db.UpdateDbEntry(order);
                await db.InsertDbEntry(Booking(11, "24017", DateTime.Today, 8));
            });

            // Sets all four choices on every call, so no earlier call leaks into the next. It
            // reloads the orders and returns the document numbers shown.
            string[] Shown(int filter, int subType = 0, int sort = 0, string search = "") => device.Platform.Run(async () =>
            {
                vm.SelectedOrderFilter = vm.OrderFilters.First(i => i.Id == filter);
                vm.SelectedOrderSubTypeFilter = vm.OrderSubTypeFilters.First(i => i.Id == subType);
                vm.SelectedOrderSortChoice = vm.OrderSortChoices.First(i => i.Id == sort);
                vm.SearchedOrdersText = search;
                await vm.LoadOrders(true);
                return vm.Orders.Select(i => i.DocumentNumber).ToArray();
            });

            // Filter and sort choices are picked by id. Filter 1 lists both, and sort 5 reverses
            // them. Filters 2 and 4 keep only 24018, the order seeded as favourite, and filter 5
            // keeps both. Filter 7 with sort 4 yields the entries 9001, 9003 and 9005.
            Assert.Equal(new[] { "24017", "24018" }, Shown(1));
            Assert.Equal(new[] { "24018", "24017" }, Shown(1, sort: 5));
            Assert.Equal(new[] { "24018" }, Shown(2));
            Assert.Equal(new[] { "24018" }, Shown(4));
            Assert.Equal(new[] { "24017", "24018" }, Shown(5));
            Assert.Equal(new[] { "9001", "9003", "9005" }, Shown(7, sort: 4));
            Assert.Equal(new[] { "24018" }, Shown(1, subType: 2));
            // Each search word has to match: huber linz finds 24017, while no order matches both
            // huber and sonnenweg.
            Assert.Equal(new[] { "24017" }, Shown(1, search: "huber linz"));
            Assert.Empty(Shown(1, search: "huber sonnenweg"));
        }

        [Fact]
        public async Task BookingRights_WageType_ProofedAmount_OrderState_DaysInPast()
        {
            var (device, host) = await AppHost.StartOnMainScreenAsync();
            await using var _ = host;
            var vm = Vm(device);
            var today = DateTime.Today;
            // Seeds today's bookings on order 11 at 7 (plain), 8 (wage type 9) and 9
            // (AmountProofed 1), and on order 12 at 10, which is set Completed. Plain bookings 7
            // and 8 days back are added too.
            OnUi(device, async () =>
            {
                var db = ViewModelLocator.Resolve<IDbService>();
                var completed = await db.GetItemByGarrilixIdAsync<Order>(12);
                completed.State = (int)OrderState.Completed;
                await db.UpdateDbEntry(completed);
                await db.InsertDbEntry(Booking(11, "24017", today, 7));
                await db.InsertDbEntry(Booking(11, "24017", today, 8, wageTypeId: 9));
                var proofed = Booking(11, "24017", today, 9);
                proofed.AmountProofed = 1;
                await db.InsertDbEntry(proofed);
                await db.InsertDbEntry(Booking(12, "24018", today, 10));
                await db.InsertDbEntry(Booking(11, "24017", today.AddDays(-7), 7));
                await db.InsertDbEntry(Booking(11, "24017", today.AddDays(-8), 7));
            });
            AppHost.AddLicenses(device, SysLicenseEnum.WagesStaff);

            (bool, bool)[] Rights(DateTime day) => device.Platform.Run(async () =>
            {
                vm.CalendarSelectedDate = day;
                await vm.LoadWages();
                return vm.Wages.Select(i => (i.IsEditable, i.IsDeletable)).ToArray();
            });

            // Today only the plain booking may be changed, while wage type 9, a proofed amount and
            // a completed order each lock one. Seven days back is still open, eight days back is
            // locked.
            Assert.Equal(new[] { (true, true), (false, false), (false, false), (false, false) }, Rights(today));
            Assert.Equal(new[] { (true, true) }, Rights(today.AddDays(-7)));
            Assert.Equal(new[] { (false, false) }, Rights(today.AddDays(-8)));
        }

        [Fact]
        public async Task DayEnd_ClosesOnlyTheNewestOpenBooking()
        {
            var (device, host) = await AppHost.StartOnMainScreenAsync();
            await using var _ = host;
            OnUi(device, async () =>
            {
                var db = ViewModelLocator.Resolve<IDbService>();
                // Two open bookings today, started at 7 and at 8.
                await db.InsertDbEntry(Booking(11, "24017", DateTime.Today, 7));
                await db.InsertDbEntry(Booking(12, "24018", DateTime.Today, 8));
            });
            AppHost.AddLicenses(device, SysLicenseEnum.WagesStaff);

            device.Tap("Tagesende");

            // Sorted by TimeFrom, the 7 o'clock booking keeps no end, while the 8 o'clock one, the
            // newest, was closed by the day end.
            var wages = Db(device, db => db.GetDbTable<Wage>()).OrderBy(i => i.TimeFrom).ToList();
            Assert.Null(wages[0].TimeToDate);
            Assert.NotNull(wages[1].TimeToDate);
        }
    }
}
