/*
 * Contract for setting a notification count from an integer.
 */
namespace LocalNotifications.Platforms.MacCatalyst;

public interface INotificationCounter
{
    void SetNotificationCount(int count);
}
