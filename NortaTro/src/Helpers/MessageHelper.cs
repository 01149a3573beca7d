using System.Threading.Tasks;
using NortaTro.Services.Message;
using NortaTro.ViewModels.Base;

namespace NortaTro.Helpers
{
    /// <summary>
    /// Messages on the current page for code without a message service of its own; goes through the app's IMessageService.
    /// </summary>
    public static class MessageHelper
    {
        public static Task ShowMessage(string caption, string message, string button)
        {
            return ViewModelLocator.Resolve<IMessageService>().ShowMessage(caption, message, button);
        }

        /// <summary>
        /// Returns true for buttonOK and false for buttonCancel.
        /// </summary>
        public static Task<bool> ShowMessage(string caption, string message, string buttonOK, string buttonCancel)
        {
            return ViewModelLocator.Resolve<IMessageService>().ShowMessage(caption, message, buttonOK, buttonCancel);
        }
    }
}
