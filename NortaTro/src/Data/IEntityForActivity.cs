using NortaTro.Enums;

namespace NortaTro.Data
{
    /// <summary>
    /// A document whose activity and mail state are tracked locally.
    /// </summary>
    public interface IEntityForActivity
    {
        LocalActivityState ActivityState { get; set; }
        LocalActivityState MailState { get; set; }
    }
}
