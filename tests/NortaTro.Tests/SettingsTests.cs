/*
 * UI tests of the settings page, opened from the main screen's info panel. They cover licence and
 * device data, team choice, text blocks, photo compression, logging and the log view, the database
 * view and command entry, location capture on a saved delivery note, password change, backup and
 * upload, and error logging. Each test drives the app through taps, typed text and dialog answers,
 * then checks the screen, the local database via OnDevice and the server rows in host.Store.
 * Static values a test changes are restored in finally blocks.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using NortaTro.Data.Entities;
using NortaTro.Device;
using NortaTro.Enums;
using NortaTro.Services.Data;
using NortaTro.Services.Database;
using NortaTro.ViewModels.Base;
using NortaTro.Views;
using Xunit;

namespace NortaTro.Tests
{
    /// <summary>
    /// The settings page and the tools behind it on the device stand-in with the real
    /// head against the connector stand-in, from the main screen's info panel.
    /// </summary>
    [Collection("app")]
    public class SettingsTests
    {
        /// <summary>
        /// Runs the function through device.Platform.Run with the app's IDbService and hands back
        /// its result, so assertions read the database the app itself writes.
        /// </summary>
        private static T OnDevice<T>(AndroidDevice device, Func<IDbService, Task<T>> function) =>
            device.Platform.Run(() => function(ViewModelLocator.Resolve<IDbService>()));

        /// <summary>
        /// Opens the info panel, then the settings entry, and returns the settings screen text for
        /// the caller to check.
        /// </summary>
        private static string OpenSettings(AndroidDevice device)
        {
            device.Tap("CenterButtonImage");
            return device.Tap("Einstellungen");
        }

        [Fact]
        public async Task SettingsShowTheLicenceData_PickTheTeam_EditAndDeleteTextBlocks_SetPhotoCompression_AndGoBack()
        {
            var (device, host) = await AppHost.StartOnMainScreenAsync();
            await using var _ = host;
            OnDevice(device, async db =>
            {
                // A team dated today, which the day-team editing screen later lists.
                await db.InsertDbEntry(new Team { ClientId = 1, GarrilixId = -1, GarrilixTeamLeaderStaffId = 1, Name = "Tagesteam heute", TempTeamDate = DateTime.Today, Valid = true, Visible = true });
                // Two text blocks are stored, so the text-block counter starts at 2 and drops to 1
                // after one delete.
                await db.InsertDbEntry(new CustomTextBlock { Name = "Anfahrt", Text = "Anfahrt pauschal", Valid = true, Visible = true });
                // The insert's result is returned only so the lambda fits OnDevice's
                // Func<IDbService, Task<T>>.
                return await db.InsertDbEntry(new CustomTextBlock { Name = "Reinigung", Text = "Baustelle gereinigt", Valid = true, Visible = true });
            });
            AppHost.AddLicenses(device, SysLicenseEnum.Documentation);
            // CompressionPct is a static app value that this test changes to 80, so it is saved
            // here and restored in finally.
            int compression = App.CompressionPct;
            try
            {
                var screen = OpenSettings(device);
                Assert.IsType<SettingsView>(device.TopPage);
                // Each value must appear somewhere on the first settings screen, including the
                // host URL and the compression of 50 % before the change.
                foreach (var shown in new[] { "SN-2026-0001", "Muster Haustechnik GmbH", "2.1", "1.0.0.0", "mmuster", host.Url, "2 gespeichert", "50 %" })
                    Assert.Contains(shown, screen);

                device.Tap("Teamfunktionen");
                device.Tap("Team Linz");
                device.Tap("OK");
                // Choosing the team stores its server id as the string "1" in
                // App.activeTeamGarrilixId.
                Assert.Equal("1", App.activeTeamGarrilixId);
                Assert.Contains("Tagesteam heute", device.Tap("Tagesteam bearbeiten"));
                // Back returns to the settings page, recognised by its serial number label.
                Assert.Contains("Seriennummer:", device.Back());

                device.Tap("Ändern");
                // Answer enters 80 into the prompt the tap opens, and both the screen and the
                // static value then show 80.
                Assert.Contains("80 %", device.Answer("80"));
                Assert.Equal(80, App.CompressionPct);

                screen = device.Tap("Anzeigen / Bearbeiten");
                Assert.Contains("Textblöcke (2)", screen);
                // The delete asks for confirmation, and only Ja removes the block. Reinigung is
                // the block that remains, so the first block was the one deleted.
                device.Tap("\uf2ed");
                Assert.Contains("Textblöcke (1)", device.Answer("Ja"));
                device.Tap("\uf044");
                // Type finds the field by its current text and replaces it, and the icon tap after
                // it stores the change.
                device.Type("Baustelle gereinigt", "Baustelle besenrein übergeben");
                device.Tap("\uf0c7");
                var textBlock = OnDevice(device, db => db.GetDbTable<CustomTextBlock>()).Single();
                // Only the text changes, and the block keeps its name.
                Assert.Equal(("Reinigung", "Baustelle besenrein übergeben"), (textBlock.Name, textBlock.Text));

                device.Back();
                // The two Back steps leave the text blocks and then the settings page.
                device.Back();
                Assert.IsType<MainView>(device.TopPage);
            }
            finally
            {
                App.CompressionPct = compression;
            }
        }

        [Fact]
        public async Task WithLoggingOn_TheLogListsWhatTheServicesWrote_AndDeletesItAfterTheQuestion()
        {
            var (device, host) = await AppHost.StartOnMainScreenAsync();
            await using var _ = host;
            OpenSettings(device);

            // Switching logging to the Info level stores the string "True" under
            // enable_LoggingInfo in the application's Properties.
            device.Tap("Loggen");
            device.Tap("Info");
            Assert.Equal("True", Xamarin.Forms.Application.Current.Properties["enable_LoggingInfo"]);
            // The connection check gives the log something to list, and ConnectionService must
            // show up in the log view below.
            Assert.Contains("Verbindung erfolgreich.", device.Tap("Verbindung prüfen"));
            // Abbrechen closes the dialog the check leaves open.
            device.Answer("Abbrechen");

            var screen = device.Tap("Log");
            Assert.IsType<LogView>(device.TopPage);
            // The log screen must show an Info row with Duration and the ConnectionService name
            // written by the check above.
            Assert.Contains("| Info | Duration |", screen);
            Assert.Contains("ConnectionService", screen);

            device.Tap("\uf2ed");
            screen = device.Answer("Ja");
            // After confirming, the entries are gone both from the screen and from the Log table.
            Assert.DoesNotContain("ConnectionService", screen);
            Assert.Empty(OnDevice(device, db => db.GetDbTable<Log>()));
        }

        [Fact]
        public async Task TheDatabaseViewShowsAPickedTable_AndDeletesTheSelectedRow_DbBereinigenAndTheCommandEntryWorkOnTheSameDatabase()
        {
            var (device, host) = await AppHost.StartOnMainScreenAsync();
            await using var _ = host;
            // Copying the first order with Id set to 0 and inserting it again creates a second row
            // with the same content, which is exactly one duplicate.
            OnDevice(device, async db =>
            {
                await db.InsertDbEntry(new CustomTextBlock { Name = "Anfahrt", Text = "Anfahrt pauschal" });
                await db.InsertDbEntry(new CustomTextBlock { Name = "Reinigung", Text = "Baustelle gereinigt" });
                var order = (await db.GetDbTable<Order>()).First();
                order.Id = 0;
                return await db.InsertDbEntry(order);
            });
            // The order count includes the duplicate, so cleaning must leave one fewer.
            int orders = OnDevice(device, db => db.GetDbTable<Order>()).Count;
            OpenSettings(device);

            device.Tap("DB bereinigen");
            // Cleaning reports exactly one removed duplicate, the copied order, and the two
            // different text blocks stay.
            Assert.Contains("1 doppelte Einträge entfernt.", device.Answer("Ja"));
            device.Answer("OK");
            Assert.Equal(orders - 1, OnDevice(device, db => db.GetDbTable<Order>()).Count);

            var screen = device.Tap("DB");
            Assert.IsType<DbView>(device.TopPage);
            // The view opens with [TransferStack]. Tapping that name, picking CustomTextBlocks and
            // confirming with OK switches the table shown.
            Assert.Contains("[TransferStack]", screen);
            device.Tap("TransferStack");
            device.Tap("CustomTextBlocks");
            screen = device.Tap("OK");
            Assert.Contains("Anfahrt pauschal", screen);
            // Tapping a row selects it, and Elemente löschen deletes only the selected row.
            device.Tap("Anfahrt pauschal");
            screen = device.Tap("Elemente löschen");
            Assert.DoesNotContain("Anfahrt pauschal", screen);
            Assert.Contains("Baustelle gereinigt", screen);

            device.Back();
            device.Tap("Befehl");
            // A command on a table that does not exist puts the database's error text on screen.
            device.Type("Befehl eingeben", "delete from Nichts");
            Assert.Contains("no such table: Nichts", device.Screen());
            // A valid command runs directly against the app's database and empties the table the
            // view just showed.
            device.Type("Befehl eingeben", "delete from CustomTextBlocks");
            Assert.Empty(OnDevice(device, db => db.GetDbTable<CustomTextBlock>()));
        }

        [Fact]
        public async Task WithTrackingOn_ASavedDeliveryNoteStoresTheFix_ThatGoesUpAndIsRemoved_AndWithoutPermissionTheSaveIsRefused()
        {
            var (device, host) = await AppHost.StartOnMainScreenAsync();
            await using var _ = host;
            // A profile setting row is added on the server and pulled down by the next sync before
            // the delivery note is built.
            host.Store.AddRow("MobileSettingProfileSettings", new System.Text.Json.Nodes.JsonObject { ["Id"] = 51, ["MobileSettingProfileId"] = 1, ["SysSettingId"] = 51, ["Value"] = "1" });
            device.Tap("SyncButton");
            AppHost.AddLicenses(device, SysLicenseEnum.DeliveryNotes);
            device.Tap("Aufträge");
            device.Tap("24017");
            device.Answer("als aktiven Auftrag setzen");
            device.Tap("Aktionen");
            device.Tap("Lieferscheine");
            device.Tap("Lieferscheine (0)");
            device.Tap("neuer Lieferschein");
            device.Tap("Artikel");
            device.Tap("alle Artikel");
            device.Tap("Kupferrohr 15 mm");
            // Answer enters quantity 3 for the picked article.
            device.Answer("3");
            device.Tap("\uF00C");
            device.Back();
            try
            {
                // With permissions refused, saving stops at a location message, and nothing is
                // stored locally or on the server.
                device.RefusesPermissions = true;
                Assert.Contains("Standort deaktiviert", device.Tap("Speichern"));
                device.Answer("Abbrechen");
                Assert.Empty(OnDevice(device, db => db.GetDbTable<DeliveryNote>()));
                Assert.Empty(host.Store.Rows("DeliveryNotes"));

                // DeviceLocation is static, so it is reset to null in finally.
                device.RefusesPermissions = false;
                Xamarin.Essentials.Geolocation.DeviceLocation = new Xamarin.Essentials.Location(48.3069, 14.2858);
                device.Tap("Speichern");
                // One save sends the note and a StaffLocation row whose coordinates, type and
                // record id point at the note's server id.
                var note = Assert.Single(host.Store.Rows("DeliveryNotes"));
                var location = Assert.Single(host.Store.Rows("StaffLocation"));
                Assert.Equal((48.3069, 14.2858, (int)StaffLocationType.DeliveryNote, (int)note["Id"]),
                    ((double)location["Latitude"], (double)location["Longitude"], (int)location["Type"], (int)location["GarrilixRecordId"]));
                // Once sent, the local StaffLocation row is gone.
                Assert.Empty(OnDevice(device, db => db.GetDbTable<StaffLocation>()));
            }
            finally
            {
                Xamarin.Essentials.Geolocation.DeviceLocation = null;
            }
        }

        [Fact]
        public async Task ChangedPasswordIsQueued_ReachesTheServer_AndTheNextLoginTakesIt()
        {
            var (device, host) = await AppHost.StartOnMainScreenAsync();
            await using var _ = host;
            OpenSettings(device);

            device.Tap("Kennwort ändern");
            // There is no confirm button: the success text is already on screen once the repeat
            // field is typed.
            device.Type("altes Kennwort", "geheim");
            device.Type("neues Kennwort", "sommer24");
            device.Type("Kennwort wiederholen", "sommer24");
            Assert.Contains("Das Kennwort wurde geändert.", device.Screen());
            device.Answer("OK");
            // EncryptLoginPassword gives the stored form, so the local staff row is compared with
            // the encrypted new password, not the plain text.
            string encrypted = KPMCryptography.Cryptography.EncryptLoginPassword("sommer24");
            Assert.Equal(encrypted, OnDevice(device, async db => await db.GetItemByGarrilixIdAsync<Staff>(App.garrilixStaffId)).Password);
            // The change is queued as UpdateStaff for the next sync.
            Assert.Contains(OnDevice(device, db => db.GetDbTable<TransferStack>()), t => t.Type == TransferStackType.UpdateStaff);

            device.Back();
            device.Tap("SyncButton");
            Assert.IsType<MainView>(device.TopPage);
            // After the sync, the server's staff row 1 holds the same encrypted password.
            Assert.Equal(encrypted, (string)host.Store.Rows("Staffs").Single(s => (int)s["Id"] == 1)["Password"]);

            device.Tap("CenterButtonImage");
            device.Tap("Abmelden");
            device.Answer("Ja");
            device.Type("Benutzername", "mmuster");
            // The old password now fails at login, and the new one leads to MainView.
            Assert.Contains("Kennwort falsch", device.Type("PasswordEntry", "geheim"));
            device.Type("PasswordEntry", "sommer24");
            Assert.IsType<MainView>(device.TopPage);
        }

        [Fact]
        public async Task Rules_AWrongOldPassword_OrTwoNewOnesThatDiffer_ChangeNothing()
        {
            var (device, host) = await AppHost.StartOnMainScreenAsync();
            await using var _ = host;
            OpenSettings(device);

            device.Tap("Kennwort ändern");
            // A wrong old password with matching new ones shows only the wrong-password message.
            device.Type("altes Kennwort", "falsch");
            device.Type("neues Kennwort", "sommer24");
            var screen = device.Type("Kennwort wiederholen", "sommer24");
            Assert.Contains("Kennwort falsch", screen);
            Assert.DoesNotContain("Kennwort stimmt nicht überein", screen);

            device.Type("altes Kennwort", "geheim");
            // With the right old password, only the repeat field is retyped, so "neues Kennwort"
            // still holds sommer24 and the mismatch message alone appears.
            screen = device.Type("Kennwort wiederholen", "winter24");
            Assert.Contains("Kennwort stimmt nicht überein", screen);
            Assert.DoesNotContain("Kennwort falsch", screen);

            var staff = OnDevice(device, async db => await db.GetItemByGarrilixIdAsync<Staff>(App.garrilixStaffId));
            // The stored password stays the encrypted original, and no UpdateStaff item is queued.
            Assert.Equal(KPMCryptography.Cryptography.EncryptLoginPassword("geheim"), staff.Password);
            Assert.DoesNotContain(OnDevice(device, db => db.GetDbTable<TransferStack>()), t => t.Type == TransferStackType.UpdateStaff);
        }

        [Fact]
        public async Task TheDatabaseIsSaved_AndTheBackupSentToTheServer()
        {
            var (device, host) = await AppHost.StartOnMainScreenAsync();
            await using var _ = host;
            var screen = OpenSettings(device);
            // Before any backup exists, the send entry is marked inactive.
            Assert.Contains("Senden] (inaktiv)", screen);

            device.Tap("Sichern");
            screen = device.Answer("OK");
            // The backup label shows today's date in the day.month.year format.
            Assert.Contains("Gesichert: " + DateTime.Now.ToString("dd.MM.yyyy"), screen);
            var setting = OnDevice(device, async db => (await db.GetDbTable<Setting>()).First());
            // The first Setting row records where the backup file was written.
            Assert.True(File.Exists(setting.DatabaseBackupPath));

            device.Tap("Senden");
            Assert.Contains("Die Sicherung wurde gesendet.", device.Screen());
            Assert.Contains("Gesendet: ", device.Answer("OK"));
            var uploaded = Directory.GetFiles(Path.Combine(host.Store.DataDir, "Uploads", "Backups")).Single();
            // The single uploaded file under the store's Uploads/Backups folder must match the
            // local backup byte for byte.
            Assert.Equal(File.ReadAllBytes(setting.DatabaseBackupPath), File.ReadAllBytes(uploaded));
        }

        [Fact]
        public async Task AnErrorTheLogServiceWrites_ReachesCrashesTrackError()
        {
            var (device, host) = await AppHost.StartOnMainScreenAsync();
            await using var _ = host;

            // WriteLogAsync runs on the device's platform, and the lambda returns 0 only to fit
            // Run's result type.
            device.Platform.Run(async () =>
            {
                await ViewModelLocator.Resolve<LogService>().WriteLogAsync(new InvalidOperationException("Testfehler"));
                return 0;
            });

            // The error lands in appcenter.log in the device's files folder as a tab-separated
            // line with the level in the second field.
            var log = File.ReadAllLines(Path.Combine(device.DataFolder, "files", "appcenter.log"));
            var error = log.Single(l => l.Contains("Testfehler"));
            Assert.Equal("error", error.Split('\t')[1]);
            // The line carries the connector URL, the login name and the name of the calling
            // class, which here is this test class.
            Assert.Contains("ConnectorUrl=" + host.Url, error);
            Assert.Contains("LoginName=mmuster", error);
            Assert.Contains("ClassName=SettingsTests", error);
        }
    }
}
