using System;
using System.Linq;
using System.Threading.Tasks;
using NortaTro.Enums;
using NortaTro.Views;
using Xamarin.Forms;
using Xunit;

namespace NortaTro.Tests
{
    /// <summary>
    /// Issue 9: the main screen and its tabs (J5, the lists of J6, J9, J11, J20, J21) on the device stand-in
    /// with the real head against the connector stand-in.
    /// </summary>
    [Collection("app")]
    public class MainScreenTests
    {
        [Fact]
        public async Task J5_MainScreen_InfoPanel_SyncUpload_LogoutAndLoginAgain_StoredLoginStart()
        {
            var (device, host) = await AppHost.StartOnMainScreenAsync();
            await using var _ = host;

            var screen = device.Screen();
            Assert.Contains("[Übersicht]", screen);
            Assert.Contains("[Aktionen]", screen);
            Assert.Contains("[Dashboard]", screen);
            Assert.DoesNotContain("[Zeitkonto]", screen);

            AppHost.AddLicenses(device, SysLicenseEnum.WagesStaff);
            screen = device.Screen();
            Assert.Contains("[Zeitkonto]", screen);
            Assert.Contains("[Tagesbeginn]", screen);

            device.Tap("Tagesbeginn");
            Assert.Contains("Pause starten", device.Screen());
            Assert.Empty(host.Store.Rows("Wages"));

            screen = device.Tap("CenterButtonImage");
            Assert.Contains("Monteure", screen);
            Assert.Contains("keine Sync. seit Programmstart", screen);
            Assert.Contains("1.0.0.0", screen);

            screen = device.Tap("SyncButton");
            Assert.Single(host.Store.Rows("Wages"));
            Assert.DoesNotContain("keine Sync. seit Programmstart", screen);
            Assert.Contains(DateTime.Now.ToString("dd.MM.yyyy"), screen);

            device.Tap("Abmelden");
            screen = device.Answer("Ja");
            Assert.Contains("[Anmelden]", screen);
            device.Type("Benutzername", "mmuster");
            device.Type("PasswordEntry", "geheim");
            Assert.IsType<MainView>(device.TopPage);

            var restarted = NortaTro.Device.AndroidDevice.Start(typeof(NortaTro.Droid.MainActivity).Assembly, device.DataFolder);
            Assert.IsType<MainView>(restarted.TopPage);
            Assert.Contains("[Aktionen]", restarted.Screen());
        }
    }
}
