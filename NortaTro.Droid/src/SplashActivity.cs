using Android.App;
using Android.OS;

namespace NortaTro.Droid
{
    /// <summary>
    /// The launcher activity: starts MainActivity and leaves no entry in the back stack.
    /// </summary>
    [Activity(Label = "Garrilix mobil", MainLauncher = true, NoHistory = true)]
    public class SplashActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            StartActivity(typeof(MainActivity));
            Finish();
        }
    }
}
