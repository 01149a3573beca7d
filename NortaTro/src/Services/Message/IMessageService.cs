using System.Threading.Tasks;

namespace NortaTro.Services.Message
{
    /// <summary>
    /// Simple messages on the current page.
    /// </summary>
    public interface IMessageService
    {
        Task ShowMessage(string caption, string message);

        Task ShowMessage(string caption, string message, string button);

        /// <summary>
        /// Returns true for buttonOK and false for buttonCancel.
        /// </summary>
        Task<bool> ShowMessage(string caption, string message, string buttonOK, string buttonCancel);
    }
}
