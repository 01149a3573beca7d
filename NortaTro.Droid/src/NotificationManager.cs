using Android.Widget;
using NortaTro.Services.Notification;
using Xamarin.Forms;

[assembly: Dependency(typeof(NortaTro.Droid.NotificationManager))]
namespace NortaTro.Droid
{
    /// <summary>
    /// Notifications show as toasts on the device.
    /// </summary>
    public class NotificationManager : INotificationManager
    {
        public void ScheduleNotification(string title, string message)
        {
            Toast.MakeText(Forms.Context, "Benachrichtigung: " + title + "\n" + message, ToastLength.Long).Show();
        }

        public void ReceiveNotification(string title, string message)
        {
            // Every intent with extras arrives here (MainActivity.CreateNotificationFromIntent), also an NFC tag's;
            // only one that carries a notification is shown.
            if (title == null && message == null)
            {
                return;
            }
            Toast.MakeText(Forms.Context, title + "\n" + message, ToastLength.Long).Show();
        }
    }
}
