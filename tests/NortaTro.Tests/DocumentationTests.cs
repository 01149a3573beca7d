/*
 * Drives the documentation screens end to end and then checks the sync rules beneath them. Most
 * tests start the app on the main screen with the documentation licence and an active order. They
 * tap, type and answer on the device object, then check both the screen text and the rows the
 * server store received. The last test skips the UI. It calls the sync and documentation data
 * services directly to see how server ids pass from a new documentation to its children,
 * assignments and files, and how a file is deleted depending on whether the server already knows
 * it. The xUnit collection keeps these tests from running in parallel with the others in "app".
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using NortaTro.Device;
using NortaTro.Data.Entities;
using NortaTro.Enums;
using NortaTro.Models;
using NortaTro.Services.Data;
using NortaTro.Services.Database;
using NortaTro.ViewModels;
using NortaTro.ViewModels.Base;
using SkiaSharp;
using Xamarin.Forms;
using Xunit;

namespace NortaTro.Tests
{
    /// <summary>
    /// Documentation and its files: the screens on the device, and the rules of their
    /// rows and transfer queue against the connector stand-in.
    /// </summary>
    [Collection("app")]
    public class DocumentationTests
    {
        /// <summary>
        /// On the main screen behind the documentation licence, with order 24017 active.
        /// </summary>
        private static async Task<(AndroidDevice Device, AppHost Host)> StartOnDocumentationAsync()
        {
            // The licence is added only once the main screen is up. The active order is then set
            // through the view model inside device.Run. Tapping the actions tab comes last, so the
            // documentation button is reached with order 11 already selected.
            var (device, host) = await AppHost.StartOnMainScreenAsync();
            AppHost.AddLicenses(device, SysLicenseEnum.Documentation);
            device.Run(async () =>
            {
                // The casts expect the main page to be a NavigationPage whose root page's
                // BindingContext is the MainViewModel; they throw otherwise.
                var main = (MainViewModel)((NavigationPage)Application.Current.MainPage).RootPage.BindingContext;
                // Looks up the order by its server id 11 and makes it the active order the
                // documentation screens work on.
                await main.SetActiveOrder(await ViewModelLocator.Resolve<GetOrderDataService>().GetOrderModelByGarrilixId(11));
            });
            device.Tap("Aktionen");
            return (device, host);
        }

        [Fact]
        public async Task CreateWithTextsAttributeAndMember_SubDocu_LeaveAsks_Filter_Reorder_Delete()
        {
            var (device, host) = await StartOnDocumentationAsync();
            await using var _ = host;
            // An order without entries shows a count of 0 in the list header.
            Assert.Contains("Dokumentationen (0)", device.Tap("Dokumentation"));

            device.Tap("neue Dokumentation");
            device.Type("Betreff", "Heizraum");
            // Opens the attribute picker and chooses one entry; this becomes the single
            // DocuAttributeAssign row checked after saving.
            device.Tap("▼");
            device.Tap("Mangel");
            device.Tap("Text");
            device.Type("rteText", "Kessel gereinigt");
            // The text block button plus Einfügen inserts a stored text block; the later check for
            // the Nachbesserung sentence in the saved Text depends on this step.
            device.Tap("OpenSelectTextBlockButton1");
            device.Tap("Einfügen");
            device.Tap("Beteiligte");
            // The participant comes from the order's participants, and its role shows on tap; it
            // becomes the single DocuAddressAssign row.
            device.Tap("aus Auftragsbeteiligten");
            Assert.Contains("Hausverwaltung", device.Tap("Eva Huber"));
            device.Tap("Zusatz");
            // device.Web passes a checklist URL that sets field 5 to dicht; the server store later
            // shows it as a DocuChecklistAssign row's ValueCharacter.
            device.Web("checklist://value?field=5&value=dicht");
            // The first top-level entry is numbered 1. The server rows checked below are already
            // there after this save, with no separate sync.
            Assert.Contains("1 Heizraum", device.Tap("Speichern & Zurück"));
            // Single() fails if more than one Docu row arrived; the Text column is read as a
            // string through ConnectorStore.Str.
            var docu = ConnectorServer.ConnectorStore.Str(host.Store.Rows("Docu").Single()["Text"]);
            Assert.Contains("Kessel gereinigt", docu);
            Assert.Contains("Nachbesserung erforderlich, Termin wird vereinbart.", docu);
            Assert.Single(host.Store.Rows("DocuAttributeAssign"));
            Assert.Single(host.Store.Rows("DocuAddressAssign"));
            Assert.Contains(host.Store.Rows("DocuChecklistAssign"), r => ConnectorServer.ConnectorStore.Str(r["ValueCharacter"]) == "dicht");

            device.Tap("1 Heizraum");
            device.Tap("Neuen untergeordneten Eintrag erstellen");
            device.Type("Betreff", "Brenner");
            // A child of entry 1 is numbered 1.1, and both rows are on the server.
            Assert.Contains("1.1 Brenner", device.Tap("Speichern & Zurück"));
            Assert.Equal(2, host.Store.Rows("Docu").Count);

            // Leaving with unsaved changes asks first.
            device.Tap("1.1 Brenner");
            device.Tap("Bearbeiten");
            device.Type("Betreff", "Brenner alt");
            device.Back();
            Assert.Contains("Die Änderungen sind nicht gespeichert", device.Screen());
            // Nein keeps the editor open with the change; the second Back asks again, and Ja
            // leaves without saving, back at the list of two.
            device.Answer("Nein");
            device.Back();
            Assert.Contains("Dokumentationen (2)", device.Answer("Ja"));

            // The search hides entries that don't match; clearing it brings them all back for the
            // reordering below.
            Assert.DoesNotContain("Heizraum", device.Type("Suche...", "Brenner"));
            device.Type("Suche...", "");

            // The icon buttons switch into reordering and move 1.1 Brenner out from under entry 1;
            // after saving, it is a top-level entry renumbered 2.
            device.Tap("\uF0DC");
            device.Tap("1.1 Brenner");
            device.Tap("\uF060#2");
            Assert.Contains("2 Brenner", device.Tap("Speichern"));

            device.Tap("2 Brenner");
            // The delete action also covers child entries. With Brenner gone, one Docu row is left
            // on the server.
            device.Tap("Löschen (inkl. aller untergeordneter Einträge)");
            Assert.DoesNotContain("Brenner", device.Answer("Ja"));
            Assert.Single(host.Store.Rows("Docu"));

            // Back closes a documentation's open actions first and keeps the list, then goes home.
            device.Tap("1 Heizraum");
            string list = device.Back();
            Assert.Contains("Dokumentationen (1)", list);
            Assert.DoesNotContain("Bearbeiten", list);
            // The second Back reaches the main screen, recognised by its NFC scan action.
            Assert.Contains("Personal scannen (NFC)", device.Back());
        }

        [Fact]
        public async Task AChecklistAnswerEditedTwice_IsOneServerRow()
        {
            var (device, host) = await StartOnDocumentationAsync();
            await using var _ = host;
            device.Tap("Dokumentation");
            device.Tap("neue Dokumentation");
            device.Type("Betreff", "Heizraum");
            device.Tap("Zusatz");
            // Field 5 is first set to dicht here and changed to undicht below, on the same entry.
            device.Web("checklist://value?field=5&value=dicht");
            device.Tap("Speichern & Zurück");

            device.Tap("1 Heizraum");
            device.Tap("Bearbeiten");
            device.Tap("Zusatz");
            device.Web("checklist://value?field=5&value=undicht");
            device.Tap("Speichern & Zurück");
            // Assert.Single with a predicate fails if the edit added a second row for field 5
            // instead of updating the first.
            var answer = Assert.Single(host.Store.Rows("DocuChecklistAssign"), r => ConnectorServer.ConnectorStore.Int(r["FieldId"]) == 5);
            Assert.Equal("undicht", ConnectorServer.ConnectorStore.Str(answer["ValueCharacter"]));
        }

        [Fact]
        public async Task TheCreator_StaysAfterAPull()
        {
            var (device, host) = await StartOnDocumentationAsync();
            await using var _ = host;
            device.Tap("Dokumentation");
            device.Tap("neue Dokumentation");
            device.Type("Betreff", "Heizraum");
            // Right after saving, the list shows the logged-in user as the entry's creator.
            Assert.Contains("Max Muster", device.Tap("Speichern & Zurück"));
            device.Back();
            device.Tap("HomeButton");
            // The sync pulls the server's data into the device. The licence is added again before
            // the actions tab is reopened, and the creator must still show after the pull.
            device.Tap("SyncButton");
            AppHost.AddLicenses(device, SysLicenseEnum.Documentation);
            device.Tap("Aktionen");
            Assert.Contains("Max Muster", device.Tap("Dokumentation"));
        }

        [Fact]
        public async Task PhotoAndFile_Caption_EditImage_UploadDownloadAndDelete()
        {
            var (device, host) = await StartOnDocumentationAsync();
            await using var _ = host;
            device.Run(async () =>
            {
                // Creates the entry directly through the data service on the device, with the
                // first DocuType and order 11, so the test opens an existing entry without going
                // through the editor.
                var type = (await ViewModelLocator.Resolve<IDbService>().GetDbTable<DocuType>()).First();
                await ViewModelLocator.Resolve<DocuDataService>().SaveDocu(new Docu { GarrilixOrderId = 11, DocuTypeId = type.Id, GarrilixDocuTypeId = type.GarrilixId, Subject = "Heizraum", DocuDate = DateTime.Today, Valid = true, Visible = true });
            });
            device.Tap("Dokumentation");
            device.Tap("Heizraum");
            // An entry without files shows 0 both on the button and in the file list.
            Assert.Contains("0 Dateien", device.Tap("Bilder, Videos, Dateien (0)"));

            string picture = Path.Combine(host.Folder, "foto.jpg");
            // Writes a blank 800×600 JPEG at quality 80 into the host folder; the media plugin
            // hands it out as the picture taken.
            using (var bitmap = new SKBitmap(800, 600))
            using (var image = SKImage.FromBitmap(bitmap))
            using (var data = image.Encode(SKEncodedImageFormat.Jpeg, 80))
                File.WriteAllBytes(picture, data.ToArray());
            // After Supply, the next icon tap receives this file. The screen then lists it under a
            // generated IMG_digits_digits.jpg name, which the regex takes out for later taps.
            device.Run(() => Plugin.Media.CrossMedia.Supply(picture));
            string photo = Regex.Match(device.Tap("\uF030"), @"IMG_\d+_\d+\.jpg").Value;
            string document = Path.Combine(host.Folder, "Angebot.pdf");
            // A file starting with the PDF header goes through the file picker the same way,
            // bringing the count to two files.
            File.WriteAllText(document, "%PDF-1.4");
            device.Run(() => Plugin.FilePicker.CrossFilePicker.Supply(document));
            Assert.Contains("2 Dateien", device.Tap("\uF15B"));
            // device.Platform.Run returns the result to the test; the files are read for DocuId 1,
            // the only entry.
            var files = device.Platform.Run(() => ViewModelLocator.Resolve<DocuDataService>().GetAllDocuMediaFiles(1));
            // Files are stored under the device data folder in files/1/24017/Documentation/1;
            // StartsWith checks only that folder prefix, not the generated name.
            Assert.StartsWith(Path.Combine(device.DataFolder, "files", "1", "24017", "Documentation", "1"), files[0].Filename);
            Assert.NotNull(files[0].ThumbNail);

            // A new caption is saved and the sync takes the documentation, its files and their records up.
            device.Tap(photo);
            device.Answer("Beschriftung ändern");
            device.Type("subjectEditor", "Heizkessel");
            device.Tap("Speichern");
            // Exactly one Docu row and two DocuFile rows show the upload did not duplicate the
            // entry or its files.
            Assert.Single(host.Store.Rows("Docu"));
            Assert.Equal(2, host.Store.Rows("DocuFile").Count);
            Assert.Contains(host.Store.Rows("DocuFile"), r => ConnectorServer.ConnectorStore.Str(r["Subject"]) == "Heizkessel");

            // The edited picture (a text, turned) replaces the file.
            device.Tap("Heizkessel");
            device.Answer("Bearbeiten");
            device.Tap("Text");
            device.Tap("Drehen");
            device.Tap("Speichern");
            // An 800×600 picture comes back taller than wide after the turn, so Height > Width
            // shows the edited image overwrote the file at its old path.
            using (var edited = SKBitmap.Decode(files[0].Filename))
                Assert.True(edited.Height > edited.Width);

            // A file that is on the server but not on the device comes down.
            File.Delete(files[0].Filename);
            // The icon tap starts the download; GetDocuFileById reads the record again to get the
            // file name it has now.
            device.Tap("\uF019");
            var downloaded = device.Platform.Run(() => ViewModelLocator.Resolve<DocuDataService>().GetDocuFileById(files[0].Id)).Filename;
            // The downloaded file lands in the folder of the deleted one, whatever its name.
            Assert.Equal(Path.GetDirectoryName(files[0].Filename), Path.GetDirectoryName(downloaded));
            Assert.True(File.Exists(downloaded));

            device.Tap("Heizkessel");
            // Deleting the captioned picture leaves the PDF as the only DocuFile row on the
            // server.
            Assert.DoesNotContain("Heizkessel", device.Answer("Löschen"));
            Assert.Single(host.Store.Rows("DocuFile"));
        }

        [Fact]
        public async Task Rules_ChildrenOfANewDocuTakeItsServerId_AndADeletedFileGoesAsRecordOrWithItsQueue()
        {
            // Runs without the device UI. Services come from AppHost.Get, and a first common sync
            // fills the local tables with order 11 and the documentation types.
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
            // Numbers are set on save and read back from the saved objects: the first top-level
            // entry gets 1 and its child 1.1.
            Assert.Equal(("1", "1.1"), (parent.Number, sub.Number));
            await docus.SaveDocuAttributeAssigns(parent, (await db.GetDbTable<DocuAttribute>()).Take(1).ToList());
            await docus.SaveDocuAddressAssigns(parent, new[] { new DocuAddressAssignModel { GarrilixAddressId = 3, EmailList = true } }.ToList());
            string path = Path.Combine(host.Folder, "plan.txt");
            File.WriteAllText(path, "Plan");
            // SaveDocuFile returns the new local id; the file hangs on the child, not on the
            // parent.
            int fileId = await docus.SaveDocuFile(new DocuFile { DocuId = sub.Id, Filename = path, Subject = "Plan", FileType = 4, Valid = true, Visible = true });

            // A single upload has to leave each item with the server id of the item it hangs on:
            // child to parent, file to child, and assignments to parent.
            await sync.SyncToGarrilixMobile();

            // An empty TransferStack means every queued item was sent.
            Assert.Empty(await db.GetDbTable<TransferStack>());
            // The records are read again, because the objects in hand were saved before the sync;
            // ids above 0 are server ids.
            parent = await docus.GetDocuById(parent.Id);
            sub = await docus.GetDocuById(sub.Id);
            var file = await docus.GetDocuFileById(fileId);
            Assert.True(parent.GarrilixId > 0 && sub.GarrilixId > 0 && file.GarrilixId > 0);
            Assert.Equal(parent.GarrilixId, sub.GarrilixParentId);
            Assert.Equal(sub.GarrilixId, file.GarrilixDocuId);
            Assert.Equal(parent.GarrilixId, (await db.GetDbTable<DocuAttributeAssign>()).Single().GarrilixDocuId);
            Assert.Equal(parent.GarrilixId, (await db.GetDbTable<DocuAddressAssign>()).Single().GarrilixDocuId);
            // Checks the server side too: the child's server row carries the parent's server id as
            // ParentId.
            Assert.Equal(parent.GarrilixId, ConnectorServer.ConnectorStore.Int(host.Store.Rows("Docu").Single(r => ConnectorServer.ConnectorStore.Int(r["Id"]) == sub.GarrilixId)["ParentId"]));
            Assert.Single(host.Store.Rows("DocuAddressAssign"), r => ConnectorServer.ConnectorStore.Int(r["DocuId"]) == parent.GarrilixId);

            // A file the server knows stays as a deleted record until its deletion went up ...
            await docus.DeleteDocuFile(fileId);
            Assert.True((await docus.GetDocuFileById(fileId)).Deleted);
            // The record keeps Deleted set, yet the entry's media list no longer returns it.
            Assert.Empty(await docus.GetAllDocuMediaFiles(sub.Id));
            await sync.SyncToGarrilixMobile();
            // After the next upload the server holds no DocuFile rows.
            Assert.Empty(host.Store.Rows("DocuFile"));

            // ... one that never reached the server goes at once, with its queue entries.
            int localFileId = await docus.SaveDocuFile(new DocuFile { DocuId = sub.Id, Filename = path, Subject = "Plan 2", FileType = 4, Valid = true, Visible = true });
            // Saving a new file adds two queue entries. They are the only ones, since everything
            // earlier went up.
            Assert.Equal(2, (await db.GetDbTable<TransferStack>()).Count);
            await docus.DeleteDocuFile(localFileId);
            // Null: the record is removed locally at once, and its two queue entries go with it.
            Assert.Null(await docus.GetDocuFileById(localFileId));
            Assert.Empty(await db.GetDbTable<TransferStack>());
        }
    }
}
