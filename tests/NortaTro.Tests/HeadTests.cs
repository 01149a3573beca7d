/*
 * Checks Android head implementations that the shared app fetches from the DependencyService:
 * image compression, the location permission request and the gallery picker. Picture builds test
 * JPEGs of random noise. The permission and gallery tests start only the server, then the Android
 * app from the head's assembly with its data in a device subfolder, so no login or main screen is
 * involved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using NortaTro.Device;
using NortaTro.Helpers;
using NortaTro.Models;
using NortaTro.Services.Settings;
using SkiaSharp;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace NortaTro.Tests
{
    /// <summary>
    /// The Android head's platform classes as the shared app gets them through the DependencyService.
    /// </summary>
    [Collection("app")]
    public class HeadTests
    {
        /// <summary>
        /// Writes a size×size JPEG of random colours at quality 100, named by its size. Seeding
        /// Random with size gives the same picture for the same size. The compression test relies
        /// on the 800 picture being larger than App.CompressionThreshold and the 100 one not.
        /// </summary>
        private static string Picture(string folder, int size)
        {
            var random = new Random(size);
            using var bitmap = new SKBitmap(size, size);
            for (int x = 0; x < size; x++)
                for (int y = 0; y < size; y++)
                    bitmap.SetPixel(x, y, new SKColor((byte)random.Next(256), (byte)random.Next(256), (byte)random.Next(256)));
            string path = Path.Combine(folder, size + ".jpg");
            using var data = bitmap.Encode(SKEncodedImageFormat.Jpeg, 100);
            File.WriteAllBytes(path, data.ToArray());
            return path;
        }

        [Fact]
        public async Task CompressImages_ShrinksAPictureAboveTheThreshold_AndLeavesASmallerOneAsCopied()
        {
            await using var host = await AppHost.StartAsync();
            var compress = DependencyService.Get<ICompressImages>();
            // Each pair is a side length and whether that picture should shrink.
            foreach (var (size, shrinks) in new[] { (800, true), (100, false) })
            {
                // as ImageCompressionService does: the copy first, then the platform's compression
                string picture = Picture(host.Folder, size), copy = picture + ".copy.jpg";
                File.Copy(picture, copy);
                await compress.CompressImage(picture, copy, App.CompressionThreshold, App.CompressionPct);

                // shrinks has to match both whether the original exceeds the threshold and whether
                // the copy got smaller. A decoded width still equal to size shows the file got
                // smaller without the picture being scaled.
                long before = new FileInfo(picture).Length, after = new FileInfo(copy).Length;
                Assert.Equal(shrinks, before > App.CompressionThreshold);
                Assert.Equal(shrinks, after < before);
                using var compressed = SKBitmap.Decode(copy);
                Assert.Equal(size, compressed.Width);
            }
        }

        [Fact]
        public async Task LocationPermission_IsOnlyAskedForOnRequest_AndTheAnswerSetsAllowGpsLocation()
        {
            await using var host = await AppHost.StartServerOnlyAsync();
            var device = AndroidDevice.Start(typeof(NortaTro.Droid.MainActivity).Assembly, Path.Combine(host.Folder, "device"));
            var permissions = DependencyService.Get<IPermissionService>();
            var statuses = new List<PermissionStatus>();

            // A request with false yields Denied and leaves allowGpsLocation off. With true it
            // yields Granted and turns it on. statuses keeps both answers in call order for the
            // final check.
            device.Run(async () => statuses.Add(await permissions.RequestLocationPermission(false)));
            Assert.False(App.allowGpsLocation);
            device.Run(async () => statuses.Add(await permissions.RequestLocationPermission(true)));
            Assert.True(App.allowGpsLocation);

            Assert.Equal(new[] { PermissionStatus.Denied, PermissionStatus.Granted }, statuses);
        }

        [Fact]
        public async Task OpenGallery_ThePickedPictureReachesTheAppThroughMainActivity()
        {
            await using var host = await AppHost.StartServerOnlyAsync();
            var device = AndroidDevice.Start(typeof(NortaTro.Droid.MainActivity).Assembly, Path.Combine(host.Folder, "device"));
            string picture = Picture(host.Folder, 10);
            List<ImageData> picked = null;
            device.Run(() =>
            {
                // The subscription has to be in place before OpenGallery, because the pick comes
                // back as an ImagesSelectedAndroid message sent by App.
                MessagingCenter.Subscribe<App, List<ImageData>>(this, "ImagesSelectedAndroid", (app, images) => picked = images);
                DependencyService.Get<IMediaService>().OpenGallery();
            });
            Assert.Contains("Auswahl offen: image/*", device.Screen());

            // SupplyPick answers the open picker with the picture and must report success.
            // Unsubscribing afterwards keeps this handler from catching later messages.
            device.Run(() => Assert.True(device.SupplyPick(picture)));
            device.Run(() => MessagingCenter.Unsubscribe<App, List<ImageData>>(this, "ImagesSelectedAndroid"));

            Assert.Equal(picture, Assert.Single(picked).Path);
        }
    }
}
