using System;
using System.IO;
using System.Threading.Tasks;
using NortaTro.Device;
using NortaTro.Enums;
using NortaTro.Services;
using NortaTro.ViewModels;
using NortaTro.ViewModels.Base;
using Xunit;
using Xunit.Abstractions;

namespace NortaTro.Tests
{
    [Collection("app")]
    public class BookingTests
    {
        private readonly ITestOutputHelper _out;
        public BookingTests(ITestOutputHelper output) { _out = output; }

        [Fact]
        public async Task Scratch()
        {
            var (device, host) = await AppHost.StartOnMainScreenAsync();
            await using var _ = host;
            AppHost.AddLicenses(device, SysLicenseEnum.WagesStaff, SysLicenseEnum.WagesOrder);
            _out.WriteLine(device.Screen());
            foreach (var step in (Environment.GetEnvironmentVariable("STEPS") ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                var p = step.Split('=', 2);
                string s = p[0] == "nfc" ? device.Nfc(p[1]) : p[0] == "hold" ? device.Hold(p[1]) : p[0] == "tap" ? device.Tap(p[1]) : p[0] == "answer" ? device.Answer(p[1]) : p[0] == "back" ? device.Back() : device.Type(p[0], p[1]);
                _out.WriteLine(">> " + step); _out.WriteLine(s);
            }
        }
    }
}
