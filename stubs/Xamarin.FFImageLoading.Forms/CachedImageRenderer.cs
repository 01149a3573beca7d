// Stand-in for FFImageLoading's Android renderer: the app's XAML uses no CachedImage, so there is nothing to
// register.
namespace FFImageLoading.Forms.Platform
{
    public class CachedImageRenderer
    {
        public static void Init(bool? enableFastRenderer)
        {
        }
    }
}
