/*
 * These tests drive the app through AndroidDevice, started from the Droid assembly's MainActivity,
 * against a server started by AppHost, and dispose the host with await using at the end. They
 * check the server address screen, the login validation and first sync, and that a logout leads
 * back to the login on the next start.
 */
using System.IO;
using System.Threading.Tasks;
using NortaTro.Data.Entities;
using NortaTro.Device;
using NortaTro.Services.Database;
using Xamarin.Forms;
using Xunit;
using ZXing.Net.Mobile.Forms;

namespace NortaTro.Tests
{
    /// <summary>
    /// The connector address and the login: the app started on the device stand-in the way Android
    /// starts it, against the connector stand-in.
    /// </summary>
    [Collection("app")]
    public class StartTests
    {
        /// <summary>
        /// The device folder is derived from the host's folder, so two calls with the same host use
        /// the same path.
        /// </summary>
        private static AndroidDevice StartDevice(AppHost host) =>
            AndroidDevice.Start(typeof(NortaTro.Droid.MainActivity).Assembly, Path.Combine(host.Folder, "device"));

        [Fact]
        public async Task AFreshDeviceAsksForTheServer_RefusesAnUnreachableOne_AndTheScannedStandInLeadsToTheLogin()
        {
            await using var host = await AppHost.StartServerOnlyAsync();
            var device = StartDevice(host);
            Assert.Contains("Garrilix mobil Server:", device.Screen());

            Assert.Contains("Verbindung nicht erfolgreich", device.Type("baseUrl", "http://127.0.0.1:9"));
            device.Answer("OK");

            // the QR button: the camera permission is asked for and the scanner opens
            Assert.Contains("QR Code scannen", device.Tap("\uF029"));
            // The scan runs through device.Run and is given the host's URL directly; the cast
            // holds only if the scanner page is on top after the tap.
            device.Run(() => ((ZXingScannerPage)device.TopPage).Scan(host.Url));
            Assert.Contains(host.Url, device.Screen());

            var login = device.Tap("Verbindung herstellen");
            Assert.Contains("[Anmelden]", login);
            Assert.Contains("Muster Haustechnik GmbH", login);
            // The accepted address is kept in the application properties under kplusconnectorurl.
            Assert.Equal(host.Url, Application.Current.Properties["kplusconnectorurl"]);
        }

        [Fact]
        public async Task LoginChecksNameAndPassword_ThenRunsTheFirstSync()
        {
            await using var host = await AppHost.StartServerOnlyAsync();
            var device = StartDevice(host);
            device.Type("baseUrl", host.Url);

            Assert.Contains("Benutzername erforderlich!", device.Tap("Anmelden"));
            device.Type("Benutzername", "mmuster");
            Assert.Contains("Kennwort falsch", device.Type("PasswordEntry", "falsch"));

            // No tap follows, so the assertions below depend on typing the right password alone to
            // finish the login and the first sync.
            device.Type("PasswordEntry", "geheim");

            Assert.Equal("true", Application.Current.Properties["is_LoggedIn"]);
            Assert.Equal(1, App.garrilixStaffId);
            // The order count must equal the host store's Orders rows, so every order was synced.
            var orders = device.Platform.Run(() => ViewModels.Base.ViewModelLocator.Resolve<IDbService>().GetDbTable<Order>());
            Assert.Equal(host.Store.Rows("Orders").Count, orders.Count);
        }

        [Fact]
        public async Task AfterTheLogout_TheNextStartAsksForThePassword()
        {
            var (device, host) = await AppHost.StartOnMainScreenAsync();
            // Disposes the host at the end, since StartOnMainScreenAsync returns it inside a
            // tuple.
            await using var _ = host;
            device.Tap("CenterButtonImage");
            device.Tap("Abmelden");
            device.Answer("Ja");

            // The fresh device uses the same folder as the first one, so it reflects the logout.
            Assert.Contains("[Anmelden]", StartDevice(host).Screen());
        }
    }
}
