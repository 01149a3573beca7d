// The resource ids the Android build generates from Resources/ (Resource.Designer.cs), for the layouts that
// MainActivity uses.
namespace NortaTro.Droid
{
    public partial class Resource
    {
        public partial class Layout
        {
            // aapt resource value: 0x7F0B0000
            public const int Tabbar = 2131427328;

            // aapt resource value: 0x7F0B0001
            public const int Toolbar = 2131427329;
        }
    }
}
