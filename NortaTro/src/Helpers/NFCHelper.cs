/*
 * Wraps starting and stopping the cross-platform NFC listener so that a failure is shown to the
 * user as an alert and returned as false instead of being thrown.
 */
using NortaTro.Services.Dialog;
using NortaTro.ViewModels.Base;
using Plugin.NFC;
using System;
using System.Threading.Tasks;

namespace NortaTro.Helpers
{
    public static class NFCHelper
    {
        /// <summary>
        /// Resolved once when the class is first used, so the dialog service must already be
        /// registered with the locator by then.
        /// </summary>
        public static IDialogService dialogService = ViewModelLocator.Resolve<IDialogService>();
        public static async Task<bool> StopListening()
        {
            try
            {
                CrossNFC.Current.StopListening();
                // Only reached if stopping did not throw; it clears the app's resuming flag.
                App.isResuming = false;
                return true;
            }
            catch (Exception e)
            {
                await dialogService.ShowAlertAsync(e.Message, "Fehler", "OK");
            }
            return false;
        }

        public static async Task<bool> BeginListening()
        {
            try
            {
                CrossNFC.Current.StartListening();
                return true;
            }
            catch (Exception e)
            {
                await dialogService.ShowAlertAsync(e.Message, "Fehler", "OK");
            }
            return false;
        }
    }
}
