/*
 * Pairs the bytes of a thumbnail image with a file size.
 */
namespace NortaTro.Models
{
    public class ThumbNailResult
    {
        public byte[] ThumbNail { get; set; }
        public long FileSize { get; set; }
    }
}
