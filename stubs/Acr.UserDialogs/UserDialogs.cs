// Stand-in for the Acr.UserDialogs plugin: the dialogs the app asks for are shown as
// Xamarin.Forms alerts on the current main page, so the device stand-in shows and answers them.
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        Task AlertAsync(string message, string title = null, string okText = null);
    }

    public class UserDialogs : IUserDialogs
    {
        public static IUserDialogs Instance { get; } = new UserDialogs();

        /// <summary>
        /// Called by the activity before its OnCreate; the stand-in's dialogs need nothing of it.
        /// </summary>
        public static void Init(Android.App.Activity activity)
        {
        }

        public Task AlertAsync(string message, string title = null, string okText = null)
        {
            return Application.Current.MainPage.DisplayAlert(title, message, okText ?? "OK");
        }
    }
}
