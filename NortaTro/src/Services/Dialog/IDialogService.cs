/*
 * Declares the dialogs that view models await: an alert, a choice among buttons answered with a
 * string, and a text prompt whose keyboard, button labels, placeholder, length limit and start
 * text the caller sets.
 */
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

    }
}
