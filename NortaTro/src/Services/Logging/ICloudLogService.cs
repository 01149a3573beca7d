using System;
using System.Collections.Generic;

namespace NortaTro.Services.Logging
{
    /// <summary>
    /// Crash and error reporting outside the device.
    /// </summary>
    public interface ICloudLogService
    {
        void LogError(Exception ex, string className, string methodeName, Dictionary<string, string> properties = null);
    }
}
