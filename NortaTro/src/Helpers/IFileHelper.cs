namespace NortaTro.Helpers
{
    /// <summary>
    /// Platform file locations; implemented by the platform head (Xamarin DependencyService).
    /// </summary>
    public interface IFileHelper
    {
        /// <summary>
        /// The app's local data folder.
        /// </summary>
        string GetLocalPath();

        /// <summary>
        /// Full path of a file in the app's local data folder.
        /// </summary>
        string GetLocalFilePath(string fileName);

        /// <summary>
        /// Opens the folder in the platform's file browser.
        /// </summary>
        void LaunchFolder(string path);
    }
}
