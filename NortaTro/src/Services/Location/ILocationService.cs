using System.Threading.Tasks;

namespace NortaTro.Services.Location
{
    /// <summary>
    /// Current position of the device.
    /// </summary>
    public interface ILocationService
    {
        /// <summary>
        /// A Xamarin.Essentials Location, or null when no fix could be had.
        /// </summary>
        Task<object> GetUserLocation();
    }
}
