using System.Threading.Tasks;
using NortaTro.Services.Database;

namespace NortaTro.Models.Interfaces
{
    /// <summary>
    /// A model received from the server that turns itself into its local entity.
    /// </summary>
    public interface IModelForSyncDown
    {
        Task<object> ConvertToEntityFromSync(IDbService dbService);
    }
}
