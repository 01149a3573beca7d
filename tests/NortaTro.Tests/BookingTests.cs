/*
 * Tests bookings (Wage rows) made on the device from the main screen. This covers entry, editing,
 * deletion and upload, booking for team members, a day team, NFC badges, the save rules and time
 * rounding. Each test starts from StartLicensedAsync, which adds the WagesOrder and WagesStaff
 * licence rows, and disposes the returned host with await using. Device tables are read through
 * Db, which runs the query on the device platform. Server rows are read from the connector store
 * with its Str and Int helpers. Some tests change static App or TimeRounding state, and the "app"
 * collection keeps them from running in parallel.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using NortaTro.Data.Entities;
using NortaTro.Device;
using NortaTro.Enums;
using NortaTro.Helpers;
using NortaTro.Models;
using NortaTro.Services;
using NortaTro.Services.Database;
using NortaTro.ViewModels;
using NortaTro.ViewModels.Base;
using NortaTro.Views;
using Xunit;
using static ConnectorServer.ConnectorStore;

namespace NortaTro.Tests
{
    /// <summary>
    /// A booking, teams and the day team and NFC staff badges on the device stand-in
    /// from the main screen, behind the licence rows the test adds, against the connector stand-in.
    /// </summary>
    [Collection("app")]
    public class BookingTests
    {
        /// <summary>
        /// The caller owns the host and disposes it. A test that syncs adds the licence rows again
        /// afterwards, because the sync removes them.
        /// </summary>
        private static async Task<(AndroidDevice Device, AppHost Host)> StartLicensedAsync()
        {
            var (device, host) = await AppHost.StartOnMainScreenAsync();
            AppHost.AddLicenses(device, SysLicenseEnum.WagesOrder, SysLicenseEnum.WagesStaff);
            return (device, host);
        }

        /// <summary>
        /// Runs the query on the device platform against the IDbService the app resolves, and waits
        /// for its result.
        /// </summary>
        private static T Db<T>(AndroidDevice device, Func<IDbService, Task<T>> query) =>
            device.Platform.Run(() => query(ViewModelLocator.Resolve<IDbService>()));

        /// <summary>
        /// Opens a new booking for the order whose list entry shows this text and types both times.
        /// An empty "to" leaves the end open, to be picked or left empty by the caller.
        /// </summary>
        private static void NewBooking(AndroidDevice device, string order, string from, string to)
        {
            device.Tap("Aktionen");
            device.Tap("Neue Buchung");
            device.Tap("Auftrag wählen");
            device.Tap(order);
            device.Type("Von", from);
            device.Type("Bis", to);
        }

        [Fact]
        public async Task NewBookingWithOrderTimesWageTypeAndInfo_ReachesTheServer_IsEditedAndDeleted()
        {
            var (device, host) = await StartLicensedAsync();
            await using var _ = host;

            NewBooking(device, "24017", "07:00", "");
            device.Tap("Bis wählen");
            device.Tap("Std. 09");
            device.Tap("Min. 30");
            // The picker sets the end to 09:30 against the typed 07:00, so the duration is 9.5 − 7
            // = 2.50 h.
            Assert.Contains("Dauer: 2.50 h", device.Tap("OK"));
            // Switches the wage type from working time to travel time. Back then closes the type
            // list, and the saved WageTypeId is 2.
            device.Tap("Arbeitszeit");
            device.Tap("Fahrzeit");
            device.Back();
            device.Type("InfoTextEditor", "Therme entlüftet");
            device.Tap("Speichern");

            var wage = Db(device, db => db.GetDbTable<Wage>()).Single();
            // Order 24017 is stored as Garrilix order id 11, and the amount is taken from the two
            // times (2.5).
            Assert.Equal((11, 2, new TimeSpan(7, 0, 0), new TimeSpan(9, 30, 0), 2.5m), (wage.GarrilixOrderId, wage.WageTypeId, wage.TimeFrom.Value, wage.TimeTo.Value, wage.Amount.Value));
            Assert.Equal("Therme entlüftet", wage.Info);
            // Before any sync, the insert is only queued: the upload entry points at the booking's
            // local id.
            Assert.Contains(Db(device, db => db.GetDbTable<TransferStack>()), i => i.Type == TransferStackType.InsertWage && i.ObjectId == wage.Id);

            device.Tap("Übersicht");
            // The sync uploads the queued insert. The server then holds exactly one Wages row with
            // the info and order id 11.
            device.Tap("SyncButton");
            var serverWage = host.Store.Rows("Wages").Single();
            Assert.Equal(("Therme entlüftet", 11), (Str(serverWage["Info"]), Int(serverWage["OrderId"])));
            // The sync brought the server's licences (none).
            AppHost.AddLicenses(device, SysLicenseEnum.WagesOrder, SysLicenseEnum.WagesStaff);

            device.Tap("24017 Bäckerei");
            Assert.Contains("== Buchung bearbeiten ==", device.Tap("Buchung bearbeiten"));
            device.Type("Bis", "10:00");
            // Saves the current info text as a custom text block named "Entlüften", targeted at
            // the Info field.
            device.Tap("Info als Textblock");
            device.Type("Name des Textblocks", "Entlüften");
            Assert.Equal("Info", Db(device, db => db.GetDbTable<CustomTextBlock>()).Single(i => i.Name == "Entlüften").Target);
            device.Tap("Textblock Info");
            device.Answer("Entlüften");
            // Choosing the text block appended its text on a new line, so the saved Info holds the
            // text twice, separated by Environment.NewLine.
            device.Tap("Speichern");
            wage = Db(device, db => db.GetItemByLocalIdAsync<Wage>(wage.Id));
            Assert.Equal((new TimeSpan(10, 0, 0), "Therme entlüftet" + Environment.NewLine + "Therme entlüftet"), (wage.TimeTo.Value, wage.Info));
            Assert.Contains(Db(device, db => db.GetDbTable<TransferStack>()), i => i.Type == TransferStackType.UpdateWage);

            device.Tap("24017 Bäckerei");
            device.Tap("Buchung bearbeiten");
            device.Tap("Löschen");
            device.Answer("Ja");
            // Deleting keeps the row, which is still found by its local id, but with Valid set to
            // false.
            Assert.False(Db(device, db => db.GetItemByLocalIdAsync<Wage>(wage.Id)).Valid);

            // a numeric booking is not saved without its amount
            NewBooking(device, "24017", "07:00", "");
            // With the Kilometer type the booking needs an amount greater than 0, so saving
            // without one shows the error and stores nothing.
            device.Tap("Arbeitszeit");
            device.Tap("Kilometer");
            device.Back();
            Assert.Contains("Anzahl darf nicht leer und muss größer als 0 sein.", device.Tap("Speichern"));
        }

        [Fact]
        public async Task TheLeaderBooksForTheChosenMembers_AHeldBookingGetsAScannedMembersCopy_AndTheDayTeamListsThem()
        {
            var (device, host) = await StartLicensedAsync();
            await using var _ = host;
            // The team as chosen in the settings, its leader selected: the main screen loads it again when it shows.
            device.Run(() => { App.SetProperties("active_team_garrilix_Id", "1"); App.selectedTeamMemberGarrilixId = "1"; App.mainViewLoadTeam = true; });

            // The team chosen above, with leader 1, is preselected: both of its two members are
            // shown as selected.
            NewBooking(device, "24018", "07:00", "08:00");
            Assert.Contains("2 von 2 ausgewählt", device.Screen());
            // The glyph opens the member choice. "Keine" clears it, the search narrows it to Kurz,
            // and "Alle" selects only the filtered member, so 1 of 2 stays. The booking is then
            // saved for staff 2.
            device.Tap("\uF304");
            device.Tap("Keine");
            device.Type("Suche...", "Kurz");
            device.Tap("Alle");
            Assert.Contains("1 von 2 ausgewählt", device.Tap("Übernehmen"));
            device.Tap("Speichern");
            var wage = Db(device, db => db.GetDbTable<Wage>()).Single();
            Assert.Equal(2, wage.GarrilixStaffId);

            // the day begun for one member only: Tagesbeginn stays active and offers the other alone
            device.Tap("Übersicht");
            // Begins the day for Anna Kurz alone. The second Tagesbeginn below then offers only
            // Max Muster.
            device.Tap("Tagesbeginn");
            device.Type("Suche...", "Kurz");
            device.Tap("Alle");
            device.Tap("Übernehmen (1)");
            device.Tap("Tagesbeginn");
            var screen = device.Type("Suche...", "");
            // Only the text after the member prompt is checked, so names shown elsewhere on the
            // screen don't count.
            screen = screen.Substring(screen.IndexOf("Teammitglieder wählen:"));
            Assert.Contains("Max Muster", screen);
            Assert.DoesNotContain("Anna Kurz", screen);
            device.Tap("CloseOverlayButton");

            device.Tap("Übersicht");
            // Holding the booking's row offers to add staff. The unknown badge scanned next is
            // assigned to Max Muster.
            Assert.Contains("Personal hinzufügen", device.Hold("24018"));
            device.Tap("Scannen");
            device.Nfc("04A21F");
            device.Answer("Personal zuweisen");
            Assert.Contains("Max Muster", device.Answer("(100) Max Muster"));
            // The added staff member gets a copy linked through ParentId. It has staff 1, the same
            // start 07:00 and order number 24018.
            var copy = Db(device, db => db.GetDbTable<Wage>()).Single(i => i.ParentId == wage.Id);
            Assert.Equal((1, new TimeSpan(7, 0, 0), 24018.ToString()), (copy.GarrilixStaffId, copy.TimeFrom.Value, copy.OrderNumber));

            // Opens the day team editor directly. It lists today's team, titled with today's date,
            // including Max Muster.
            device.Run(() => ViewModelLocator.Resolve<INavigationService>().NavigateToAsync<EditTempTeamViewModel>());
            screen = device.Screen();
            Assert.Contains("Tagesteam " + DateTime.Today.ToString("dd.MM.yyyy"), screen);
            Assert.Contains("Max Muster", screen);
            Assert.Equal("-1", App.activeTeamGarrilixId);
        }

        [Fact]
        public async Task AnUnknownBadgeIsGivenToAStaffMember_ThenTheirBadgeOpensTheirOpenBooking()
        {
            var (device, host) = await StartLicensedAsync();
            await using var _ = host;

            device.Tap("Aktionen");
            device.Tap("Personal scannen (NFC)");
            // The badge belongs to no one, so it is assigned to Anna Kurz. That queues an
            // UpdateStaff upload entry and opens a new booking for her.
            device.Nfc("04A21F");
            device.Answer("Personal zuweisen");
            Assert.Contains("== Neue Buchung (Anna Kurz) ==", device.Answer("(101) Anna Kurz"));
            Assert.Contains(Db(device, db => db.GetDbTable<TransferStack>()), i => i.Type == TransferStackType.UpdateStaff);
            device.Tap("Auftrag wählen");
            device.Tap("24017");
            device.Type("Von", "06:45");
            device.Tap("Speichern");

            device.Tap("Personal scannen (NFC)");
            // The same badge now opens her open booking from 06:45, which has no end time, for
            // editing instead of a new one.
            var screen = device.Nfc("04A21F");
            Assert.Contains("== Buchung bearbeiten (Anna Kurz) ==", screen);
            Assert.Contains("Eingabe: 06:45", screen);

            device.Tap("Speichern");
            device.Tap("Übersicht");
            device.Tap("SyncButton");
            // The sync uploads the badge to her server Staffs row (id 2) and the booking with
            // StaffId 2.
            Assert.Equal("416231", Str(host.Store.Rows("Staffs").Single(r => Int(r["Id"]) == 2)["RfId"]));
            Assert.Equal(2, Int(host.Store.Rows("Wages").Single()["StaffId"]));
        }

        [Fact]
        public async Task Rules_LockedBookingsAreRefused_AnEndBeforeTheStartIsAnError_AndTheTimesAreRoundedOnSave()
        {
            var (device, host) = await StartLicensedAsync();
            await using var _ = host;

            // Opens the booking editor with the model, optionally changes a field, and saves. It
            // then dismisses the dialog and goes back, and returns the screen the save produced.
            string Refusal(WageModel wage, Action<AndroidDevice> change = null)
            {
                device.Run(() => ViewModelLocator.Resolve<INavigationService>().NavigateToAsync<WagesViewModel>(wage));
                change?.Invoke(device);
                var screen = device.Tap("Speichern");
                device.Answer("OK");
                device.Back();
                return screen;
            }
            // A new booking (Id 0) for staff 1 on order 11, today from 07:00, with wage type 1 and
            // AmountProofed as given.
            WageModel Booking(int order = 11, DateTime? date = null, decimal? proofed = null) => new WageModel
            {
                Id = 0, GarrilixStaffId = 1, GarrilixOrderId = order, WageTypeId = 1, Date = date ?? DateTime.Today,
                TimeFrom = new TimeSpan(7, 0, 0), AmountProofed = proofed, Valid = true, Visible = true
            };

            // Eight days back is refused, and the message names today − 7 days as the earliest
            // allowed date.
            Assert.Contains("nur vom " + DateTime.Today.AddDays(-7).ToString("dd.MM.yyyy"), Refusal(Booking(date: DateTime.Today.AddDays(-8))));
            Assert.Contains("bereits geprüft und kann nicht", Refusal(Booking(proofed: 1)));
            // A StaffDay for staff 1 today with Proofed 2 blocks booking that day. It is deleted
            // again, so the next checks see only their own rule.
            var proofedDay = Db(device, db => db.InsertDbEntry(new StaffDay { GarrilixStaffId = 1, Date = DateTime.Today, Proofed = 2 }));
            Assert.Contains("ist bereits geprüft, Buchungen", Refusal(Booking()));
            Db(device, async db => { await db.DeleteDbEntry(proofedDay); return 0; });
            // Sets the stored State of order 12 (number 24018) to 1, which makes a booking on it
            // refused as closed.
            Db(device, async db => { var order = await db.GetItemByGarrilixIdAsync<Order>(12); order.State = 1; await db.UpdateDbEntry(order); return 0; });
            Assert.Contains("Auftrag 24018 ist bereits abgeschlossen", Refusal(Booking(order: 12)));

            // An end before the start is reported already while typing and again on save, and
            // nothing is stored.
            var screen = Refusal(Booking(), d => Assert.Contains("Die Bis-Zeit muss nach der Von-Zeit liegen.", d.Type("Bis", "06:30")));
            Assert.Contains("Die Bis-Zeit muss nach der Von-Zeit liegen.", screen);
            Assert.Empty(Db(device, db => db.GetDbTable<Wage>()));

            // TimeRounding's settings are static, so they are switched on here and off again after
            // the check, to keep them away from other tests.
            TimeRounding.settingRoundingTimeFrom = TimeRounding.settingRoundingTimeTo = true;
            TimeRounding.settingRoundingToMinutes = 15;
            device.Run(() => ViewModelLocator.Resolve<INavigationService>().NavigateToAsync<WagesViewModel>(Booking()));
            device.Type("Von", "07:08");
            device.Type("Bis", "09:23");
            device.Tap("Speichern");
            var wage = Db(device, db => db.GetDbTable<Wage>()).Single();
            // With 15-minute rounding, 07:08 is saved as 07:15 and 09:23 as 09:30, and the amount
            // is 9.5 − 7.25 = 2.25.
            Assert.Equal((new TimeSpan(7, 15, 0), new TimeSpan(9, 30, 0), 2.25m), (wage.TimeFrom.Value, wage.TimeTo.Value, wage.Amount.Value));
            TimeRounding.settingRoundingTimeFrom = TimeRounding.settingRoundingTimeTo = false;
        }
    }
}
