using System;
using System.IO;
using NortaTro.Helpers;
using Xamarin.Forms;

[assembly: Dependency(typeof(NortaTro.Droid.FileHelper))]
namespace NortaTro.Droid
{
    /// <summary>
    /// The app's files live in its local application data folder.
    /// </summary>
    public class FileHelper : IFileHelper
    {
        public string GetLocalPath()
        {
            string path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            Directory.CreateDirectory(path);
            return path;
        }

        public string GetLocalFilePath(string fileName)
        {
            return Path.Combine(GetLocalPath(), fileName);
        }

        public void LaunchFolder(string path)
        {
            // Android has no folder view to open; the request is only logged.
            Console.WriteLine("open folder: " + path);
        }
    }
}
