using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ConnectorServer;
using Microsoft.AspNetCore.Builder;
using NortaTro.Data.Entities;
using NortaTro.Device;
using NortaTro.Enums;
using NortaTro.Helpers;
using NortaTro.Services.Database;
using NortaTro.ViewModels;
using NortaTro.ViewModels.Base;
using NortaTro.Views;
using Xamarin.Forms;
using Xunit;

namespace NortaTro.Tests
{
    [CollectionDefinition("app")]
    public class AppCollection
    {
    }

    /// <summary>
    /// The app as it runs after a login: the headless device, App with its properties, the
    /// services from the locator, a fresh database, and a fresh connector stand-in on loopback.
    /// </summary>
    public sealed class AppHost : IAsyncDisposable
    {
        private static HeadlessPlatform _platform;

        public WebApplication Server { get; private set; }
        public ConnectorStore Store => Connector.StoreOf(Server);
        public string Url { get; private set; }
        public string Folder { get; private set; }

        public static async Task<AppHost> StartAsync(int garrilixStaffId = 1, string password = "geheim")
        {
            var host = new AppHost { Folder = Directory.CreateTempSubdirectory("nortatro").FullName };
            _platform ??= HeadlessPlatform.Init(Path.Combine(host.Folder, "device"));
            _platform.Install();
            Application.Current = new App();
            // The app's files, as on the device: the head's FileHelper in the local application data folder.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateDirectory(Path.Combine(host.Folder, "files")).FullName);
            DependencyService.RegisterSingleton<IFileHelper>(new NortaTro.Droid.FileHelper());

            await host.StartServerAsync();

            Application.Current.Properties.Clear();
            Application.Current.Properties["kplusconnectorurl"] = host.Url;
            foreach (var key in new[] { "enable_Logging", "enable_LoggingInfo", "enable_LoggingDebug" })
                Application.Current.Properties[key] = Environment.GetEnvironmentVariable("NORTATRO_TEST_LOG") ?? "False";
            App.InitializeProperties();
            App.clientId = 1;
            App.garrilixStaffId = garrilixStaffId;
            App.staffLoginPassword = KPMCryptography.Cryptography.EncryptLoginPassword(password);
            App.SyncFromIsBusy = App.SyncToIsBusy = false;

            ViewModelLocator.RegisterDependencies();
            await ViewModelLocator.Resolve<IDbService>().InitializeDatabase(Path.Combine(host.Folder, "test.db3"));
            return host;
        }

        /// <summary>
        /// Only the connector stand-in, for a test that starts the app on the device itself.
        /// </summary>
        public static async Task<AppHost> StartServerOnlyAsync()
        {
            // A new app process: its first start, no offline mode.
            App.isFirstStart = true;
            NortaTro.Models.ConnectionState.SetManualOfflineMode(false);
            var host = new AppHost { Folder = Directory.CreateTempSubdirectory("nortatro").FullName };
            await host.StartServerAsync();
            return host;
        }

        /// <summary>
        /// The real head on a fresh device stand-in against a fresh in-process connector stand-in: the
        /// connector URL typed, mmuster / geheim logged in (with the first sync) until the main screen shows.
        /// </summary>
        public static async Task<(AndroidDevice Device, AppHost Host)> StartOnMainScreenAsync()
        {
            var host = await StartServerOnlyAsync();
            var device = AndroidDevice.Start(typeof(NortaTro.Droid.MainActivity).Assembly, Path.Combine(host.Folder, "device"));
            device.Type("baseUrl", host.Url);
            device.Type("Benutzername", "mmuster");
            device.Type("PasswordEntry", "geheim");
            if (!(device.TopPage is MainView))
                throw new InvalidOperationException("Der Hauptbildschirm kam nicht:\n" + device.Screen());
            return (device, host);
        }

        /// <summary>
        /// Adds a valid StaffLicense row (valid from yesterday for a year, with a server id as a sync would bring
        /// it) for each licence to the logged-in staff member's database, then re-reads the licences as the app
        /// does: LicenseDataService.InitializeLicenses through MainViewModel.LoadLicenses, which also reloads what
        /// they unlock on the main screen. The check itself stays in force and the connector's data gets no
        /// licence rows: a sync (the sync button, the sync timer, a login) sends these rows' ids, the connector
        /// answers that it holds none of them, and the app deletes them and re-reads its licences, so the
        /// licensed parts go away. A test that goes on with a licensed part after a sync calls this again.
        /// </summary>
        public static void AddLicenses(AndroidDevice device, params SysLicenseEnum[] licenses)
        {
            device.Platform.Run(async () =>
            {
                var db = ViewModelLocator.Resolve<IDbService>();
                var staff = await db.GetItemByGarrilixIdAsync<Staff>(App.garrilixStaffId);
                int garrilixId = (await db.GetDbTable<StaffLicense>()).Select(i => i.GarrilixId).DefaultIfEmpty(0).Max();
                foreach (var license in licenses)
                {
                    await db.InsertDbEntry(new StaffLicense
                    {
                        GarrilixId = ++garrilixId,
                        ClientId = App.clientId,
                        StaffId = staff.Id,
                        GarrilixStaffId = App.garrilixStaffId,
                        LicenseId = (int)license,
                        Valid = true,
                        ValidSince = DateTime.Today.AddDays(-1),
                        ValidUntil = DateTime.Today.AddYears(1),
                        Created = DateTime.Now,
                        ModTime = DateTime.Now
                    });
                }
                if ((Application.Current.MainPage as NavigationPage)?.RootPage?.BindingContext is MainViewModel mainViewModel)
                    await mainViewModel.LoadLicenses();
                return 0;
            });
            device.WaitIdle();
        }

        private async Task StartServerAsync()
        {
            Server = Connector.Build(new[] { "--urls", "http://127.0.0.1:0", "--data", Path.Combine(Folder, "server") });
            await Server.StartAsync();
            Url = Server.Urls.First();
        }

        public static T Get<T>() => ViewModelLocator.Resolve<T>();

        public async ValueTask DisposeAsync()
        {
            await Server.StopAsync();
        }
    }
}
