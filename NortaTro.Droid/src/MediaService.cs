using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Android.Content;
using NortaTro.Helpers;
using Plugin.FilePicker;
using Xamarin.Forms;

[assembly: Dependency(typeof(NortaTro.Droid.MediaService))]
namespace NortaTro.Droid
{
    /// <summary>
    /// The gallery and the file picker.
    /// </summary>
    public class MediaService : IMediaService
    {
        /// <summary>
        /// MainActivity.OnActivityResult gets the picked pictures and sends them as "ImagesSelectedAndroid".
        /// </summary>
        public void OpenGallery()
        {
            var intent = new Intent(Intent.ActionGetContent);
            intent.SetType("image/*");
            intent.PutExtra(Intent.ExtraAllowMultiple, true);
            MainActivity.Instance.StartActivityForResult(intent, MainActivity.OPENGALLERYCODE);
        }

        /// <summary>
        /// Android's file picker gives one file a pick; it is copied into the folder.
        /// </summary>
        public async Task<List<string>> PickMultipleFilesAsync(string path)
        {
            try
            {
                var files = new List<string>();
                var file = await CrossFilePicker.Current.PickFile();
                if (file != null)
                {
                    string copy = Path.Combine(path, file.FileName);
                    using (var source = file.GetStream())
                    using (var target = File.Create(copy))
                    {
                        await source.CopyToAsync(target);
                    }
                    files.Add(copy);
                }
                return files;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
