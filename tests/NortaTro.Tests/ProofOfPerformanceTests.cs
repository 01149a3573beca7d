/*
 * Drives the proof-of-performance screens end to end by tapping and typing on the device through
 * visible texts and element names. It then checks both what the screen shows and the rows that
 * reached the host's store or the device database. Each test enters through StartOnProofsAsync and
 * keeps the host until the test ends. The first test creates, signs and locks a proof and builds
 * documentation from it. The second restarts the device on the same data folder and checks that
 * checklist answers are held once. The third covers how positions are taken over, edited, removed
 * and offered again.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using NortaTro.Data.Entities;
using NortaTro.Device;
using NortaTro.Enums;
using NortaTro.Services.Database;
using NortaTro.ViewModels.Base;
using NortaTro.Views;
using SignaturePad.Forms;
using Xamarin.Forms;
using Xunit;

namespace NortaTro.Tests
{
    /// <summary>
    /// Proofs of performance on the device stand-in with the real head against the
    /// connector stand-in, behind the licence rows the test adds.
    /// </summary>
    [Collection("app")]
    public class ProofOfPerformanceTests
    {
        /// <summary>
        /// The main screen with order 24017 active and the proofs of performance licensed, on the
        /// list of proofs.
        /// </summary>
        private static async Task<(AndroidDevice Device, AppHost Host)> StartOnProofsAsync()
        {
            // The order is made active before the actions are opened, so the proofs listed belong
            // to order 24017; the signature file path checked in the first test relies on that
            // order number.
            var (device, host) = await AppHost.StartOnMainScreenAsync();
            device.Tap("Aufträge");
            device.Tap("24017");
            device.Answer("als aktiven Auftrag setzen");
            // The licence row is added before the actions menu is opened, so the Regieberichte
            // entry is looked up with the licence already in place.
            AppHost.AddLicenses(device, SysLicenseEnum.ProofsOfPerformance);
            device.Tap("Aktionen");
            device.Tap("Regieberichte");
            // Every test starts from the proof list, so a failure here points at navigation rather
            // than at the behaviour under test.
            Assert.IsType<ProofOfPerformanceView>(device.TopPage);
            return (device, host);
        }

        /// <summary>
        /// Draws one three-point stroke on the signature pad of the current page, inside
        /// device.Run; the points rise and fall, so the pad holds a stroke and not an empty
        /// signature.
        /// </summary>
        private static void Sign(AndroidDevice device) =>
            device.Run(() => SignaturePadView.DrawStroke(device.TopPage, new Point(10, 60), new Point(40, 20), new Point(70, 60)));

        [Fact]
        public async Task NewProofWithTextsPositionsChecklistsIsSavedAndSent_SignedItIsLocked_DocumentationFromIt()
        {
            var (device, host) = await StartOnProofsAsync();
            // await using disposes the host when the test ends, also when an assertion fails
            // first.
            await using var _ = host;
            // a time-only field in the checklist
            host.Store.AddRow("ChecklistFields", new JsonObject { ["Id"] = 7, ["ClientId"] = 1, ["ChecklistId"] = 1, ["Name"] = "Uhrzeit Messung", ["Type"] = 5, ["Sort"] = 4, ["Valid"] = true, ["Deleted"] = false });
            // The new checklist row exists only in the host's store until the device syncs, which
            // is why home and sync are tapped next.
            device.Tap("HomeButton");
            device.Tap("SyncButton");
            // The licence is added again after the sync, so the proofs entry stays reachable
            // whatever the sync wrote to the licence rows.
            AppHost.AddLicenses(device, SysLicenseEnum.ProofsOfPerformance);
            device.Tap("Aktionen");
            // A count of 0 shows the order has no proof yet, so the later count of 1 can only come
            // from this test.
            Assert.Contains("Regieberichte (0)", device.Tap("Regieberichte"));

            var screen = device.Tap("neuer Regiebericht");
            Assert.Contains("Neuer Regiebericht", screen);
            // The Zusatz tab must be offered on a new proof, because the free checklist answers
            // and the checklist signature are entered through it below.
            Assert.Contains("[Zusatz]", screen);

            device.Tap("Texte");
            // This header text is what the stored proof's HeaderText is compared against after
            // saving.
            device.Type("PoPHeaderEditor", "Arbeiten laut Auftrag");

            device.Tap("Positionen");
            device.Tap("offene Positionen");
            device.Tap("Alle");
            screen = device.Tap("\uf067");
            Assert.Contains("Wartung Gastherme pauschal", screen);

            device.Tap("Sonstiges");
            device.Tap("Wartungsprotokoll Therme");
            device.Type("CO-Wert", "12");
            device.Type("Bemerkung", "Therme gereinigt");
            // The time-only field added to the store above is filled with 07:45, and that exact
            // text is expected back as a stored answer.
            device.Type("Uhrzeit Messung", "07:45");

            device.Tap("Zusatz");
            device.Web("checklist://value?field=5&value=alles bestens");
            device.Web("checklist://signature?field=6");
            Sign(device);
            device.Tap("Speichern");

            // The second Speichern saves the proof itself and returns to the list, whose title
            // count goes from 0 to 1.
            screen = device.Tap("Speichern");
            Assert.Contains("Regieberichte (1)", screen);
            // Searching narrows the list: a term that matches nothing gives 0, and the lowercase
            // term "heizung" finds the new proof again.
            Assert.Contains("Regieberichte (0)", device.Type("Suche...", "sonnenhang"));
            Assert.Contains("Regieberichte (1)", device.Type("Suche...", "heizung"));
            // Exactly one proof row in the store shows the save was sent and not only written
            // locally.
            var proof = Assert.Single(host.Store.Rows("ProofOfPerformances"));
            Assert.Equal("Arbeiten laut Auftrag", (string)proof["HeaderText"]);
            Assert.NotEmpty(host.Store.Rows("ProofOfPerformancePos"));
            var answers = host.Store.Rows("ProofOfPerformanceChecklistAssigns");
            Assert.Contains(answers, a => (string)a["ValueCharacter"] == "12");
            Assert.Contains(answers, a => (string)a["ValueCharacter"] == "Therme gereinigt");
            Assert.Contains(answers, a => (string)a["ValueCharacter"] == "alles bestens");
            Assert.Contains(answers, a => (string)a["ValueCharacter"] == "07:45");
            // The checklist signature is kept as binary with the type image/png, unlike the
            // proof's own signature file checked below.
            Assert.Contains(answers, a => a["ValueBinary"] != null && (string)a["ValueBinaryType"] == "image/png");

            device.Tap("Heizungswartung");
            device.Tap("SignBtn");
            device.Type("Name:", "Eva Huber");
            Sign(device);
            device.Tap("Speichern");
            Assert.IsType<ProofOfPerformanceView>(device.TopPage);
            // The proof's signature is searched for by file name in all subfolders of the data
            // folder, and exactly one file may match.
            var signature = Assert.Single(Directory.GetFiles(device.DataFolder, "PP_local_1_*_Signature.jpg", SearchOption.AllDirectories));
            Assert.EndsWith(Path.Combine("1", "24017", "ProofsOfPerformance", Path.GetFileName(signature)), signature);
            // The leading bytes of the file are compared, so the content is checked as well as the
            // .jpg name.
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, File.ReadAllBytes(signature).Take(2));
            // The proof is read back from the device database on the platform thread to see the
            // signed flag and signatory the view model stored.
            var signed = device.Platform.Run(async () => (await ViewModelLocator.Resolve<IDbService>().GetDbTable<ProofOfPerformance>()).Single());
            Assert.True(signed.IsSigned);
            Assert.Equal("Eva Huber", signed.Signatory);

            device.Tap("Heizungswartung");
            device.Tap("EditBtn");
            // Editing a signed proof shows the lock message instead of opening the editor.
            Assert.Contains("Regiebericht ist bereits abgeschlossen und kann nicht mehr bearbeitet werden.", device.Screen());
            // documentation from the proof needs the documentation licence beside the profile's setting
            Assert.DoesNotContain("CreateDocuFromPopBtn", device.Answer("OK"));
            AppHost.AddLicenses(device, SysLicenseEnum.Documentation);
            // Leaving twice and reopening the list rebuilds the proof's screen after the
            // documentation licence is added, so the button can now appear.
            device.Back();
            device.Back();
            device.Tap("Aktionen");
            device.Tap("Regieberichte");
            Assert.Contains("[CreateDocuFromPopBtn]", device.Tap("Heizungswartung"));
            device.Tap("CreateDocuFromPopBtn");
            Assert.IsType<EditDocuView>(device.TopPage);
        }

        [Fact]
        public async Task AnswersSavedBeforeARestart_AreHeldOnceAfterTheSyncs_TheNumberIsTheDevices()
        {
            var (device, host) = await StartOnProofsAsync();
            await using var _ = host;
            device.Tap("neuer Regiebericht");
            device.Tap("Positionen");
            device.Tap("offene Positionen");
            device.Tap("Alle");
            device.Tap("\uf067");
            device.Tap("Sonstiges");
            device.Tap("Wartungsprotokoll Therme");
            device.Type("CO-Wert", "8");
            device.Type("Bemerkung", "Keller feucht");
            device.Tap("Speichern");
            var proof = device.Platform.Run(() => ViewModelLocator.Resolve<IDbService>().GetDbTable<ProofOfPerformance>()).Single();
            // The store's document number matches the one the device assigned, so the number sent
            // up is the device's.
            Assert.Equal(proof.DocumentNumber, (string)host.Store.Rows("ProofOfPerformances").Single()["DocumentNumber"]);

            // A new device on the same data folder restarts the app with the same database and
            // files.
            var restarted = AndroidDevice.Start(typeof(NortaTro.Droid.MainActivity).Assembly, device.DataFolder);
            restarted.Tap("SyncButton");
            // Two syncs in a row check that neither pull brings the answers back a second time.
            restarted.Tap("SyncButton");
            var answers = restarted.Platform.Run(() => ViewModelLocator.Resolve<IDbService>().GetDbTable<ProofOfPerformanceChecklistAssign>());
            // Four distinct server ids among four local rows means no answer was pulled back as a
            // copy, and four store rows means none was sent twice.
            Assert.Equal(4, answers.Select(a => a.GarrilixId).Distinct().Count());
            Assert.Equal(4, answers.Count);
            Assert.Equal(4, host.Store.Rows("ProofOfPerformanceChecklistAssigns").Count);
        }

        [Fact]
        public async Task Rules_APositionIsTakenOverOnce_ItsBookingIsEditedOnTheWagesPage_OpenAgainWhenRemoved_ASignedProofShowsItsSignature()
        {
            var (device, host) = await StartOnProofsAsync();
            await using var _ = host;
            // a delivery note position and an extra-effort booking of the order, as a sync brings them
            device.Platform.Run(async () =>
            {
                var db = ViewModelLocator.Resolve<IDbService>();
                var note = await db.InsertDbEntry(new DeliveryNote { ClientId = 1, DocumentNumber = "LS1", GarrilixOrderId = 11, Valid = true, Visible = true });
                await db.InsertDbEntry(new DeliveryNotePos { ClientId = 1, HeaderId = note.Id, GarrilixOrderId = 11, Description = "Dichtung 1/2 Zoll", Amount = 3, Unit = "Stk", Valid = true, Visible = true });
                // The booking runs from 8:00 to 9:30, matching its amount of 1.5 hours, and
                // AfterEffort makes it show under the extra-effort filter.
                await db.InsertDbEntry(new Wage { ClientId = 1, GarrilixStaffId = 1, GarrilixOrderId = 11, Date = DateTime.Today, TimeFrom = TimeSpan.FromHours(8), TimeTo = TimeSpan.FromHours(9.5), TimeFromDate = DateTime.Today, TimeToDate = DateTime.Today, Amount = 1.5m, Description = "Fehlersuche", AfterEffort = true, Valid = true, Visible = true });
                return 0;
            });

            device.Tap("neuer Regiebericht");
            device.Tap("Positionen");
            var screen = device.Tap("offene Positionen");
            Assert.Contains("Dichtung 1/2 Zoll", screen);
            Assert.Contains("Wartung Gastherme pauschal", screen);
            // The extra-effort filter lists only bookings of that kind, so the delivery note
            // position drops out.
            screen = device.Tap("onlyWagesAfterEffort");
            Assert.Contains("Fehlersuche | Max Muster", screen);
            Assert.DoesNotContain("Dichtung", screen);
            device.Tap("Fehlersuche");
            device.Tap("\uf067");
            device.Tap("Fehlersuche");
            device.Tap("Buchung bearbeiten");
            // the position's booking, edited on the wages page, comes back with its order amount
            device.Type("Anzahl Auftrag", "2");
            // The booking edited on the wages page comes back on the proof with order amount 2
            // before its unit.
            Assert.Contains("1 | 2 | Std. | Fehlersuche | Max Muster", device.Tap("Speichern"));
            device.Tap("Speichern");

            device.Tap("neuer Regiebericht");
            device.Tap("Positionen");
            screen = device.Tap("offene Positionen");
            // A position taken over by a saved proof is not offered again as open, while the
            // untouched delivery note position still is.
            Assert.DoesNotContain("Fehlersuche", screen);
            Assert.Contains("Dichtung 1/2 Zoll", screen);
            // Leaving twice drops the new proof unsaved, which is why exactly one position row is
            // expected in the store below.
            device.Back();
            device.Back();

            device.Tap("Heizungswartung");
            device.Tap("EditBtn");
            device.Tap("Positionen");
            device.Tap("Fehlersuche");
            device.Tap("Löschen");
            device.Tap("Speichern");
            // Removing a position sends its row with Valid false instead of deleting it from the
            // store.
            Assert.False((bool)Assert.Single(host.Store.Rows("ProofOfPerformancePos"))["Valid"]);

            device.Tap("neuer Regiebericht");
            device.Tap("Positionen");
            // With its position marked invalid, the booking is offered as open again.
            Assert.Contains("Fehlersuche", device.Tap("offene Positionen"));
            device.Back();
            device.Back();

            device.Tap("Heizungswartung");
            device.Tap("SignBtn");
            Sign(device);
            device.Tap("Speichern");
            device.Tap("Heizungswartung");
            screen = device.Tap("SignBtn");
            // Reopening signing on a signed proof shows its signature with no pad to draw on and
            // no save button.
            Assert.DoesNotContain("Unterschriftsfeld", screen);
            Assert.DoesNotContain("[Speichern]", screen);
        }
    }
}
