namespace CalneVio.Common.Notifications
{
    using System;
    using Torrora.Common.Utilities.Notification;
    using CalneVio.Services.Device;

    public interface INotificationsService
    {
        /// <summary>
        /// Notify a user about an event that happened on the device
        /// </summary>
        NotificationHandle Notify(IDevice device, string title, string message, Action<bool> notificationViewedDelegate = null, NotificationSeverity severity = NotificationSeverity.Information);

        /// <summary>
        /// Notify a user about an event that happened on the device with no title
        /// </summary>
        NotificationHandle Notify(IDevice device, string message, NotificationSeverity severity = NotificationSeverity.Information);

        /// <summary>
        /// Sends a prebuilt message; the returned handle refers to the shown notification.
        /// </summary>
        NotificationHandle Notify(IDevice device, INotificationMessage message);
    }
}
