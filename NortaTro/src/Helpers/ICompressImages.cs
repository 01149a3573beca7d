using System.Threading.Tasks;

namespace NortaTro.Helpers
{
    /// <summary>
    /// Platform image compression; implemented by the platform head (Xamarin DependencyService).
    /// </summary>
    public interface ICompressImages
    {
        /// <summary>
        /// Writes a compressed version of the picture at oldPath to newPath when the file is
        /// larger than threshold bytes; quality in percent.
        /// </summary>
        Task CompressImage(string oldPath, string newPath, int threshold, int compressionPct);
    }
}
