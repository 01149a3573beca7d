/*
 * End-to-end tests of the PDF reports and e-mails for delivery notes, proofs of performance and
 * documentation, driving the app on a headless device against an in-process connector server.
 * Three tests share StartWithDocumentsAsync, which logs in, adds a proof through its data service
 * and syncs it, licenses the three document kinds, makes and saves a delivery note through the
 * screens, and stores a documentation with one e-mail member. The fourth test starts only the
 * app's services and calls the sync and the mail view model directly. Each test owns its host and
 * stops the connector at the end through await using. The steps must keep their order, because
 * each device action works on whatever screen the previous one left.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using ConnectorServer;
using NortaTro.Data.Entities;
using NortaTro.Device;
using NortaTro.Enums;
using NortaTro.Models;
using NortaTro.Services.Data;
using NortaTro.Services.Database;
using NortaTro.ViewModels;
using NortaTro.ViewModels.Base;
using SkiaSharp;
using Xunit;

namespace NortaTro.Tests
{
    /// <summary>
    /// PDF reports and e-mails of delivery notes, proofs of performance and
    /// documentation, on the device stand-in with the real head against the connector stand-in.
    /// </summary>
    [Collection("app")]
    public class MailAndPdfTests
    {
        /// <summary>
        /// On the main screen with order 24017 active behind the licences of the three kinds: proof of performance RB1001
        /// (stored by its data service and synced), delivery note LS1001 made and saved on the device, then a documentation
        /// with Eva Huber as its e-mail member, stored by its data service (its edit page waits) and not yet sent.
        /// </summary>
        private static async Task<(AndroidDevice Device, AppHost Host)> StartWithDocumentsAsync()
        {
            // The login includes the first sync, so the connector's order with server id 11 is
            // already in the local database when the lambda below looks it up.
            var (device, host) = await AppHost.StartOnMainScreenAsync();
            device.Run(async () =>
            {
                // The order is found by its server id (GarrilixId), while the proof needs its
                // local Id as well. Both are set below, and First throws if the sync did not bring
                // order 11.
                var order = (await ViewModelLocator.Resolve<IDbService>().GetDbTable<Order>()).First(o => o.GarrilixId == 11);
                await ViewModelLocator.Resolve<ProofOfPerformanceDataService>().InsertProofOfPerformanceAsync(new ProofOfPerformanceModel
                {
                    ClientId = 1, DocumentNumber = "RB1001", OrderId = order.Id, GarrilixOrderId = 11, DebitorId = 1, Name1 = "Bäckerei Huber", Subject = "Wartung Therme", Date = DateTime.Today, Valid = true, Visible = true
                });
            });
            // the proof goes up with its number
            device.Tap("SyncButton");
            // The licences are added after the sync on purpose. A sync deletes licence rows that
            // the connector does not hold, so rows added before it would be gone again.
            AppHost.AddLicenses(device, SysLicenseEnum.DeliveryNotes, SysLicenseEnum.ProofsOfPerformance, SysLicenseEnum.Documentation);
            device.Tap("Aufträge");
            device.Tap("24017");
            // Tapping the order opens a question, and Answer picks this choice. The Aktionen menu
            // then works on order 24017.
            device.Answer("als aktiven Auftrag setzen");
            device.Tap("Aktionen");
            device.Tap("Lieferscheine");
            // The list button carries its count, so it reads (0) before the first note and (1)
            // afterwards, which is how later steps find it.
            device.Tap("Lieferscheine (0)");
            device.Tap("neuer Lieferschein");
            device.Tap("Artikel");
            device.Tap("Kupferrohr 15 mm");
            // Answer enters the quantity 3 for the chosen article, and the glyph button on the
            // next line confirms it.
            device.Answer("3");
            device.Tap("\uF00C");
            // The screen after saving must show number LS1001. Later steps tap the note by this
            // number and expect it in file names and mail subjects.
            Assert.Contains("LS1001", device.Tap("Speichern"));
            device.Run(async () =>
            {
                var db = ViewModelLocator.Resolve<IDbService>();
                var order = (await db.GetDbTable<Order>()).First(o => o.GarrilixId == 11);
                // Any first documentation type will do. Its local and server ids both go onto the
                // docu, in the same way as the order's ids.
                var type = (await db.GetDbTable<DocuType>()).First();
                var docus = ViewModelLocator.Resolve<DocuDataService>();
                var docu = new Docu { OrderId = order.Id, GarrilixOrderId = 11, DocuTypeId = type.Id, GarrilixDocuTypeId = type.GarrilixId, Subject = "Heizraum", Valid = true, Visible = true };
                await docus.SaveDocu(docu);
                // The address assign with EmailList set makes address 3 the documentation's mail
                // recipient. The mail test later expects it to be filled in by itself.
                await docus.SaveDocuAddressAssigns(docu, new[] { new DocuAddressAssignModel { GarrilixAddressId = 3, EmailList = true } }.ToList());
            });
            // HomeButton brings the app back to the main screen, which every caller starts from.
            device.Tap("HomeButton");
            return (device, host);
        }

        /// <summary>
        /// This is the dd.MM.yyyy form the mail subjects use; day 5 of month 3 becomes 05.03
        /// followed by the four-digit year.
        /// </summary>
        private static string Today => DateTime.Today.ToString("dd.MM.yyyy");

        /// <summary>
        /// Signs the proof or note open on screen. It opens the signature page, types the signer's
        /// name into the Name: field, draws a stroke so the pad is not empty, and saves. The
        /// signature image later appears on the server under Uploads/Signatures.
        /// </summary>
        private static void Sign(AndroidDevice device, string name)
        {
            device.Tap("SignBtn");
            device.Type("Name:", name);
            // The stroke is drawn on the device because it works on the pad of the top page. Its
            // three points rise and fall to make an inverted-V line.
            device.Run(() => SignaturePad.Forms.SignaturePadView.DrawStroke(device.TopPage, new Xamarin.Forms.Point(10, 60), new Xamarin.Forms.Point(70, 20), new Xamarin.Forms.Point(130, 60)));
            device.Tap("Speichern");
        }

        [Fact]
        public async Task PdfOfADocumentationAProofAndADeliveryNote_UnsentGoesUpFirst_MadeDownloadedOpened_ThenOffered_NoNewOneWithoutConnection()
        {
            var (device, host) = await StartWithDocumentsAsync();
            await using var _ = host;
            // The app stores the PDFs in its files folder under client 1 and order number 24017,
            // inside the device folder that AppHost.StartOnMainScreenAsync sets up.
            string files = Path.Combine(host.Folder, "device", "files", "1", "24017");

            device.Tap("Aktionen");
            device.Tap("Dokumentation");
            device.Tap("1 Heizraum");
            // Showing the documentation first pushes the unsent docu and then opens its PDF. The
            // regex accepts any six digits in the file name.
            Assert.Matches(@"Geöffnet: .*/1/24017/Documentations/1/DO_\d{6}_24017_1_1\.pdf", device.Tap("Dokumentation anzeigen"));
            // Exactly one Docu row on the connector shows that the docu went up once and not
            // twice.
            Assert.Single(host.Store.Rows("Docu"));

            device.Back();
            device.Tap("Aktionen");
            device.Tap("Regieberichte");
            device.Tap("Wartung Therme");
            Sign(device, "Eva Huber");
            // Signing returns to the list, so the proof is tapped again before printing.
            device.Tap("Wartung Therme");
            Assert.Contains("Geöffnet: " + Path.Combine(files, "ProofsOfPerformance", "RB1001.pdf"), device.Tap("PrintBtn"));
            // The uploaded signature file name carries the client (1) and document 1001.
            Assert.True(File.Exists(Path.Combine(host.Folder, "server", "Uploads", "Signatures", "PP_1_1001_Signature.jpg")));

            device.Tap("HomeButton");
            device.Tap("Aktionen");
            device.Tap("Lieferscheine");
            device.Tap("Lieferscheine (1)");
            device.Tap("LS1001");
            Sign(device, "Eva Huber");
            device.Tap("Lieferscheine (1)");
            device.Tap("LS1001");
            string pdf = Path.Combine(files, "DeliveryNotes", "Lieferschein_LS1001.pdf");
            Assert.Contains("Geöffnet: " + pdf, device.Tap("PrintBtn"));
            Assert.True(File.Exists(Path.Combine(host.Folder, "server", "Uploads", "Signatures", "DN_1_1001_Signature.jpg")));
            // A real PDF begins with the %PDF marker, so this rules out an empty file or an error
            // text.
            Assert.StartsWith("%PDF", File.ReadAllText(pdf));
            // Each PDF that is made writes one activity, and they are listed in the order the PDFs
            // were made.
            Assert.Equal(new[] { "Dokumentation 1 - PDF erstellt", "Regiebericht RB1001 - PDF erstellt", "Lieferschein LS1001 - PDF erstellt" },
                device.Platform.Run(() => ViewModelLocator.Resolve<IDbService>().GetDbTable<Activity>()).Select(a => a.Subject));

            device.Tap("LS1001");
            device.Tap("PrintBtn");
            // A second print finds the existing file and asks what to do. Showing it opens the
            // same path again.
            Assert.Contains("Geöffnet: " + pdf, device.Answer("bestehenden Lieferschein anzeigen"));
            // With the connector stopped, the app is offline for the next attempt.
            await host.Server.StopAsync();
            device.Tap("LS1001");
            device.Tap("PrintBtn");
            var screen = device.Answer("Lieferschein neu erstellen");
            Assert.Contains("Lieferschein kann im Offline-Modus nicht erstellt werden.", screen);
            // Asking for a new note offline shows the offline message, and nothing is opened.
            Assert.DoesNotContain("Geöffnet", screen);
            device.Answer("OK");
        }

        /// <summary>
        /// The proof's mail overlay: a checked contact that the search hides still goes into the mail, a shorter search
        /// finds again, an order member's contact stays when the search is cleared, and a proof without a customer starts
        /// its mail with no recipient left from another proof.
        /// </summary>
        [Fact]
        public async Task Rules_ProofMailOverlay_HiddenCheckedContactsAreSent_TheSearchFindsAgain_MembersStay_NoRecipientsFromAnotherProof()
        {
            var (device, host) = await StartWithDocumentsAsync();
            await using var _ = host;
            // an order member who is no contact person of the customer, and a proof without a customer
            host.Store.AddRow("Addresses", new JsonObject { ["Id"] = 4, ["ClientId"] = 1, ["Name1"] = "Planungsbüro Berger", ["IsMember"] = true, ["Valid"] = true, ["Visible"] = true });
            host.Store.AddRow("AddressComObjects", new JsonObject { ["Id"] = 4, ["ClientId"] = 1, ["AddressId"] = 4, ["ComTypeId"] = 5, ["Value"] = "berger@planung.example", ["Sort"] = 1 });
            // This order-member assign, with EmailList and Member set, ties address 4 to order 11.
            // So its e-mail is offered in the proof's overlay even though it is no contact of the
            // customer.
            host.Store.AddRow("DocumentOrderMemberAssign", new JsonObject { ["ClientId"] = 1, ["OrderId"] = 11, ["AddressId"] = 4, ["MemberTypeId"] = 1, ["EmailList"] = true, ["Member"] = true });
            // The sync brings the new rows down and also drops the licences, which is why they are
            // added again right after.
            device.Tap("SyncButton");
            AppHost.AddLicenses(device, SysLicenseEnum.ProofsOfPerformance);
            device.Run(async () =>
            {
                var order = (await ViewModelLocator.Resolve<IDbService>().GetDbTable<Order>()).First(o => o.GarrilixId == 11);
                // RB1002 has no DebitorId or Name1; it is the proof without a customer that the
                // last steps open.
                await ViewModelLocator.Resolve<ProofOfPerformanceDataService>().InsertProofOfPerformanceAsync(new ProofOfPerformanceModel
                {
                    ClientId = 1, DocumentNumber = "RB1002", OrderId = order.Id, GarrilixOrderId = 11, Subject = "Kontrolle", Date = DateTime.Today, Valid = true, Visible = true
                });
            });
            device.Tap("Aktionen");
            device.Tap("Regieberichte");
            device.Tap("Wartung Therme");
            device.Tap("MailBtn");
            device.Type("Email an...", "office");
            device.Tap("Alle");
            // After searching office and checking everything with Alle, the search officex hides
            // the checked contact.
            Assert.DoesNotContain("office@baeckerei-huber.example", device.Type("Email an...", "officex"));
            // Going back to the shorter search office must show the contact again, still checked
            // ([x]).
            Assert.Contains("office@baeckerei-huber.example\n[x]", device.Type("Email an...", "office").Replace("\r", ""));
            device.Type("Email an...", "eva");
            // While the search shows other contacts, the recipient button still counts one and
            // lists the hidden checked address.
            Assert.Contains("An\n[office@baeckerei-huber.example]\n[✕]", device.Tap("1 Empfänger").Replace("\r", ""));

            device.Back();
            device.Tap("Wartung Therme");
            device.Tap("MailBtn");
            device.Type("Email an...", "eva");
            // Clearing the search must show the order member's address again.
            Assert.Contains("berger@planung.example", device.Type("Email an...", ""));
            device.Tap("Alle");
            device.Tap("CloseOverlayButton");
            device.Tap("Kontrolle");
            // The proof without a customer must open its mail with no recipient chip ([✕]) left
            // over from the proof before it.
            Assert.DoesNotContain("[✕]", device.Tap("MailBtn"));
        }

        [Fact]
        public async Task MailOfADeliveryNoteADocumentationAndAProof_FromTheTemplatesToCustomerAndMembers_NoneWithoutRecipient_SentWithItsActivity()
        {
            var (device, host) = await StartWithDocumentsAsync();
            await using var _ = host;

            device.Tap("Aktionen");
            device.Tap("Lieferscheine");
            device.Tap("Lieferscheine (1)");
            device.Tap("LS1001");
            var screen = device.Tap("MailBtn");
            foreach (var text in new[] { "service@muster-haustechnik.example", "Eingabe: Lieferschein LS1001 vom " + Today, "Lieferschein_LS1001.pdf",
                "anbei erhalten Sie Lieferschein LS1001.<br/><br/>Mit freundlichen Grüßen<br/>Max Muster", "[office@baeckerei-huber.example]", "[eva.huber@baeckerei-huber.example]" })
                Assert.Contains(text, screen);
            // No recipient is checked yet, so sending is refused with a dialog that OK closes.
            Assert.Contains("Empfängeradresse muss eingegeben werden.", device.Tap("Senden"));
            device.Answer("OK");
            device.Tap("office@baeckerei-huber.example");
            Assert.Contains("Materialerfassung", device.Tap("Senden"));

            device.Tap("HomeButton");
            device.Tap("Aktionen");
            device.Tap("Dokumentation");
            device.Tap("1 Heizraum");
            screen = device.Tap("Senden an Email Empfänger");
            // The documentation's mail gets its recipient from the EmailList member that was
            // assigned when the documents were set up.
            Assert.Contains("An\n[eva.huber@baeckerei-huber.example]", screen.Replace("\r", ""));
            Assert.Matches("Eingabe: Baustellenbericht DO_\\d{6}_24017_1_1 vom " + Today, screen);
            device.Tap("Senden");

            device.Back();
            device.Tap("HomeButton");
            device.Tap("Aktionen");
            device.Tap("Regieberichte");
            device.Tap("Wartung Therme");
            device.Tap("MailBtn");
            device.Tap("Alle");
            // Alle checks both customer contacts, so the recipient button reads 2 Empfänger.
            Assert.Contains("Eingabe: Regiebericht RB1001 vom " + Today, device.Tap("2 Empfänger"));
            device.Tap("Senden");

            // the activity of a sent e-mail goes up with the next push
            device.Tap("HomeButton");
            device.Tap("SyncButton");
            // The three mails arrive in the order they were sent. Their BaseDocumentType values
            // are 1 for the note, 3 for the documentation and 2 for the proof, whose two
            // recipients are joined with a semicolon.
            Assert.Equal(new[] { ("office@baeckerei-huber.example", 1), ("eva.huber@baeckerei-huber.example", 3), ("eva.huber@baeckerei-huber.example; office@baeckerei-huber.example", 2) },
                host.Store.Rows("Email").Select(r => (ConnectorStore.Str(r["Recipient"]), ConnectorStore.Int(r["BaseDocumentType"]))));
            Assert.Equal(3, host.Store.Rows("Activities", r => ConnectorStore.Str(r["Subject"]).StartsWith("E-Mail gesendet")).Count);
            // An empty TransferStack means that every queued entry was pushed.
            Assert.Empty(device.Platform.Run(() => ViewModelLocator.Resolve<IDbService>().GetDbTable<TransferStack>()));
            // the server ids reach the local rows
            Assert.All(device.Platform.Run(() => ViewModelLocator.Resolve<IDbService>().GetDbTable<Activity>()), a => Assert.True(a.GarrilixId > 0));
            Assert.NotEmpty(device.Platform.Run(() => ViewModelLocator.Resolve<IDbService>().GetDbTable<StaffLocalSetting>()));
            // After the push, every local setting must carry a server id, just like the
            // activities.
            Assert.All(device.Platform.Run(() => ViewModelLocator.Resolve<IDbService>().GetDbTable<StaffLocalSetting>()), s => Assert.True(s.GarrilixId > 0));
        }

        /// <summary>
        /// A queued PDF of a delivery note runs after the note itself in the same push; a PDF over 5,000,000 bytes (here
        /// through a large signature) goes into the mail as a download link; the templates' placeholders are filled.
        /// </summary>
        [Fact]
        public async Task Rules_QueuedPdfRunsLast_ALargePdfGoesAsLink_PlaceholdersFilled()
        {
            // Only the app's services run here, with no device screens.
            await using var host = await AppHost.StartAsync();
            host.Store.Upsert("MobileSettingProfileSettings", new JsonObject { ["Id"] = 13, ["Value"] = "[DocumentType-Subject] [DocumentNumber] vom [DocumentDate]" });
            // These two settings replace the subject and body templates with every placeholder.
            // The last assertions check that each placeholder has been filled in.
            host.Store.Upsert("MobileSettingProfileSettings", new JsonObject { ["Id"] = 16, ["Value"] = "[OrderNumber] [OrderSubject], [OrderName1]: [DownloadLink] ([StaffName])" });
            var db = AppHost.Get<IDbService>();
            // Pulls the common data, so that order 11, customer 1 and the settings exist locally.
            await AppHost.Get<SyncDataService>().SyncGetData(App.garrilixStaffId, SyncType.SyncCommon, true, true);
            (App.activeOrderId, App.activeOrderNumber, App.staffName) = ("11", "24017", "Max Muster");
            var order = (await db.GetDbTable<Order>()).First(o => o.GarrilixId == 11);

            // the PDF's queue entry lies ahead of its (first) delivery note's
            await db.InsertDbEntry(new TransferStack { Type = TransferStackType.CreatePdfToDelNote, ObjectId = 1, ClientId = 1, GarrilixStaffId = 1, InDate = DateTime.Now });
            // The PDF's queue entry was inserted before this call, which queues the note's own
            // entry, so the push must still run the PDF last. The returned local id goes into the
            // signature's file name.
            int id = await AppHost.Get<DeliveryNoteDataService>().InsertDeliveryNoteAsync(new DeliveryNoteModel { ClientId = 1, OrderId = order.Id, GarrilixOrderId = 11, DebitorId = 1, Name1 = "Bäckerei Huber", Date = DateTime.Today, Valid = true, Visible = true });
            string folder = Path.Combine(Xamarin.Forms.DependencyService.Get<NortaTro.Helpers.IFileHelper>().GetLocalPath(), "1", "24017", "DeliveryNotes");
            Directory.CreateDirectory(folder);
            // A 1600 by 1600 image of random pixels holds 1600·1600·4 = 10,240,000 bytes of data
            // that barely compresses. This pushes the PDF over 5,000,000 bytes, and seed 7 keeps
            // the image the same on every run.
            using (var noise = new SKBitmap(1600, 1600))
            {
                var random = new Random(7);
                var pixels = new byte[1600 * 1600 * 4];
                random.NextBytes(pixels);
                System.Runtime.InteropServices.Marshal.Copy(pixels, 0, noise.GetPixels(), pixels.Length);
                // The name uses the local id with a local prefix; the server copy checked below
                // carries 1001 instead.
                using var file = File.Create(Path.Combine(folder, $"DN_local_1_{id}_Signature.jpg"));
                noise.Encode(file, SKEncodedImageFormat.Png, 100);
            }

            await AppHost.Get<SyncDataService>().SyncToGarrilixMobile();
            // Only the activity insert is left, so the PDF entry ran after the note in the same
            // push.
            Assert.Equal(new[] { TransferStackType.InsertActivity }, (await db.GetDbTable<TransferStack>()).Select(t => t.Type));
            Assert.True(new FileInfo(Path.Combine(folder, "Lieferschein_LS1001.pdf")).Length > 5000000);
            Assert.True(File.Exists(Path.Combine(host.Folder, "server", "Uploads", "Signatures", "DN_1_1001_Signature.jpg")));

            var mail = AppHost.Get<NewEmailViewModel>();
            // After the push, BaseDocumentId 1001 refers to the note by its server id.
            await mail.InitializeAsync(new EmailModel { BaseDocumentType = BaseDocumentType.DeliveryNote, BaseDocumentId = 1001, AddressId = 1 });
            // The large PDF is not attached; instead, the body carries its download link under
            // /Content/Reports.
            Assert.False(mail.AttachmentTextIsVisible);
            Assert.Equal("Lieferschein LS1001 vom " + Today, mail.NewEmail.Subject);
            Assert.Equal($"24017 Heizungswartung, Bäckerei Huber: {host.Url}/Content/Reports/1/Lieferschein_LS1001.pdf (Max Muster)<br/><br/>Mit freundlichen Grüßen<br/>Max Muster", mail.NewEmail.Body);
        }
    }
}
