/*
 * Tests delivery notes and order sections created from the actions of the active order 24017
 * (Garrilix id 11) on the device. Each test first adds one licence row and sets that active order
 * through StartWithActiveOrderAsync. Articles come from the category list, the search, barcode
 * scans and the server. Saving a delivery note writes it to the connector at once and queues
 * nothing. Order sections are only queued and reach the server with the next sync. Scan feeds
 * codes to the scanner on screen, and Rows reads device tables on the device platform.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using NortaTro.Data.Entities;
using NortaTro.Device;
using NortaTro.Enums;
using NortaTro.Services.Database;
using NortaTro.ViewModels.Base;
using Xunit;
using ZXing.Net.Mobile.Forms;

namespace NortaTro.Tests
{
    /// <summary>
    /// Delivery notes with articles and order sections, from the main screen's
    /// actions on the device stand-in with the real head against the connector stand-in.
    /// </summary>
    [Collection("app")]
    public class DeliveryNoteTests
    {
        /// <summary>
        /// The glyph that confirms an article choice and returns to the positions with it added.
        /// </summary>
        private const string Check = "\uF00C";

        /// <summary>
        /// Sets order 24017 active and opens the actions, which is where every test here starts.
        /// The caller owns and disposes the host.
        /// </summary>
        private static async Task<(AndroidDevice Device, AppHost Host)> StartWithActiveOrderAsync(SysLicenseEnum license)
        {
            var (device, host) = await AppHost.StartOnMainScreenAsync();
            AppHost.AddLicenses(device, license);
            device.Tap("Aufträge");
            device.Tap("24017");
            device.Answer("als aktiven Auftrag setzen");
            device.Tap("Aktionen");
            return (device, host);
        }

        /// <summary>
        /// Feeds the code to a full-screen scanner page if that is on top. Otherwise it asserts
        /// that a scanner view inside the top page took the code. It returns the screen that
        /// follows.
        /// </summary>
        private static string Scan(AndroidDevice device, string code)
        {
            device.Run(() =>
            {
                if (device.TopPage is ZXingScannerPage page)
                    page.Scan(code);
                else
                    Assert.True(ZXingScannerView.ScanVisible(device.TopPage, code));
            });
            return device.Screen();
        }

        /// <summary>
        /// Reads a whole device table on the device platform through the app's IDbService.
        /// </summary>
        private static List<T> Rows<T>(AndroidDevice device) where T : new() =>
            device.Platform.Run(() => ViewModelLocator.Resolve<IDbService>().GetDbTable<T>());

        [Fact]
        public async Task NewDeliveryNote_PositionsFromSelectionAndScan_Pushed_ThenFoundEditedAndAPositionDeleted()
        {
            var (device, host) = await StartWithActiveOrderAsync(SysLicenseEnum.DeliveryNotes);
            await using var _ = host;

            device.Tap("Lieferscheine");
            device.Tap("Lieferscheine (0)");
            Assert.Contains("Neuer Lieferschein", device.Tap("neuer Lieferschein"));
            device.Tap("Artikel");
            device.Tap("alle Artikel");
            // Tapping the Heizung category narrows the list so it no longer shows Kupferrohr. The
            // second tap and "alle Artikel" widen it again before the search.
            Assert.DoesNotContain("Kupferrohr", device.Tap("Heizung"));
            device.Tap("Heizung");
            device.Tap("alle Artikel");
            // The search matches "kupfer" against "Kupferrohr" regardless of case and leaves
            // Thermostatkopf out.
            Assert.DoesNotContain("Thermostatkopf", device.Type("Suche...", "kupfer"));
            device.Tap("Kupferrohr 15 mm");
            device.Answer("3");
            // A position shows as amount | unit | description | price, here 3 m of copper pipe at
            // 8.90.
            Assert.Contains("3.00 | m | Kupferrohr 15 mm | 8.90", device.Tap(Check));
            device.Tap("Scannen");
            Scan(device, "9001234500039");
            device.Answer("2");
            Assert.Contains("2.00 | Stk | Thermostatkopf | 29.00", device.Back());

            // Saving sends the note straight to the server. It comes back as LS1001 with id 1001,
            // the server holds its two positions under HeaderId 1001, and the local copy takes
            // both.
            var screen = device.Tap("Speichern");
            Assert.Contains("LS1001", screen);
            Assert.Contains("(2 Pos.)", screen);
            var note = Assert.Single(host.Store.Rows("DeliveryNotes"));
            Assert.Equal(("LS1001", 11), ((string)note["DocumentNumber"], (int)note["OrderId"]));
            Assert.Equal(2, host.Store.Rows("DeliveryNotePos", r => (int)r["HeaderId"] == 1001).Count);
            var local = Assert.Single(Rows<DeliveryNote>(device));
            Assert.Equal((1001, "LS1001"), (local.GarrilixId, local.DocumentNumber));

            // The list search matches the customer: Sonnenhang finds nothing, and "huber" finds
            // the note for Bäckerei Huber.
            Assert.DoesNotContain("LS1001", device.Type("Suche...", "Sonnenhang"));
            device.Type("Suche...", "huber");
            Assert.Contains("2.00 | Stk | Thermostatkopf", device.Tap("LS1001"));
            Assert.Contains("Lieferschein bearbeiten", device.Tap("EditBtn"));
            device.Tap("Kupferrohr 15 mm");
            device.Type("Menge", "4");
            device.Type("Beschreibung", "Kupferrohr 15 mm gebogen");
            Assert.Contains("4.00 | m | Kupferrohr 15 mm gebogen", device.Tap("Schließen"));
            device.Tap("Thermostatkopf");
            // Deleting the Thermostatkopf position drops it from the list. The server keeps it
            // with Valid false, as asserted below.
            Assert.DoesNotContain("| Thermostatkopf |", device.Tap("Löschen"));
            Assert.Contains("(1 Pos.)", device.Tap("Speichern"));

            Assert.Equal(new[] { ("Kupferrohr 15 mm gebogen", 4m, true), ("Thermostatkopf", 2m, false) },
                host.Store.Rows("DeliveryNotePos").Select(r => ((string)r["Description"], (decimal)r["Amount"], (bool)r["Valid"])).OrderBy(r => r.Item1));
            // The direct saves left nothing queued for upload.
            Assert.Empty(Rows<TransferStack>(device));
        }

        [Fact]
        public async Task OrderSection_NameRequired_PositionsFromSelectionAndScan_RenamedAndPositionDeleted_ReachTheServerWithTheNextSync()
        {
            var (device, host) = await StartWithActiveOrderAsync(SysLicenseEnum.OrderPartialGroups);
            await using var _ = host;

            device.Tap("Abschnitte");
            device.Tap("neuer Bauabschnitt");
            // A section without a name is refused with a dialog, and nothing is saved.
            Assert.Contains("Name darf nicht leer sein", device.Tap("Speichern"));
            device.Answer("OK");
            device.Tap("Daten");
            device.Type("Name:", "EG Küche");
            device.Tap("Positionen");
            device.Tap("Artikel");
            device.Tap("Pressfitting");
            device.Answer("6");
            device.Tap(Check);
            device.Tap("Scannen");
            // Scanning the code shows the article number with a quantity field, and the article is
            // added with "Artikel hinzufügen".
            Assert.Contains("Art-Nr.: 20-001", Scan(device, "9001234500039"));
            device.Type("Menge", "2");
            device.Tap("Artikel hinzufügen");
            var dbg = device.Type("Art-Nr./Barcode/EAN eingeben", "99-999");
            // An article number the device doesn't hold is reported as not found locally. The
            // message is passed as the assertion text so a failure shows the screen.
            Assert.True(dbg.Contains("Artikel konnte lokal nicht gefunden werden."), dbg);
            device.Back();
            var screen = device.Tap("Speichern");
            Assert.Contains("EG Küche", screen);
            Assert.Contains("(2 Pos.)", screen);
            // The new section and its positions are only queued (three upload entries), not sent.
            Assert.Equal(3, Rows<TransferStack>(device).Count);
            // Back on the list the save opened goes home, not to the editor.
            Assert.Contains("Personal scannen (NFC)", device.Back());
            // The renamed section and the deleted position are also only queued, so the server
            // keeps its single existing section until the sync.
            device.Tap("Abschnitte");

            device.Tap("EG Küche");
            device.Answer("Bearbeiten");
            device.Tap("Daten");
            device.Type("Name:", "EG Küche und Bad");
            device.Tap("Positionen");
            device.Tap("Pressfitting");
            device.Tap("Löschen");
            screen = device.Tap("Speichern");
            Assert.Contains("EG Küche und Bad", screen);
            Assert.Contains("(1 Pos.)", screen);
            Assert.Single(host.Store.Rows("OrderPartialGroups"));

            device.Tap("HomeButton");
            device.Tap("SyncButton");
            // After the sync the server has a second section, whose id differs from 1. The
            // device's section takes that id, and no upload entry is left.
            var section = host.Store.Rows("OrderPartialGroups").Single(r => (int)r["Id"] != 1);
            Assert.Equal(("EG Küche und Bad", 11), ((string)section["Name"], (int)section["OrderId"]));
            var positions = host.Store.Rows("OrderPartialGroupPositions").Where(r => (int)r["GroupId"] == (int)section["Id"]).ToList();
            // The deleted position reaches the server with Valid false, and the scanned one stays
            // valid.
            Assert.Equal(new[] { ("Pressfitting Bogen 15 mm", false), ("Thermostatkopf", true) },
                positions.Select(r => ((string)r["Description"], (bool)r["Valid"])).OrderBy(r => r.Item1));
            Assert.Empty(Rows<TransferStack>(device));
            Assert.Contains(Rows<OrderPartialGroup>(device), i => i.Name == "EG Küche und Bad" && i.GarrilixId == (int)section["Id"]);
        }

        [Fact]
        public async Task DeliveryNoteRules_ScanFallsBackToTheServerAndPullsTheArticle_ACompletedOrderIsRefused()
        {
            var (device, host) = await StartWithActiveOrderAsync(SysLicenseEnum.DeliveryNotes);
            await using var _ = host;
            // The article exists only on the server, so scanning its EAN can't find it on the
            // device at first.
            host.Store.Upsert("Articles", new JsonObject { ["ClientId"] = 1, ["Number"] = "30-001", ["Description"] = "Heizkörper 600x1000", ["Unit"] = "Stk", ["Price1"] = 189.0, ["EAN"] = "9001234500046", ["Barcode"] = "9001234500046", ["Valid"] = true, ["Visible"] = true, ["Deleted"] = false });

            device.Tap("Lieferscheine");
            device.Tap("Lieferscheine (0)");
            device.Tap("neuer Lieferschein");
            device.Tap("Scannen");
            // A code that neither the device nor the server knows is reported as not found.
            Assert.Contains("Artikel konnte nicht gefunden werden.", Scan(device, "4000000000000"));
            device.Answer("OK");
            device.Back();
            device.Tap("Scannen");
            // The known code is looked up on the server, and the article is stored locally and
            // then added as a position.
            Assert.Contains("Heizkörper 600x1000", Scan(device, "9001234500046"));
            device.Answer("1");
            Assert.Contains("1.00 | Stk | Heizkörper 600x1000 | 189.00", device.Back());
            Assert.Contains(Rows<Article>(device), a => a.Number == "30-001");

            // Marks the active order 11 completed in the device database. From then on, a new
            // delivery note is refused with a dialog and the screen returns to the material entry.
            device.Platform.Run(async () =>
            {
                var db = ViewModelLocator.Resolve<IDbService>();
                var order = await db.GetItemByGarrilixIdAsync<Order>(11);
                order.State = (int)OrderState.Completed;
                await db.UpdateDbEntry(order);
                return 0;
            });
            device.Back();
            device.Tap("HomeButton");
            device.Tap("Aktionen");
            device.Tap("Lieferscheine");
            device.Tap("Lieferscheine (0)");
            Assert.Contains("Aktiver Auftrag ist bereits abgeschlossen.", device.Tap("neuer Lieferschein"));
            Assert.Contains("Materialerfassung", device.Answer("OK"));
            Assert.Empty(Rows<DeliveryNote>(device));
        }
    }
}
