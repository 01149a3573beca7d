using System.IO;
using System.Linq;
using System.Threading.Tasks;
using NortaTro.Data.Entities;
using NortaTro.Enums;
using NortaTro.Models;
using NortaTro.Services.Data;
using NortaTro.Services.Database;
using Xunit;

namespace NortaTro.Tests
{
    /// <summary>
    /// J15 documentation and J16 its files: the screens on the device, and the rules of their
    /// rows and transfer queue against the connector stand-in.
    /// </summary>
    [Collection("app")]
    public class DocumentationTests
    {
        [Fact]
        public async Task Rules_ChildrenOfANewDocuTakeItsServerId_AndADeletedFileGoesAsRecordOrWithItsQueue()
        {
            await using var host = await AppHost.StartAsync();
            var sync = AppHost.Get<SyncDataService>();
            var db = AppHost.Get<IDbService>();
            var docus = AppHost.Get<DocuDataService>();
            await sync.SyncGetData(App.garrilixStaffId, SyncType.SyncCommon, true, true);
            var order = (await db.GetDbTable<Order>()).First(o => o.GarrilixId == 11);
            var type = (await db.GetDbTable<DocuType>()).First();

            var parent = new Docu { OrderId = order.Id, GarrilixOrderId = order.GarrilixId, DocuTypeId = type.Id, GarrilixDocuTypeId = type.GarrilixId, Subject = "Bad", Valid = true, Visible = true };
            await docus.SaveDocu(parent);
            var sub = new Docu { OrderId = order.Id, GarrilixOrderId = order.GarrilixId, DocuTypeId = type.Id, GarrilixDocuTypeId = type.GarrilixId, Subject = "Foto", ParentId = parent.Id, Valid = true, Visible = true };
            await docus.SaveDocu(sub);
            Assert.Equal(("1", "1.1"), (parent.Number, sub.Number));
            await docus.SaveDocuAttributeAssigns(parent, (await db.GetDbTable<DocuAttribute>()).Take(1).ToList());
            await docus.SaveDocuAddressAssigns(parent, new[] { new DocuAddressAssignModel { GarrilixAddressId = 3, EmailList = true } }.ToList());
            string path = Path.Combine(host.Folder, "plan.txt");
            File.WriteAllText(path, "Plan");
            int fileId = await docus.SaveDocuFile(new DocuFile { DocuId = sub.Id, Filename = path, Subject = "Plan", FileType = 4, Valid = true, Visible = true });

            await sync.SyncToGarrilixMobile();

            Assert.Empty(await db.GetDbTable<TransferStack>());
            parent = await docus.GetDocuById(parent.Id);
            sub = await docus.GetDocuById(sub.Id);
            var file = await docus.GetDocuFileById(fileId);
            Assert.True(parent.GarrilixId > 0 && sub.GarrilixId > 0 && file.GarrilixId > 0);
            Assert.Equal(parent.GarrilixId, sub.GarrilixParentId);
            Assert.Equal(sub.GarrilixId, file.GarrilixDocuId);
            Assert.Equal(parent.GarrilixId, (await db.GetDbTable<DocuAttributeAssign>()).Single().GarrilixDocuId);
            Assert.Equal(parent.GarrilixId, (await db.GetDbTable<DocuAddressAssign>()).Single().GarrilixDocuId);
            Assert.Equal(parent.GarrilixId, ConnectorServer.ConnectorStore.Int(host.Store.Rows("Docu").Single(r => ConnectorServer.ConnectorStore.Int(r["Id"]) == sub.GarrilixId)["ParentId"]));
            Assert.Single(host.Store.Rows("DocuAddressAssign"), r => ConnectorServer.ConnectorStore.Int(r["DocuId"]) == parent.GarrilixId);

            // A file the server knows stays as a deleted record until its deletion went up ...
            await docus.DeleteDocuFile(fileId);
            Assert.True((await docus.GetDocuFileById(fileId)).Deleted);
            Assert.Empty(await docus.GetAllDocuMediaFiles(sub.Id));
            await sync.SyncToGarrilixMobile();
            Assert.Empty(host.Store.Rows("DocuFile"));

            // ... one that never reached the server goes at once, with its queue entries.
            int localFileId = await docus.SaveDocuFile(new DocuFile { DocuId = sub.Id, Filename = path, Subject = "Plan 2", FileType = 4, Valid = true, Visible = true });
            Assert.Equal(2, (await db.GetDbTable<TransferStack>()).Count);
            await docus.DeleteDocuFile(localFileId);
            Assert.Null(await docus.GetDocuFileById(localFileId));
            Assert.Empty(await db.GetDbTable<TransferStack>());
        }
    }
}
