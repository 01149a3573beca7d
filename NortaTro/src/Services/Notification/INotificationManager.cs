namespace NortaTro.Services.Notification
{
    /// <summary>
    /// Local notifications; implemented by the platform head (Xamarin DependencyService).
    /// </summary>
    public interface INotificationManager
    {
        /// <summary>
        /// Shows a notification on the device.
        /// </summary>
        void ScheduleNotification(string title, string message);

        /// <summary>
        /// Called by the platform when the user opens a notification.
        /// </summary>
        void ReceiveNotification(string title, string message);
    }
}
