/*
 * Returns the FontAwesomeRegular font family name, either from a plain string resource or from the
 * OnPlatform entry for the running platform.
 */
using Xamarin.Forms;
using System.Linq;

namespace NortaTro.Helpers
{
    public static class FontAwesomeHelper
    {
        public static string GetNameOfFontAwesomeForCurrentPlatform()
        {
            var resource = Application.Current.Resources["FontAwesomeRegular"];
            // App.xaml holds the plain family name, which serves every platform.
            if (resource is string fontFamily)
                return fontFamily;
            var OnStyle = (OnPlatform<string>)resource;
            var platformName = Device.RuntimePlatform.ToString();
            // Only each entry's first platform name is compared; with no match FirstOrDefault
            // gives null and the .Value access throws.
            return OnStyle.Platforms.Where(i => i.Platform.ElementAt(0) == platformName).FirstOrDefault().Value.ToString();
        }
    }
}
