using NortaTro.Enums;

namespace NortaTro.Models.Interfaces
{
    /// <summary>
    /// A document model whose activity state is shown and updated.
    /// </summary>
    public interface IModelForActivity
    {
        LocalActivityState ActivityState { get; set; }
    }
}
