using System.IO;
using System.Threading.Tasks;
using NortaTro.Helpers;
using Xamarin.Forms;

[assembly: Dependency(typeof(NortaTro.Droid.CompressImages))]
namespace NortaTro.Droid
{
    /// <summary>
    /// Compresses the picture at oldPath into newPath when it is larger than the threshold (in bytes).
    /// </summary>
    public class CompressImages : ICompressImages
    {
        public async Task CompressImage(string oldPath, string newPath, int threshold, int compressionPct)
        {
            await new ImageResizerService().CompressImageAsync(File.ReadAllBytes(oldPath), newPath, threshold, compressionPct);
        }
    }
}
