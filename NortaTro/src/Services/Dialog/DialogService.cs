/*
 * Shows alerts, action sheets and text prompts for the app. Alerts go through the Acr.UserDialogs
 * singleton, while choices and prompts go through the current Xamarin.Forms main page, so
 * Application.Current.MainPage must be set before those two are called. Each method hands back the
 * underlying task without awaiting it.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Acr.UserDialogs;

namespace NortaTro.Services.Dialog
{
   public class DialogService : IDialogService
   {
      public Task ShowAlertAsync(string message, string title, string buttonLabel)
      {
         return Acr.UserDialogs.UserDialogs.Instance.AlertAsync(message, title, buttonLabel);
      }

      /// <param name="buttons">list of options</param>
      public Task<string> ShowChoiceDialog(string title, string cancel, string destruction, params string[] buttons)
      {
         // The task's result is the text of the button the user picked, which may be the cancel or
         // destruction label.
         return Application.Current.MainPage.DisplayActionSheet(title, cancel, destruction, buttons);
      }

      /// <returns>returns input from the user or null if action was cancelled</returns>
      public Task<string> ShowPromptDialog(string title, string msg, Keyboard keyboard, 
                                           string accept = "OK", string cancel= "",
                                           string placeholder = "", int maxLength = -1, string initialValue = "")
      {
         // With the default maxLength of -1, Xamarin.Forms puts no limit on the length of the
         // input.
         return Xamarin.Forms.Application.Current.MainPage.DisplayPromptAsync(title, msg, accept,cancel, placeholder, maxLength, keyboard, initialValue);
      }
   }
}
