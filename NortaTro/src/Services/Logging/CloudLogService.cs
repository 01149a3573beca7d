/*
 * Sends analytics events and handled errors to App Center, tagging them with shared context
 * properties. Method events and errors start from the dictionary built by GetErrorPropertiesDict
 * and then merge in the caller's extra properties.
 */
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace NortaTro.Services.Logging
{
    public class CloudLogService : ICloudLogService
    {
        public void Initialize(string secretKey)
        {
        }

        /// <summary>
        /// Erstellt ein Log of VisualStudio Cloud
        /// </summary>
        public void LogEvent(string name, Dictionary<string, string> properties = null)
        {
            // Unlike the other methods, this one sends the caller's properties as given, without
            // adding the context properties.
            Analytics.TrackEvent(name, properties);
        }

        public void LogMethodEvent(string className, string nameOfMethod, Dictionary<string, string> properties = null)
        {
            var dict = GetErrorPropertiesDict(className, nameOfMethod);

            if (properties != null)
            {
                foreach (var prop in properties)
                {
                    // Context keys take precedence over the caller's: a caller property named
                    // "ClassName", for example, is skipped and the context value is kept.
                    if (!dict.ContainsKey(prop.Key))
                    {
                        dict.Add(prop.Key, prop.Value);
                    }
                }
            }

            // The event name joins both parts, so class "A" and method "B" produce the event "A -
            // B".
            Analytics.TrackEvent(className + " - " + nameOfMethod, dict);
        }

        public void LogError(Exception ex, string className, string methodeName, Dictionary<string, string> properties = null)
        {
            var dict = GetErrorPropertiesDict(className, methodeName);

            if (properties != null)
            {
                foreach (var prop in properties)
                {
                    if (!dict.ContainsKey(prop.Key))
                    {
                        dict.Add(prop.Key, prop.Value);
                    }
                }
            }

            // Errors go to the Crashes channel rather than to Analytics, carrying the same merged
            // properties.
            Crashes.TrackError(ex, dict);
        }

        public Dictionary<string, string> GetErrorPropertiesDict(string className, string methodName)
        {
            // The Properties indexer needs the connector URL key to exist; if it was never set,
            // building this dictionary throws.
            var dict = new Dictionary<string, string>()
            {
                { "ConnectorUrl", Application.Current.Properties["kplusconnectorurl"] as string },
                { "ClientId", App.clientId.ToString() },
                { "LoginName", App.staffLoginName },
                { "DeviceName", DeviceInfo.Name},
                { "DeviceType", DeviceInfo.Model},
                { "ClassName", className},
                { "MethodName", methodName},
            };
            return dict;
        }
    }
}
