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

        public Task AlertAsync(string message, string title = null, string okText = null)
        {
            return Application.Current.MainPage.DisplayAlert(title, message, okText ?? "OK");
        }
    }
}
