using System;

namespace NortaTro.Models
{
    /// <summary>
    /// The offline modes: the manual one the user switches on, and the automatic one: after a
    /// failed connection check the app stays offline for a while instead of waiting for the
    /// server on every call.
    /// </summary>
    public static class ConnectionState
    {
        private static readonly TimeSpan _automOfflineDuration = TimeSpan.FromMinutes(5);
        private static DateTime? _automOfflineModeSetTime;

        public static bool ManualOfflineModeIsActive { get; private set; }

        /// <summary>
        /// Since when the automatic offline mode is on; null while it is off.
        /// </summary>
        public static DateTime? AutomOfflineModeSetTime => _automOfflineModeSetTime;

        public static bool AnyOfflineModeIsActive()
        {
            return ManualOfflineModeIsActive || _automOfflineModeSetTime != null;
        }

        /// <summary>
        /// The user's switch; switching it off also ends the automatic mode.
        /// </summary>
        public static void SetManualOfflineMode(bool active)
        {
            ManualOfflineModeIsActive = active;
            if (!active)
                _automOfflineModeSetTime = null;
        }

        public static void SetAutomOfflineMode()
        {
            _automOfflineModeSetTime = DateTime.Now;
        }

        /// <summary>
        /// Ends the automatic offline mode once its time is over.
        /// </summary>
        public static void TryResetAutomOfflineMode()
        {
            if (_automOfflineModeSetTime != null && DateTime.Now - _automOfflineModeSetTime >= _automOfflineDuration)
                _automOfflineModeSetTime = null;
        }

        public static string GetAutomOfflineTimeInfo()
        {
            return _automOfflineModeSetTime == null
                ? "Automatischer Offline-Modus nicht aktiv"
                : $"Automatischer Offline-Modus seit {_automOfflineModeSetTime:dd.MM.yyyy HH:mm} bis {_automOfflineModeSetTime + _automOfflineDuration:HH:mm}";
        }
    }
}
