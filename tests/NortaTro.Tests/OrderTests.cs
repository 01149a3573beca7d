/*
 * UI-level tests of orders that drive the app through an AndroidDevice, which AppHost starts on
 * the main screen, while host.Store holds the rows the server side knows. Each test taps and types
 * by visible text or element name, reads the resulting screen text, and checks the local database
 * through Db. The tests cover barcode lookup online and offline, setting the active order,
 * refreshing the list, creating an order from a template, and editing an order's members until
 * they reach the server with a sync.
 */
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using NortaTro.Data.Entities;
using NortaTro.Device;
using NortaTro.Enums;
using NortaTro.Models;
using NortaTro.Services.Database;
using NortaTro.ViewModels.Base;
using NortaTro.Views;
using Xunit;
using ZXing.Net.Mobile.Forms;

namespace NortaTro.Tests
{
    /// <summary>
    /// Barcode scan to an order, a new order and an order's members on the device
    /// stand-in with the real head against the connector stand-in.
    /// </summary>
    [Collection("app")]
    public class OrderTests
    {
        /// <summary>
        /// Runs the query through device.Platform.Run with IDbService resolved there, so the test
        /// reads the same database the app writes. The task's result is handed back to the test as
        /// a plain value.
        /// </summary>
        private static T Db<T>(AndroidDevice device, System.Func<IDbService, Task<T>> query) =>
            device.Platform.Run(() => query(ViewModelLocator.Resolve<IDbService>()));

        [Fact]
        public async Task ScannedOrderIsShown_AndSetActive()
        {
            // The tuple's host is disposed through await using when the test ends.
            var (device, host) = await AppHost.StartOnMainScreenAsync();
            await using var _ = host;
            device.Tap("Aufträge");
            // The scanner view and barcode entry used below are reached through this icon tap.
            device.Tap("\uF464");

            // ScanVisible feeds the code into the scanner shown on the top page, and device.Run
            // makes it happen on the device side like the taps.
            device.Run(() => ZXingScannerView.ScanVisible(device.TopPage, "A24018"));
            Assert.Contains("Sanierung Bad Top 4", device.Screen());

            // Setting the order active returns to MainView, whose header shows the order, and
            // stores the order's server id 12 as the string "12" in App.activeOrderId.
            var screen = device.Tap("Auftrag als aktiv setzen");
            Assert.IsType<MainView>(device.TopPage);
            Assert.Contains("24018: Wohnbau Sonnenhang", screen);
            Assert.Equal("12", App.activeOrderId);
        }

        [Fact]
        public async Task BarcodeRules_LocalPrefixes_UnknownCodesAskTheServer_NotInOfflineMode()
        {
            var (device, host) = await AppHost.StartOnMainScreenAsync();
            await using var _ = host;
            // a code only the server knows
            host.Store.Upsert("Orders", new JsonObject { ["Id"] = 12, ["Barcode"] = "4711" });
            device.Tap("Aufträge");
            device.Tap("\uF464");

            // 05000024017 still resolves in offline mode below, so it is found without the server.
            // X4711 is found online but not offline, because only host.Store knows it. X4712
            // matches nothing and yields the not-found message.
            Assert.Contains("Heizungswartung", device.Type("Barcode eingeben", "05000024017"));
            Assert.Contains("Sanierung Bad Top 4", device.Type("Barcode eingeben", "A24018"));
            Assert.Contains("Sanierung Bad Top 4", device.Type("Barcode eingeben", "X4711"));
            var screen = device.Type("Barcode eingeben", "X4712");
            Assert.DoesNotContain("Sanierung Bad Top 4", screen);
            Assert.Contains("kein Auftrag mit diesem Barcode vorhanden", screen);

            // Back leaves the barcode page so that the main screen's info panel can be opened to
            // switch on offline mode.
            device.Back();
            try
            {
                device.Tap("CenterButtonImage");
                device.Tap("offlineModeCheckbox");
                Assert.True(ConnectionState.ManualOfflineModeIsActive);
                device.Tap("\uF464");
                Assert.Contains("Heizungswartung", device.Type("Barcode eingeben", "05000024017"));
                Assert.Contains("kein Auftrag mit diesem Barcode vorhanden", device.Type("Barcode eingeben", "X4711"));
            }
            finally
            {
                // Offline mode is a static flag, so it is reset in finally. Otherwise later tests
                // in the collection would run offline.
                ConnectionState.SetManualOfflineMode(false);
            }
        }

        [Fact]
        public async Task TheOrdersListShowsTheDatabasesOrders_AfterTheSyncButton_AndAfterAPullToRefresh()
        {
            var (device, host) = await AppHost.StartOnMainScreenAsync();
            await using var _ = host;
            device.Tap("Aufträge");

            // The new server row appears in the list only after the sync button pulls it down.
            host.Store.Upsert("Orders", new JsonObject { ["Id"] = 11, ["Subject"] = "Heizungstausch" });
            Assert.Contains("Heizungstausch", device.Tap("SyncButton"));

            // the database changes behind the shown list
            Db(device, async db =>
            {
                // The order is looked up by its server id 12, not its local key, and changed only
                // in the local database, so the refresh shows the change without any sync.
                var order = await db.GetItemByGarrilixIdAsync<Order>(12);
                order.Subject = "Bad Top 4 Abnahme";
                await db.UpdateDbEntry(order);
                return order;
            });
            Assert.Contains("Bad Top 4 Abnahme", device.Tap("Aktualisieren"));
        }

        [Fact]
        public async Task NewOrderFromTheTemplate_WithClientAndDeliveryAddress_IsListed_KeptBySync_AndCanBeActive()
        {
            var (device, host) = await AppHost.StartOnMainScreenAsync();
            await using var _ = host;
            device.Tap("Aufträge");
            device.Tap("\uF067");
            Assert.Contains("Neuer Auftrag", device.Tap("9004"));

            device.Type("Betreff", "Wartung Therme Huber");
            device.Tap("Kunde wählen");
            Assert.DoesNotContain("Eva Huber", device.Type("Suche...", "huber"));
            device.Tap("Bäckerei Huber, Hauptplatz 3, 4020 Linz");
            device.Tap("Lieferadresse wählen");
            device.Type("Suche...", "sonnen");
            Assert.Contains("Sonnenweg 12", device.Tap("Wohnbau Sonnenhang, Sonnenweg 12, 4040 Linz"));

            Assert.Contains("Wartung Therme Huber", device.Tap("Speichern"));
            Assert.IsType<MainView>(device.TopPage);
            // Db returns the whole Order table, which is filtered in memory by the subject typed
            // above.
            var order = Db(device, db => db.GetDbTable<Order>()).Single(i => i.Subject == "Wartung Therme Huber");
            // GarrilixId stays 0 before any sync. The client name, debitor id 1 and the delivery
            // address fields come from the two addresses picked in the dialogs.
            Assert.Equal((0, 0, "Bäckerei Huber", 1, "Wohnbau Sonnenhang", "1"),
                (order.GarrilixId, order.InternalState, order.Name1, order.DebitorId, order.AddressDeliveryName1, order.AddressDeliveryCountryId));
            // The insert is queued as an InsertOrder transfer item pointing at the order's local
            // Id, and the later sync must still keep the order listed.
            Assert.Contains(Db(device, db => db.GetDbTable<TransferStack>()), i => i.Type == TransferStackType.InsertOrder && i.ObjectId == order.Id);

            Assert.Contains("Wartung Therme Huber", device.Tap("SyncButton"));
            device.Tap("Wartung Therme Huber");
            // Answer picks the dialog choice with that text and returns the screen after it, whose
            // header now names the new order's client.
            Assert.Contains(": Bäckerei Huber", device.Answer("als aktiven Auftrag setzen"));
        }

        [Fact]
        public async Task EditOrderMembers_RemoveAndAddWithType_SavedAndQueued_ReachTheServerWithTheNextSync()
        {
            var (device, host) = await AppHost.StartOnMainScreenAsync();
            await using var _ = host;
            device.Tap("Aufträge");
            device.Tap("Heizungswartung");
            // Beteiligte is chosen from the dialog the order tap opens, leading to the order's
            // member list.
            device.Answer("Beteiligte");
            Assert.Contains("Eva Huber", device.Tap("Bearbeiten"));

            // These two icon taps remove the existing member and start a new one, as the queued
            // Delete and Insert items checked below confirm.
            device.Tap("\uF2ED");
            device.Tap("\uF067");
            device.Type("Suche...", "sonnen");
            device.Tap("Wohnbau Sonnenhang, Sonnenweg 12, 4040 Linz");
            device.Tap("▼");
            device.Tap("Ansprechpartner");
            device.Type("Funktion:", "Bauleitung");
            device.Tap("Speichern");

            Assert.IsType<MainView>(device.TopPage);
            // Exactly one member row for order 11 must remain locally, carrying address 2, member
            // type 1 and the typed function.
            var member = Assert.Single(Db(device, db => db.GetDbTable<DocumentOrderMemberAssign>()), i => i.GarrilixOrderId == 11);
            Assert.Equal((2, 1, "Bauleitung"), (member.GarrilixAddressId, member.MemberTypeId, member.MemberFunction));
            // The delete must come before the insert in the queue. The filter keeps only
            // member-assignment items, so other queued work cannot affect the comparison.
            Assert.Equal(new[] { TransferStackType.DeleteOrderMemberAssign, TransferStackType.InsertOrderMemberAssign },
                Db(device, db => db.GetDbTable<TransferStack>()).Select(i => i.Type).Where(i => i.ToString().EndsWith("OrderMemberAssign")));

            device.Tap("SyncButton");
            // On the server the row uses OrderId and AddressId, where the local entity uses
            // GarrilixOrderId and GarrilixAddressId.
            var onServer = Assert.Single(host.Store.Rows("DocumentOrderMemberAssign"), r => (int)r["OrderId"] == 11);
            Assert.Equal((2, 1, "Bauleitung"), ((int)onServer["AddressId"], (int)onServer["MemberTypeId"], (string)onServer["MemberFunction"]));
        }
    }
}
