using Foundation;
using UserNotifications;

namespace LocalNotifications.Platforms.MacCatalyst
{
    /// <summary>
    /// Notifications locales par le centre de notifications de macOS.
    /// </summary>
    public class NotificationManagerService : INotificationManagerService
    {
        int messageId = 0;
        /// <summary>
        /// Stays false until the user's answer reaches the callback, so sends made before then are
        /// dropped.
        /// </summary>
        bool hasNotificationsPermission;

        public event EventHandler NotificationReceived;

        public NotificationManagerService()
        {
            // Demande d'autorisation à l'utilisateur
            UNUserNotificationCenter.Current.RequestAuthorization(UNAuthorizationOptions.Alert | UNAuthorizationOptions.Badge | UNAuthorizationOptions.Sound,
                (approved, err) => hasNotificationsPermission = approved);
        }

        /// <summary>
        /// Remise tout de suite, ou à notifyTime.
        /// </summary>
        public void SendNotification(string title, string message, DateTime? notifyTime = null)
        {
            if (!hasNotificationsPermission)
            {
                return;
            }
            // Each request gets a new identifier within this instance, so a later request never
            // replaces one that is still pending.
            messageId++;
            UNMutableNotificationContent content = new UNMutableNotificationContent
            {
                Title = title,
                Body = message
            };
            // Un délai nul n'est pas admis par macOS
            double delai = notifyTime == null ? 0.25 : Math.Max(0.25, (notifyTime.Value - DateTime.Now).TotalSeconds);
            // The trigger does not repeat. For example, a notifyTime 10 s ahead gives 10 s, and a
            // time already past gives 0.25 s.
            UNNotificationTrigger trigger = UNTimeIntervalNotificationTrigger.CreateTrigger(delai, false);
            UNNotificationRequest request = UNNotificationRequest.FromIdentifier(messageId.ToString(), content, trigger);
            UNUserNotificationCenter.Current.AddNotificationRequest(request, err =>
            {
                if (err != null)
                {
                    // This runs in the completion callback, after SendNotification has already
                    // returned.
                    throw new Exception($"Failed to schedule notification: {err}");
                }
            });
        }

        public void ReceiveNotification(string title, string message)
        {
            NotificationEventArgs args = new NotificationEventArgs
            {
                Title = title,
                Message = message
            };
            // Raised with a null sender.
            NotificationReceived?.Invoke(null, args);
        }
    }
}
