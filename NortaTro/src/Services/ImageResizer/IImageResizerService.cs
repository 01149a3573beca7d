using System.Threading.Tasks;

namespace NortaTro.Services.ImageResizer
{
    /// <summary>
    /// Platform image resizing from bytes; implemented by the platform head (Xamarin
    /// DependencyService).
    /// </summary>
    public interface IImageResizerService
    {
        /// <summary>
        /// Synchronous variant; returns an error message, or an empty string on success.
        /// </summary>
        string CompressImage(byte[] imageData, string path, int threshold, int compressionPct);

        Task CompressImageAsync(byte[] imageData, string path, int threshold, int compressionPct);
    }
}
