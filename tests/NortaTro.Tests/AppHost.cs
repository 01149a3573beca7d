using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ConnectorServer;
using Microsoft.AspNetCore.Builder;
using NortaTro.Device;
using NortaTro.Helpers;
using NortaTro.Services.Database;
using NortaTro.ViewModels.Base;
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
            var host = new AppHost { Folder = Directory.CreateTempSubdirectory("nortatro").FullName };
            await host.StartServerAsync();
            return host;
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
