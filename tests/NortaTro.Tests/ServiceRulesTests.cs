/*
 * Tests of services without the UI. AppHost.StartAsync starts the app, AppHost.Get resolves its
 * services, and host.Store holds the rows the server side serves. The tests check which
 * StaffLicense rows make a licence count, how PostData picks the server id from a reply, and how
 * SyncGetData applies changed rows, removed composite-key rows and an order deletion that cascades
 * to its delivery notes. They also check that SyncToGarrilixMobile runs a queued PDF job only
 * after its delivery note has been sent.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using NortaTro.Data.Entities;
using NortaTro.Enums;
using NortaTro.Models;
using NortaTro.Services.Data;
using NortaTro.Services.Database;
using NortaTro.Services.HttpRequest;
using Xunit;

namespace NortaTro.Tests
{
    /// <summary>
    /// Rules of the services the jobs rest on: licences, the id the server echoes, the order of
    /// the transfer queue, and what a sync does with changed, composite and cascading rows.
    /// </summary>
    [Collection("app")]
    public class ServiceRulesTests
    {
        [Fact]
        public async Task Licences_CountOnlyValidRowsWithinTheirDates()
        {
            await using var host = await AppHost.StartAsync();
            var db = AppHost.Get<IDbService>();
            // A row valid from today until today counts, so both date bounds are inclusive.
            await db.InsertDbEntry(new StaffLicense { LicenseId = (int)SysLicenseEnum.DeliveryNotes, Valid = true, ValidSince = DateTime.Today, ValidUntil = DateTime.Today });
            // This licence ended yesterday, so wage orders are expected to be off, as is the wage
            // licence that has no row at all.
            await db.InsertDbEntry(new StaffLicense { LicenseId = (int)SysLicenseEnum.WagesOrder, Valid = true, ValidSince = DateTime.Today.AddYears(-1), ValidUntil = DateTime.Today.AddDays(-1) });
            // A valid row without dates is still expected to be reported off.
            await db.InsertDbEntry(new StaffLicense { LicenseId = (int)SysLicenseEnum.Documentation, Valid = true });
            // A row within its dates but with Valid false is off.
            await db.InsertDbEntry(new StaffLicense { LicenseId = (int)SysLicenseEnum.Appointments, Valid = false, ValidSince = DateTime.Today, ValidUntil = DateTime.Today });

            // InitializeLicenses turns the stored rows into the "True" and "False" strings on App
            // that the assertions read.
            await AppHost.Get<LicenseDataService>().InitializeLicenses();

            Assert.Equal("True", App.LicenseDeliveryNote);
            Assert.Equal("False", App.LicenseWageOrder);
            Assert.Equal("False", App.LicenseWage);
            Assert.Equal("False", App.LicenseDocumentation);
            Assert.Equal("False", App.LicenseAppointments);
        }

        /// <summary>
        /// Each row gives the echoed Id, the echoed GarrilixId and the id PostData should report.
        /// Either field alone being non-zero wins, equal values agree, and two different non-zero
        /// values give 0.
        /// </summary>
        [Theory]
        [InlineData(0, 42, 42)]
        [InlineData(42, 0, 42)]
        [InlineData(42, 42, 42)]
        [InlineData(41, 42, 0)]
        public async Task PostData_TakesTheServerIdFromWhicheverFieldHoldsIt(int echoedId, int echoedGarrilixId, int expected)
        {
            await using var host = await AppHost.StartAsync();
            // Binding a TcpListener to port 0 lets the system choose a free port, which is read
            // and then released for the HttpListener.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            using var server = new HttpListener();
            server.Prefixes.Add($"http://127.0.0.1:{port}/");
            server.Start();
            // The background loop answers /Token with a token reply and every other request with
            // the echoed ids and document number LS7.
            _ = Task.Run(async () =>
            {
                while (server.IsListening)
                {
                    // GetContextAsync waits for the next request, and the loop keeps going only
                    // while the listener is listening.
                    var context = await server.GetContextAsync();
                    string body = context.Request.Url.AbsolutePath == "/Token"
                        ? $"{{\"access_token\":\"t\",\".issued\":\"{DateTime.Now:s}\"}}"
                        : $"{{\"Id\":{echoedId},\"GarrilixId\":{echoedGarrilixId},\"DocumentNumber\":\"LS7\"}}";
                    var bytes = Encoding.UTF8.GetBytes(body);
                    context.Response.ContentType = "application/json";
                    await context.Response.OutputStream.WriteAsync(bytes);
                    context.Response.Close();
                }
            });
            var http = AppHost.Get<IHttpRequestService>();
            // Pointing GarrilixConnectorUrl at the local listener sends PostData's requests there.
            http.GarrilixConnectorUrl = $"http://127.0.0.1:{port}";

            // Only Id 5 is set on the model, because the test checks how the reply is read, not
            // what is sent.
            var result = await http.PostData(new DeliveryNoteModel { Id = 5 }, "/api/DeliveryNotes/PostDeliveryNote");

            Assert.True(result.Success);
            Assert.Equal(expected, result.GarrilixId);
            Assert.Equal("LS7", result.GarrilixDocumentNumber);
        }
    
        [Fact]
        public async Task Sync_UpdatesChangedRows_DeletesCompositeRows_AndAnOrderDeleteTakesItsDeliveryNotes()
        {
            await using var host = await AppHost.StartAsync();
            var sync = AppHost.Get<SyncDataService>();
            var db = AppHost.Get<IDbService>();
            // The first sync, with both extra flags true, fills the local tables from host.Store
            // before an order is picked.
            await sync.SyncGetData(App.garrilixStaffId, SyncType.SyncCommon, true, true);
            var order = (await db.GetDbTable<Order>()).First(o => o.InternalState == 0);
            var notes = AppHost.Get<DeliveryNoteDataService>();
            // The note is attached to the order and sent up, so it has a server id before the
            // order is deleted on the server.
            int noteId = await notes.InsertDeliveryNoteAsync(new DeliveryNoteModel { ClientId = App.clientId, OrderId = order.Id, GarrilixOrderId = order.GarrilixId, Date = DateTime.Today, Valid = true, Visible = true });
            await sync.SyncToGarrilixMobile();
            // A GarrilixId above 0 shows the note reached the server.
            Assert.True((await db.GetItemByLocalIdAsync<DeliveryNote>(noteId)).GarrilixId > 0);

            var article = host.Store.Rows("Articles").First();
            article["Description"] = "Kupferrohr 18 mm";
            // The article is dropped and added again with a new description, so the next sync sees
            // it as a changed row.
            host.Store.DropRow("Articles", article["Id"].ToString());
            host.Store.AddRow("Articles", article);
            // The group assignment is keyed by the pair "1,2", which the assertions read as group
            // 1 with article 2.
            host.Store.DropRow("ArticleGroupAssigns", "1,2");
            // Removing the order on the server must also remove the delivery note attached to it
            // locally.
            host.Store.DropRow("Orders", order.GarrilixId.ToString());
            await sync.SyncGetData(App.garrilixStaffId, SyncType.SyncCommon);

            Assert.Contains(await db.GetDbTable<Article>(), a => a.Description == "Kupferrohr 18 mm");
            var assigns = await db.GetDbTable<ArticleGroupAssign>();
            // Only the dropped pair goes, and article 1 stays in group 1, so the deletion matches
            // both key parts.
            Assert.DoesNotContain(assigns, a => a.GarrilixGroupId == 1 && a.GarrilixArticleId == 2);
            Assert.Contains(assigns, a => a.GarrilixGroupId == 1 && a.GarrilixArticleId == 1);
            Assert.Null(await db.GetItemByGarrilixIdAsync<Order>(order.GarrilixId));
            Assert.Null(await db.GetItemByLocalIdAsync<DeliveryNote>(noteId));
        }

        [Fact]
        public async Task TransferQueue_CreatesAPdfOnlyAfterItsDocumentHasGoneUp()
        {
            await using var host = await AppHost.StartAsync();
            var sync = AppHost.Get<SyncDataService>();
            var db = AppHost.Get<IDbService>();
            await sync.SyncGetData(App.garrilixStaffId, SyncType.SyncCommon, true, true);
            var order = (await db.GetDbTable<Order>()).First(o => o.InternalState == 0);
            var notes = AppHost.Get<DeliveryNoteDataService>();
            var note = new DeliveryNote { ClientId = App.clientId, OrderId = order.Id, GarrilixOrderId = order.GarrilixId, Date = DateTime.Today };
            // Both queued items carry the note's Id as read after the insert.
            await db.InsertDbEntry(note);
            // The PDF is queued before the note itself.
            await AppHost.Get<TransferStackDataService>().InsertTransferStackItemAsync(new TransferStack { Type = TransferStackType.CreatePdfToDelNote, ObjectId = note.Id, ClientId = App.clientId, GarrilixStaffId = App.garrilixStaffId });
            await AppHost.Get<TransferStackDataService>().InsertTransferStackItemAsync(new TransferStack { Type = TransferStackType.InsertDeliveryNote, ObjectId = note.Id, ClientId = App.clientId, GarrilixStaffId = App.garrilixStaffId });

            // A single SyncToGarrilixMobile must send the note before creating its PDF, even
            // though the PDF job was queued first.
            await sync.SyncToGarrilixMobile();

            // What is left is the activity the PDF created, for the next sync.
            Assert.Equal(TransferStackType.InsertActivity, Assert.Single(await db.GetDbTable<TransferStack>()).Type);
            // The PDF is written below the host folder's files directory, and its path contains
            // the order's document number.
            var pdf = Assert.Single(Directory.GetFiles(Path.Combine(host.Folder, "files"), "*.pdf", SearchOption.AllDirectories));
            Assert.Contains(order.DocumentNumber, pdf);
        }
}
}
