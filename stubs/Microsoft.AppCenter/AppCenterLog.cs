// Stand-in for Microsoft AppCenter: the events and errors it is given are appended to
// appcenter.log in the local application data folder. Nothing is sent anywhere.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.AppCenter
{
    internal static class AppCenterLog
    {
        internal static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "appcenter.log");

        internal static void Write(string kind, string text, IDictionary<string, string> properties)
        {
            var props = properties == null ? "" : string.Join("; ", properties.Select(p => p.Key + "=" + p.Value));
            lock (typeof(AppCenterLog))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.AppendAllText(FilePath, $"{DateTime.Now:s}\t{kind}\t{text}\t{props}{Environment.NewLine}");
            }
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        /// <summary>
        /// Unlike AppCenter, which ignores this call until AppCenter.Start has enabled Analytics,
        /// the stub logs every event.
        /// </summary>
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            AppCenterLog.Write("event", name, properties);
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        /// <summary>
        /// Here too, no AppCenter.Start is needed before an error is logged.
        /// </summary>
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            AppCenterLog.Write("error", exception?.ToString(), properties);
        }
    }
}
