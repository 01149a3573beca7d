// Stand-in for the Plugin.Permissions plugin: the activity passes every permission answer on to it; the
// stand-in has no request of its own waiting for one.
namespace Plugin.Permissions
{
    public partial class PermissionsImplementation
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        public void OnRequestPermissionsResult(int requestCode, string[] permissions, global::Android.Content.PM.Permission[] grantResults)
        {
        }
    }
}
