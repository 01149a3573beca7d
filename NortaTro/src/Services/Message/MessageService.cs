/*
 * Shows alert dialogs on the current main page, using "OK" as the default button when only one is
 * needed.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace NortaTro.Services.Message
{
    public class MessageService : IMessageService
    {
        public Task ShowMessage(string caption, string message)
        {
            return ShowMessage(caption, message, "OK");
        }

        public Task ShowMessage(string caption, string message, string button)
        {
            var page = Application.Current.MainPage;
            return page.DisplayAlert(caption, message, button);
        }

        /// <summary>
        /// The returned task yields true when buttonOK is pressed and false when buttonCancel is
        /// pressed.
        /// </summary>
        public Task<bool> ShowMessage(string caption, string message, string buttonOK, string buttonCancel)
        {
            var page = Application.Current.MainPage;
            return page.DisplayAlert(caption, message, buttonOK, buttonCancel);
        }
    }
}
