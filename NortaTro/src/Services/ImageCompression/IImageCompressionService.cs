using System.Threading.Tasks;
using NortaTro.Services.Data;

namespace NortaTro.Services.ImageCompression
{
    /// <summary>
    /// Copies a picture and compresses the copy.
    /// </summary>
    public interface IImageCompressionService
    {
        Task SaveCompressedImage(string oldPath, string newPath, LogService logService);
    }
}
