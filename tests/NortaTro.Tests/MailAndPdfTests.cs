using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using NortaTro.Device;
using NortaTro.Enums;
using Xunit;
using Xunit.Abstractions;

namespace NortaTro.Tests
{
    /// <summary>
    /// Issue 15: PDF reports (J19) and e-mails (J18) of delivery notes, proofs of performance and
    /// documentation, on the device stand-in with the real head against the connector stand-in.
    /// </summary>
    [Collection("app")]
    public class MailAndPdfTests
    {
        private readonly ITestOutputHelper _out;
        public MailAndPdfTests(ITestOutputHelper output) { _out = output; }

        [Fact]
        public async Task J19_J18_DeliveryNote()
        {
            var (device, host) = await AppHost.StartOnMainScreenAsync();
            await using var _ = host;
            AppHost.AddLicenses(device, SysLicenseEnum.DeliveryNotes);
            device.Tap("Aufträge");
            device.Tap("24017");
            device.Answer("als aktiven Auftrag setzen");
            device.Tap("Aktionen");
            device.Tap("Lieferscheine");
            device.Tap("Lieferscheine (0)");
            device.Tap("neuer Lieferschein");
            device.Tap("Artikel");
            device.Tap("Kupferrohr 15 mm");
            device.Answer("3");
            device.Tap("\uF00C");
            _out.WriteLine(device.Tap("Speichern"));
            _out.WriteLine(device.Tap("LS1001"));
            _out.WriteLine(device.Tap("PrintBtn"));
            _out.WriteLine(device.Tap("LS1001"));
            _out.WriteLine(device.Tap("PrintBtn"));
            _out.WriteLine(device.Answer("bestehenden Lieferschein anzeigen"));
            _out.WriteLine(device.Tap("LS1001"));
            _out.WriteLine(device.Tap("MailBtn"));
            _out.WriteLine(device.Tap("Senden"));
            _out.WriteLine(device.Answer("OK"));
            _out.WriteLine(device.Tap("office@baeckerei-huber.example"));
            _out.WriteLine(device.Tap("Senden"));
            foreach (var t in new[] { "Email", "Activities" })
                foreach (var r in host.Store.Rows(t)) _out.WriteLine(t + ": " + r.ToJsonString());
            device.Tap("HomeButton");
            device.Run(async () =>
            {
                var db = NortaTro.ViewModels.Base.ViewModelLocator.Resolve<NortaTro.Services.Database.IDbService>();
                var docus = NortaTro.ViewModels.Base.ViewModelLocator.Resolve<NortaTro.Services.Data.DocuDataService>();
                var order = (await db.GetDbTable<NortaTro.Data.Entities.Order>()).First(o => o.GarrilixId == 11);
                var type = (await db.GetDbTable<NortaTro.Data.Entities.DocuType>()).First();
                var docu = new NortaTro.Data.Entities.Docu { OrderId = order.Id, GarrilixOrderId = order.GarrilixId, DocuTypeId = type.Id, GarrilixDocuTypeId = type.GarrilixId, Subject = "Heizraum", Valid = true, Visible = true, Created = DateTime.Now };
                await docus.SaveDocu(docu);
                await docus.SaveDocuAddressAssigns(docu, new[] { new NortaTro.Models.DocuAddressAssignModel { GarrilixAddressId = 3, EmailList = true } }.ToList());
            });
            AppHost.AddLicenses(device, SysLicenseEnum.Documentation);
            device.Tap("Aktionen");
            _out.WriteLine(device.Tap("Dokumentation"));
            _out.WriteLine(device.Tap("1 Heizraum"));
            _out.WriteLine(device.Tap("Dokumentation anzeigen"));
            _out.WriteLine(device.Tap("1 Heizraum"));
            _out.WriteLine(device.Tap("Senden an Email Empfänger"));
            _out.WriteLine(device.Tap("Senden"));
            foreach (var t in new[] { "Email", "Activities" })
                foreach (var r in host.Store.Rows(t)) _out.WriteLine(t + ": " + r.ToJsonString());
            foreach (var r in device.Platform.Run(() => NortaTro.ViewModels.Base.ViewModelLocator.Resolve<NortaTro.Services.Database.IDbService>().GetDbTable<NortaTro.Data.Entities.TransferStack>())) _out.WriteLine("stack " + r.Type);
        }
    }
}
