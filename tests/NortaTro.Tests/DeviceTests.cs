using System.IO;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using NortaTro.Device;
using Xamarin.Forms;
using Xunit;

namespace NortaTro.Tests
{
    /// <summary>
    /// The device's screen API on a small head of its own: the launcher activity loads an application with an
    /// entry, a button that asks, and a list that opens a page.
    /// </summary>
    [Collection("app")]
    public class DeviceTests
    {
        [Activity(MainLauncher = true)]
        public class LauncherActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
        {
            protected override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);
                Forms.Init(this, savedInstanceState);
                LoadApplication(new TryApp());
            }
        }

        public class TryApp : Application
        {
            public TryApp()
            {
                var result = new Label { Text = "bereit" };
                var name = new Entry { Placeholder = "Name", StyleId = "nameEntry" };
                var ask = new Button { Text = "Fragen" };
                ask.Clicked += async (s, e) => result.Text = await MainPage.DisplayAlert("Frage", "Hallo " + name.Text + "?", "Ja", "Nein") ? "ja" : "nein";
                var list = new ListView { ItemsSource = new[] { "Auftrag 1" } };
                list.ItemTapped += async (s, e) => await MainPage.Navigation.PushAsync(new ContentPage { Title = "Details", Content = new Label { Text = "zu " + e.Item } });
                var hidden = new Button { Text = "Versteckt", IsVisible = false };
                MainPage = new NavigationPage(new ContentPage { Title = "Start", Content = new StackLayout { Children = { result, name, ask, hidden, list } } });
            }
        }

        [Fact]
        public void TheScreenShowsTypesTapsAndAnswers()
        {
            var device = AndroidDevice.Start(typeof(DeviceTests).Assembly, Path.Combine(Directory.CreateTempSubdirectory("device").FullName, "data"));
            Assert.Contains("== Start ==\nbereit\nEingabe[nameEntry]: (Name)\n[Fragen]\n- Auftrag 1\n", device.Screen());

            device.Type("Name", "Anna");
            Assert.Contains("-- Dialog: Frage --\nHallo Anna?\n[Ja] [Nein]", device.Tap("Fragen"));
            Assert.Throws<System.InvalidOperationException>(() => device.Tap("Fragen"));
            Assert.Contains("ja\n", device.Answer("Ja"));

            Assert.Throws<System.InvalidOperationException>(() => device.Tap("Versteckt"));
            Assert.Contains("== Details ==\nzu Auftrag 1", device.Tap("Auftrag 1"));
            Assert.Contains("== Start ==", device.Back());
            Assert.Contains("(App im Hintergrund)", device.Back());
        }
    }
}
