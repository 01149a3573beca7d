using System.Threading.Tasks;
using Xamarin.Forms;

namespace NortaTro.Services.Dialog
{
    /// <summary>
    /// Alerts, action sheets and prompts shown to the user.
    /// </summary>
    public interface IDialogService
    {
        Task ShowAlertAsync(string message, string title, string buttonLabel);

        Task<string> ShowChoiceDialog(string title, string cancel, string destruction, params string[] buttons);

        Task<string> ShowPromptDialog(string title, string msg, Keyboard keyboard,
                                      string accept = "OK", string cancel = "",
                                      string placeholder = "", int maxLength = -1, string initialValue = "");

        /// <summary>
        /// Question with an accept and a cancel button; true for accept. DialogService has no
        /// such method, so the interface carries it: the same page alert as MessageService.
        /// </summary>
        Task<bool> ShowMessage(string caption, string message, string buttonOK, string buttonCancel)
        {
            return Application.Current.MainPage.DisplayAlert(caption, message, buttonOK, buttonCancel);
        }
    }
}
