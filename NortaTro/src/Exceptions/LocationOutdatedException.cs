using System;
using Xamarin.Essentials;

namespace NortaTro.Exceptions
{
    /// <summary>
    /// The device's last known location is too old to be stored with a document.
    /// </summary>
    public class LocationOutdatedException : Exception
    {
        public LocationOutdatedException(Location location)
            : base($"Standort veraltet: {location?.Timestamp.LocalDateTime:dd.MM.yyyy HH:mm:ss}")
        {
        }
    }
}
