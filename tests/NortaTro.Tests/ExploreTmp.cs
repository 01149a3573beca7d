using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using NortaTro.Data.Entities;
using NortaTro.Enums;
using NortaTro.Services.Data;
using NortaTro.Services.Database;
using NortaTro.ViewModels;
using NortaTro.ViewModels.Base;
using Xamarin.Forms;
using Xunit;
using Xunit.Abstractions;

namespace NortaTro.Tests
{
    [Collection("app")]
    public class ExploreTmp
    {
        private readonly ITestOutputHelper _out;
        public ExploreTmp(ITestOutputHelper o) { _out = o; }

        [Fact]
        public async Task Explore()
        {
            var (device, host) = await AppHost.StartOnMainScreenAsync();
            await using var _ = host;
            AppHost.AddLicenses(device, SysLicenseEnum.Documentation);
            device.Run(async () =>
            {
                var main = (MainViewModel)((NavigationPage)Application.Current.MainPage).RootPage.BindingContext;
                var order = await ViewModelLocator.Resolve<GetOrderDataService>().GetOrderModelByGarrilixId(11);
                await main.SetActiveOrder(order);
            });
            _out.WriteLine(device.Tap("Aktionen"));
            string s = "";
            device.Run(async () => { try { new NortaTro.Views.DocuView(); } catch (Exception e) { _out.WriteLine("EXC " + e); } });
            try { s = device.Tap("Dokumentation"); } catch (Exception e) { s = e.Message + device.Screen(); }
            _out.WriteLine("---- DOCU\n" + s);
        }
    }
}
