/*
 * Exercises the sync services directly, without screens, through services resolved from AppHost
 * against the host's store. SyncGetData pulls tables into the local database, and
 * SyncToGarrilixMobile pushes the entries queued in TransferStack. Between calls the tests change
 * store rows with Upsert, DropRow and token settings, then check that the local tables follow.
 * Each test pulls the common data first, passing two extra true arguments, so orders exist locally
 * before wages, delivery notes or sections are queued against them.
 */
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using NortaTro.Data.Entities;
using NortaTro.Enums;
using NortaTro.Services.Data;
using NortaTro.Services.Database;
using Xunit;

namespace NortaTro.Tests
{
    /// <summary>
    /// Pulling the company's data and pushing local changes, through the app's own
    /// services against the connector stand-in.
    /// </summary>
    [Collection("app")]
    public class SyncTests
    {
        [Fact]
        public async Task FirstSyncFillsTheTables_AndAServerDeleteRemovesTheOrderLocally()
        {
            await using var host = await AppHost.StartAsync();
            var sync = AppHost.Get<SyncDataService>();
            var db = AppHost.Get<IDbService>();

            await sync.SyncGetData(App.garrilixStaffId, SyncType.SyncCommon, true, true);

            var orders = await db.GetDbTable<Order>();
            // After the first full pull, the local order and article counts must equal the store's
            // rows one for one.
            Assert.Equal(host.Store.Rows("Orders").Count, orders.Count);
            Assert.Equal(host.Store.Rows("Articles").Count, (await db.GetDbTable<Article>()).Count);
            Assert.Contains(await db.GetDbTable<Staff>(), s => s.LoginName == "mmuster");
            Assert.NotEmpty(await db.GetDbTable<OrderPos>());

            var order = orders.First(o => o.InternalState == 0);
            // Dropping the server row and pulling again must delete the order locally, and the
            // count must fall by exactly one, so nothing else is removed.
            host.Store.DropRow("Orders", order.GarrilixId.ToString());
            await sync.SyncGetData(App.garrilixStaffId, SyncType.SyncCommon);

            Assert.DoesNotContain(await db.GetDbTable<Order>(), o => o.GarrilixId == order.GarrilixId);
            Assert.Equal(orders.Count - 1, (await db.GetDbTable<Order>()).Count);

            // a record the app cannot read is skipped; the records after it still come
            var serverOrders = host.Store.Rows("Orders");
            // The first order gets a text DebitorId and the last one a new Subject, so a single
            // pull shows the unreadable record skipped and the later one still applied.
            host.Store.Upsert("Orders", new JsonObject { ["Id"] = serverOrders.First()["Id"].DeepClone(), ["DebitorId"] = "unbekannt" });
            host.Store.Upsert("Orders", new JsonObject { ["Id"] = serverOrders.Last()["Id"].DeepClone(), ["Subject"] = "Neu" });
            await sync.SyncGetData(App.garrilixStaffId, SyncType.SyncCommon);
            // The ids are compared as strings because the local GarrilixId is numeric while the
            // store's Id is a JSON node.
            Assert.Equal("Neu", (await db.GetDbTable<Order>()).Single(o => o.GarrilixId.ToString() == serverOrders.Last()["Id"].ToString()).Subject);
        }
    
        [Fact]
        public async Task QueuedWageAndDeliveryNoteGoUp_GetTheirServerIds_AndComeBack_ButNotWithARefusedToken()
        {
            await using var host = await AppHost.StartAsync();
            var sync = AppHost.Get<SyncDataService>();
            var db = AppHost.Get<IDbService>();
            await sync.SyncGetData(App.garrilixStaffId, SyncType.SyncCommon, true, true);
            var order = (await db.GetDbTable<Order>()).First(o => o.InternalState == 0);
            // The server's wage count before pushing, used afterwards to prove exactly one wage
            // was added.
            var serverWages = host.Store.Rows("Wages").Count;

            int wageId = await AppHost.Get<WageDataService>().InsertWageAsync(new Wage
            {
                Date = System.DateTime.Today, GarrilixStaffId = App.garrilixStaffId, WageTypeId = 1, Amount = 2,
                OrderId = order.Id, GarrilixOrderId = order.GarrilixId, OrderNumber = order.DocumentNumber,
                TimeFrom = new System.TimeSpan(8, 0, 0), TimeTo = new System.TimeSpan(10, 0, 0), Valid = true, Visible = true
            });
            var deliveryNotes = AppHost.Get<DeliveryNoteDataService>();
            int noteId = await deliveryNotes.InsertDeliveryNoteAsync(new Models.DeliveryNoteModel
            {
                ClientId = App.clientId, OrderId = order.Id, GarrilixOrderId = order.GarrilixId, Subject = "Material", Date = System.DateTime.Today
            });
            await deliveryNotes.InsertDeliveryNotePosAsync(new DeliveryNotePos { HeaderId = noteId, ClientId = App.clientId, Description = "Rohr", Amount = 3, Valid = true, Visible = true });
            // Three inserts leave three queued transfers: the wage, the delivery note and its
            // position.
            Assert.Equal(3, (await db.GetDbTable<TransferStack>()).Count);

            // The push must empty the queue and write the server ids, and the note's document
            // number, back into the local rows.
            await sync.SyncToGarrilixMobile();

            Assert.Empty(await db.GetDbTable<TransferStack>());
            var wage = await db.GetItemByLocalIdAsync<Wage>(wageId);
            var note = await db.GetItemByLocalIdAsync<DeliveryNote>(noteId);
            Assert.True(wage.GarrilixId > 0);
            Assert.True(note.GarrilixId > 0);
            Assert.False(string.IsNullOrEmpty(note.DocumentNumber));
            Assert.True((await db.GetDbTable<DeliveryNotePos>()).Single().GarrilixId > 0);
            Assert.Equal(serverWages + 1, host.Store.Rows("Wages").Count);

            // Pulling after the push finds each pushed row once under its server id, so it is
            // matched and not added again.
            await sync.SyncGetData(App.garrilixStaffId, SyncType.SyncCommon);
            Assert.Single(await db.GetDbTable<DeliveryNote>(), d => d.GarrilixId == note.GarrilixId);
            Assert.Single(await db.GetDbTable<Wage>(), w => w.GarrilixId == wage.GarrilixId);
            // a wage of another day ends on that day, both when it is updated and when it is pulled anew
            var yesterdayTen = System.DateTime.Today.AddDays(-1).AddHours(10);
            host.Store.Upsert("Wages", new JsonObject { ["Id"] = wage.GarrilixId, ["Date"] = yesterdayTen.Date.ToString("s") });
            await sync.SyncGetData(App.garrilixStaffId, SyncType.SyncCommon);
            Assert.Equal(yesterdayTen, (await db.GetItemByLocalIdAsync<Wage>(wageId)).TimeToDate);
            // Deleting the local wage and pulling again checks the same end time when the wage is
            // created anew instead of updated.
            await db.DeleteDbEntry(await db.GetItemByLocalIdAsync<Wage>(wageId));
            await sync.SyncGetData(App.garrilixStaffId, SyncType.SyncCommon);
            Assert.Equal(yesterdayTen, (await db.GetDbTable<Wage>()).Single(w => w.GarrilixId == wage.GarrilixId).TimeToDate);
            // a server wage without a start time, then one that no longer names its staff member, is still updated
            host.Store.Upsert("Wages", new JsonObject { ["Id"] = wage.GarrilixId, ["TimeFrom"] = null, ["Info"] = "ohne Beginn" });
            await sync.SyncGetData(App.garrilixStaffId, SyncType.SyncCommon);
            Assert.Equal("ohne Beginn", (await db.GetDbTable<Wage>()).Single(w => w.GarrilixId == wage.GarrilixId).Info);
            host.Store.Upsert("Wages", new JsonObject { ["Id"] = wage.GarrilixId, ["StaffId"] = null, ["GarrilixStaffId"] = App.garrilixStaffId, ["Info"] = "Büro" });
            await sync.SyncGetData(App.garrilixStaffId, SyncType.SyncCommon);
            Assert.Equal("Büro", (await db.GetDbTable<Wage>()).Single(w => w.GarrilixId == wage.GarrilixId).Info);

            // With the current tokens revoked and new ones refused, the push fails, so the new
            // wage stays queued and the server count stays unchanged.
            host.Store.RefuseToken = true;
            host.Store.RevokeTokens();
            await AppHost.Get<WageDataService>().InsertWageAsync(new Wage { Date = System.DateTime.Today, GarrilixStaffId = App.garrilixStaffId, WageTypeId = 1, Amount = 1, OrderId = order.Id, GarrilixOrderId = order.GarrilixId, Valid = true, Visible = true });
            await sync.SyncToGarrilixMobile();
            Assert.Single(await db.GetDbTable<TransferStack>());
            Assert.Equal(serverWages + 1, host.Store.Rows("Wages").Count);
        }

        [Fact]
        public async Task PositionsTheDevicePosted_AreNotPulledAgainAsNewRows()
        {
            await using var host = await AppHost.StartAsync();
            var sync = AppHost.Get<SyncDataService>();
            var db = AppHost.Get<IDbService>();
            var sections = AppHost.Get<OrderPartialGroupDataService>();
            await AppHost.Get<SettingDataService>().InitializeSetting(); // the database's GUID, as the login makes it
            await sync.SyncGetData(App.garrilixStaffId, SyncType.SyncCommon, true, true);
            var order = (await db.GetDbTable<Order>()).First(o => o.GarrilixId == 11);
            // The section and its three positions are created locally and queued, to be pushed
            // together below.
            int groupId = await sections.SaveOrderPartialGroupAsync(new Models.OrderPartialGroupModel { ClientId = App.clientId, OrderId = order.Id, OrderGarrilixId = order.GarrilixId, Name = "Bad", Valid = true, Visible = true });
            foreach (var text in new[] { "Rohr", "Muffe", "Ventil" })
                await sections.InsertOrderPartialGroupPosition(new Models.OrderPartialGroupPositionModel { ClientId = App.clientId, GroupId = groupId, Description = text, Amount = 1, Valid = true, Visible = true });

            await sync.SyncToGarrilixMobile();
            await sync.SyncGetData(App.garrilixStaffId, SyncType.SyncCommon);

            // Three positions after the push and the pull show the returned rows were matched to
            // the posted ones and not added again.
            Assert.Equal(3, (await sections.GetOrderPartialGroupPositionsByGroupId(groupId)).Count);
        }
}
}
