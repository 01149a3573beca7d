/*
 * Exposes StackLayout's protected child layout publicly, always starting at origin (0,0).
 */
using Xamarin.Forms;

namespace NortaTro.Helpers
{
    public class StackLayoutExt : StackLayout
    {
        public void LayoutChildren(double width, double height)
        {
            LayoutChildren(0, 0, width, height);
        }
    }
}
