/*
 * Connects local notifications on Mac Catalyst to the app. A static entry point sets the app badge
 * count, and a notification-center delegate handles notifications that arrive while the app is in
 * front, as well as the user's responses to them. NotificationCounter creates
 * NotificationCounterImplementation on the first read of Default, unless SetDefault has already
 * stored another implementation. Foreground notifications are passed to the
 * INotificationManagerService from the MAUI service provider, and responses send the notification
 * title through the weak-reference messenger.
 */
using CommunityToolkit.Mvvm.Messaging;
using Foundation;
using Microsoft.Extensions.DependencyInjection;
using System;
using UserNotifications;
#nullable enable

namespace LocalNotifications.Platforms.MacCatalyst
{
    public static class NotificationCounter
    {
        /// <summary>
        /// Null until SetDefault stores an implementation or Default creates one.
        /// </summary>
        static INotificationCounter defaultImplementation;

        public static void SetNotificationCount(int count)
        {
            Default.SetNotificationCount(count);
        }

        public static INotificationCounter Default =>
            defaultImplementation ??= new NotificationCounterImplementation();

        /// <summary>
        /// Calling this after Default has been read replaces the stored implementation for all
        /// later calls.
        /// </summary>
        internal static void SetDefault(INotificationCounter implementation) =>
            defaultImplementation = implementation;
    }

    public class NotificationCounterImplementation : INotificationCounter
    {
        public void SetNotificationCount(int count)
        {
            // Asks for badge permission on every call and ignores the answer. The badge count is
            // set right away, without waiting for the callback.
            UNUserNotificationCenter.Current.RequestAuthorization(
            UNAuthorizationOptions.Badge, (r, e) =>
            {
            });

            UNUserNotificationCenter.Current.SetBadgeCount(count, null);
        }
    }

    public class NotificationReceiver(
    ) : UNUserNotificationCenterDelegate
    {
        public override void WillPresentNotification(UNUserNotificationCenter center, UNNotification notification, Action<UNNotificationPresentationOptions> completionHandler)
        {
            ProcessNotification(notification);

            var options = OperatingSystem.IsIOSVersionAtLeast(14) ? UNNotificationPresentationOptions.Banner : UNNotificationPresentationOptions.Alert;

            // Mostrar notificação enquanto estiver no app.
            completionHandler(options);
        }

        public override void DidReceiveNotificationResponse(UNUserNotificationCenter center, UNNotificationResponse response, Action completionHandler)
        {
            // Only the title string is sent, so recipients registered for string messages receive
            // it; the body is not passed on.
            CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default.Send(response.Notification.Request.Content.Title);

            completionHandler();
        }

        private void ProcessNotification(UNNotification notification)
        {
            var title = notification.Request.Content.Title;
            var message = notification.Request.Content.Body;

            // If the current application or the service is missing, the notification is dropped
            // without error.
            var notificationManager = Microsoft.Maui.IPlatformApplication.Current?.Services.GetService<INotificationManagerService>();
            notificationManager?.ReceiveNotification(title, message);
        }
    }

    /// <summary>
    /// Carries a notification's title and message; either may be null.
    /// </summary>
    public class NotificationEventArgs : EventArgs
    {
        public string? Title { get; set; }
        public string? Message { get; set; }
    }
}
