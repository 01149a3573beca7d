/*
 * Pairs an image file path with an integer rotation value.
 */
namespace NortaTro.Models
{
    public class ImageData
    {
        public string Path { get; set; }
        public int Rotation { get; set; }
    }
}
