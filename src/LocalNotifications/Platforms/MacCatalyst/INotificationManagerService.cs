/*
 * Contract for sending notifications, optionally at a given time, and reporting received ones
 * through an event.
 */
namespace LocalNotifications.Platforms.MacCatalyst;

public interface INotificationManagerService
{
    event EventHandler NotificationReceived;
    void SendNotification(string title, string message, DateTime? notifyTime = null);
    void ReceiveNotification(string title, string message);
}
