/*
 * Copies an image to a new path and then shrinks the copy through platform services, logging any
 * failure instead of throwing it. Android passes both paths to the ICompressImages dependency
 * along with the app-wide threshold and percentage. Other platforms first check the copy's size
 * and only read and compress it when it is larger than App.CompressionThreshold.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using NortaTro.Services.Data;
using System.Net.Mail;
using NortaTro.Enums;
using NortaTro.Helpers;
using NortaTro.ViewModels.Base;
using System.Runtime.CompilerServices;
using System.Net.Http.Headers;
using NortaTro.Data.Entities;
using Microsoft.Data.Sqlite;
using Polly;
using SQLite;
using NortaTro.Services.ImageResizer;

namespace NortaTro.Services.ImageCompression
{
    public class ImageCompressionService : IImageCompressionService
    {
        public ICompressImages _compressImages;
        public IImageResizerService _imageResizerService;
        public ImageCompressionService()
        {
            // Both collaborators come from the Xamarin.Forms DependencyService, so each platform
            // project must register its own implementation or these fields stay null.
            _compressImages = DependencyService.Get<NortaTro.Helpers.ICompressImages>();
            _imageResizerService = DependencyService.Get<IImageResizerService>();
        }
        #region SaveCompressedImages
        public async Task SaveCompressedImage(string oldPath, string newPath, LogService logService)
        {
            try
            {
                // Copy the file and overwrite if it exists
                File.Copy(oldPath, newPath, true);

                // The copy runs first so that every later step can work on newPath; this check
                // only logs an error when the copy left no file there.
                if (File.Exists(newPath))
                {
                    if (Device.RuntimePlatform == "Android")
                    {
                        await _compressImages.CompressImage(oldPath, newPath, App.CompressionThreshold, App.CompressionPct);
                    }
                    else
                    {
                        FileInfo fileInfo = new FileInfo(newPath);
                        long fileSize = fileInfo.Length;

                        // Files at or below the threshold stay plain copies; for example, with a
                        // threshold of 500000 bytes a 400000-byte copy is left unchanged.
                        if (fileSize > App.CompressionThreshold)
                        {
                            byte[] image;
                            int FileSize = (int)fileSize;
                            using (FileStream fs = File.Open(newPath, FileMode.Open))
                            {
                                BinaryReader br = new BinaryReader(fs);
                                image = br.ReadBytes(FileSize);
                            }

                            if (Device.RuntimePlatform == "iOS")
                            {
                                // The iOS resizer works synchronously and reports problems as a
                                // returned string, and any non-empty string is logged as an error.
                                // Other non-Android platforms use the awaited variant instead.
                                var result = _imageResizerService.CompressImage(image, newPath, App.CompressionThreshold, App.CompressionPct);
                                if (!string.IsNullOrEmpty(result))
                                {
                                    await logService.WriteLogAsync(result, null, LogLevel.Error);
                                }
                            }
                            else
                            {
                                await _imageResizerService.CompressImageAsync(image, newPath, App.CompressionThreshold, App.CompressionPct);
                            }
                        }
                    }
                }
                else
                {
                    await logService.WriteLogAsync("File.Exists(newPath) == false", $"newPath = {newPath}", LogLevel.Error);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from copying, reading or compressing all end here and are logged, so
                // callers never see them.
                await logService.WriteLogAsync(ex);
            }
        }
        #endregion
    }
}
