using System;
using System.IO;
using System.Threading.Tasks;
using NortaTro.Services.ImageResizer;
using SkiaSharp;
using Xamarin.Forms;

[assembly: Dependency(typeof(NortaTro.Droid.ImageResizerService))]
namespace NortaTro.Droid
{
    /// <summary>
    /// Writes a picture larger than the threshold (in bytes) to the path as a JPEG with the given quality in percent.
    /// </summary>
    public class ImageResizerService : IImageResizerService
    {
        public string CompressImage(byte[] imageData, string path, int threshold, int compressionPct)
        {
            try
            {
                CompressImageAsync(imageData, path, threshold, compressionPct).GetAwaiter().GetResult();
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        public async Task CompressImageAsync(byte[] imageData, string path, int threshold, int compressionPct)
        {
            if (imageData.Length <= threshold)
            {
                return;
            }
            // Decoding and encoding a photo takes a while: off the UI thread.
            await Task.Run(() =>
            {
                using (var bitmap = SKBitmap.Decode(imageData) ?? throw new InvalidDataException("Keine Bilddatei: " + path))
                using (var data = bitmap.Encode(SKEncodedImageFormat.Jpeg, compressionPct))
                using (var target = File.Create(path))
                {
                    data.SaveTo(target);
                }
            });
        }
    }
}
