namespace NortaTro.Services.KeyboardListener
{
    /// <summary>
    /// Sender type of the "KeyboardListener" MessagingCenter message (a hardware key, e.g.
    /// Escape, as text); the platform head sends it.
    /// </summary>
    public interface IKeyboardListener
    {
    }
}
