/*
 * Drives the appointment screens on the device from the main screen and checks both the device
 * database and the connector's rows. Each test starts its own device and connector through AppHost
 * and adds the Appointments licence rows itself. It adds them again after every sync, because a
 * sync removes them. The helpers read device tables through the device platform's Run, so queries
 * go through the same IDbService the app resolves. The class is in the "app" xUnit collection, so
 * its tests do not run in parallel with others that share the static App state.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using NortaTro.Data.Entities;
using NortaTro.Device;
using NortaTro.Enums;
using NortaTro.Services.Database;
using NortaTro.ViewModels.Base;
using NortaTro.Views;
using Xunit;

namespace NortaTro.Tests
{
    /// <summary>
    /// The appointments on the device stand-in from the main screen, behind the licence rows the test adds,
    /// against the connector stand-in.
    /// </summary>
    [Collection("app")]
    public class AppointmentTests
    {
        /// <summary>
        /// Resolves the app's IDbService and runs the query on the device platform. It waits for
        /// the result, so a test can assert on device tables between taps.
        /// </summary>
        private static T OnDevice<T>(AndroidDevice device, Func<IDbService, Task<T>> query) =>
            device.Platform.Run(() => query(ViewModelLocator.Resolve<IDbService>()));

        /// <summary>
        /// Single throws if no row, or more than one row, has this subject, so each call also
        /// checks that the subject is unique.
        /// </summary>
        private static Appointment Appointment(AndroidDevice device, string subject) =>
            OnDevice(device, db => db.GetDbTable<Appointment>()).Single(a => a.Subject == subject);

        [Fact]
        public async Task StateStaffAndEditGoUp_ANewOneIsNotified_BookedOn_AndDeleted()
        {
            var (device, host) = await AppHost.StartOnMainScreenAsync();
            await using var _ = host;
            // WagesStaff is added next to Appointments because the test later begins the day on an
            // appointment, which creates a Wage.
            AppHost.AddLicenses(device, SysLicenseEnum.Appointments, SysLicenseEnum.WagesStaff);
            device.Tap("Termine");
            device.Tap("Wartung Bäckerei Huber");

            device.Tap("Geplant#2"); // the list row behind the detail overlay shows the state too
            device.Tap("Erledigt");
            device.Tap("OK");
            device.Tap("AppStaffSelectionBtn");
            device.Tap("Anna Kurz");
            // After reassigning the appointment to Anna Kurz, the logged-in user's list shows
            // none.
            Assert.Contains("Termine (0)", device.Tap("OK"));
            // Two upload entries are queued in this order: the appointment change with staff id 0,
            // then the staff assignment with the logged-in user's id 1.
            Assert.Equal(new[] { (TransferStackType.UpdateAppointment, 0), (TransferStackType.UpdateAppointmentStaffAssign, 1) },
                OnDevice(device, db => db.GetDbTable<TransferStack>()).Select(t => (t.Type, t.GarrilixStaffId)));

            var edit = device.Tap("Termin bearbeiten");
            Assert.Contains("Eingabe: Anna Kurz", edit);
            device.Type("Betreff:", "Wartung Therme");
            device.Type("Zeit von", "9:15");
            // Gives the first of the current month, or the second when today is the first, so the
            // picked day is never today. On the 17th it is AddDays(1 - 17 + 0) = -16, the 1st; on
            // the 1st it is AddDays(1 - 1 + 1) = +1, the 2nd.
            var start = DateTime.Today.AddDays(1 - DateTime.Today.Day + (DateTime.Today.Day == 1 ? 1 : 0));
            // The glyph button opens the day picker, whose days are tapped by their dd.MM. label.
            device.Tap("\uF073");
            device.Tap(start.ToString("dd.MM."));
            device.Type("Datum bis", DateTime.Today.AddDays(1).ToString("dd.MM.yyyy"));
            // 25:00 is not taken as an end time: the field keeps 10:00, which is what reaches the
            // server below.
            Assert.Contains("Eingabe: 10:00", device.Type("Zeit bis", "25:00"));
            device.Tap("Termin speichern");
            Assert.IsType<MainView>(device.TopPage);

            // A new appointment for today from 14:00 to 15:00 that exists only on the server. The
            // next sync brings it in and announces it.
            host.Store.AddRow("Appointments", new JsonObject
            {
                ["ClientId"] = 1, ["Subject"] = "Notdienst Berger", ["DateFrom"] = DateTime.Today.AddHours(14).ToString("s"), ["DateTo"] = DateTime.Today.AddHours(15).ToString("s"),
                ["AllDayEvent"] = false, ["StateId"] = 1, ["TypeId"] = 1, ["StaffId"] = 1, ["OrderId"] = 12, ["Valid"] = true, ["Visible"] = true, ["Deleted"] = false, ["ModUserId"] = 2
            });
            var synced = device.Tap("SyncButton");
            Assert.Contains("Toast: Benachrichtigung: Neuer Termin\nNotdienst Berger", synced);
            Assert.Contains("-- Dialog: Neuer Termin --", synced);
            device.Answer("OK");
            // The edited appointment has server id 1. Its subject, state 2, staff 2, order 11 and
            // the new start and end arrive with the sync.
            var uploaded = host.Store.Rows("Appointments").Single(r => (int)r["Id"] == 1);
            Assert.Equal(("Wartung Therme", 2, 2, 11, true), ((string)uploaded["Subject"], (int)uploaded["StateId"], (int)uploaded["StaffId"], (int)uploaded["OrderId"], (bool)uploaded["Visible"]));
            Assert.Equal(start.AddHours(9.25), (DateTime)uploaded["DateFrom"]);
            Assert.Equal(DateTime.Today.AddDays(1).AddHours(10), (DateTime)uploaded["DateTo"]);
            // The reassignment arrives as one AppointmentStaffAssign row that keeps the previous
            // staff id 1.
            Assert.Equal((1, 1), ((int)host.Store.Rows("AppointmentStaffAssign").Single()["AppointmentId"], (int)host.Store.Rows("AppointmentStaffAssign").Single()["OldStaffId"]));

            // The sync above removed the added licence rows, so they are added again before the
            // appointment screens are used.
            AppHost.AddLicenses(device, SysLicenseEnum.Appointments, SysLicenseEnum.WagesStaff);
            device.Tap("Dashboard");
            device.Tap("Notdienst Berger");
            // Beginning the day on the appointment creates one Wage linked to the appointment's
            // local id and moves the appointment to state 2.
            device.Tap("Tagesbeginn");
            var berger = Appointment(device, "Notdienst Berger");
            Assert.Equal(berger.Id, OnDevice(device, db => db.GetDbTable<Wage>()).Single().AppointmentId);
            Assert.Equal(2, berger.StateId);

            device.Tap("Termine");
            device.Tap("Notdienst Berger");
            // The glyph button asks for confirmation before deleting. After "Ja" the row stays on
            // the device with Deleted set, and another UpdateAppointment upload entry is queued.
            device.Tap("\uF2ED");
            Assert.Contains("Termine (0)", device.Answer("Ja"));
            Assert.True(Appointment(device, "Notdienst Berger").Deleted);
            Assert.Equal(TransferStackType.UpdateAppointment, OnDevice(device, db => db.GetDbTable<TransferStack>()).Last().Type);
        }

        [Fact]
        public async Task AnAppointmentDeletedOnTheServer_IsDeletedOnTheDevice()
        {
            var (device, host) = await AppHost.StartOnMainScreenAsync();
            await using var _ = host;
            // DropRow returns true only if the server held row 1. The next sync must then remove
            // the matching appointment from the device.
            Assert.True(host.Store.DropRow("Appointments", "1"));

            device.Tap("SyncButton");
            Assert.DoesNotContain(OnDevice(device, db => db.GetDbTable<Appointment>()), a => a.GarrilixId == 1);
        }

        [Fact]
        public async Task EditAndDelete_AskFirst_AndAreRefusedByTheProfileSettings_AnOfficeChangeArrivesWithItsNotice()
        {
            var (device, host) = await AppHost.StartOnMainScreenAsync();
            await using var _ = host;
            AppHost.AddLicenses(device, SysLicenseEnum.Appointments);
            device.Tap("Termine");
            device.Tap("Wartung Bäckerei Huber");
            device.Tap("\uF2ED");
            // Answering "Nein" leaves the appointment listed and undeleted, and queues nothing for
            // upload.
            Assert.Contains("Termine (1)", device.Answer("Nein"));
            Assert.False(Appointment(device, "Wartung Bäckerei Huber").Deleted);
            Assert.Empty(OnDevice(device, db => db.GetDbTable<TransferStack>()));

            // These two profile settings set to "0" reach the device with the next sync. After
            // that, the details show no edit button and the delete glyph can't be tapped.
            foreach (var id in new[] { 43, 44 })
                host.Store.Upsert("MobileSettingProfileSettings", new JsonObject { ["Id"] = id, ["Value"] = "0" });
            // Changes only the Info of server row 1, which the device holds, so the sync announces
            // a change instead of a new appointment.
            host.Store.Upsert("Appointments", new JsonObject { ["Id"] = 1, ["Info"] = "Schlüssel beim Nachbarn", ["ModUserId"] = 2 });
            device.Tap("CloseOverlayButton");
            // a change made in the office reaches the appointment the device holds, and the device tells of it
            Assert.Contains("-- Dialog: Terminänderung --", device.Tap("SyncButton"));
            device.Answer("OK");
            Assert.Equal("Schlüssel beim Nachbarn", Appointment(device, "Wartung Bäckerei Huber").Info);
            // Licences are added again because the sync removed them.
            AppHost.AddLicenses(device, SysLicenseEnum.Appointments);
            device.Tap("Termine");
            var details = device.Tap("Wartung Bäckerei Huber");
            Assert.Contains("Termindetails", details);
            Assert.DoesNotContain("Termin bearbeiten", details);
            // Tap throws InvalidOperationException because the delete glyph can't be reached here.
            Assert.Throws<InvalidOperationException>(() => device.Tap("\uF2ED"));
        }
    }
}
