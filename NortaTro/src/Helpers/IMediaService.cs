using System.Collections.Generic;
using System.Threading.Tasks;

namespace NortaTro.Helpers
{
    /// <summary>
    /// Gallery and file picking; implemented by the platform head (Xamarin DependencyService).
    /// </summary>
    public interface IMediaService
    {
        /// <summary>
        /// Opens the platform gallery; the picked pictures come back to the app asynchronously.
        /// </summary>
        void OpenGallery();

        /// <summary>
        /// Lets the user pick several files and copies them into the given folder. Returns the
        /// paths of the copies, an empty list when nothing was picked, or null on failure.
        /// </summary>
        Task<List<string>> PickMultipleFilesAsync(string path);
    }
}
