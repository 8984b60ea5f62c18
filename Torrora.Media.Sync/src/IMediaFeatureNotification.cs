using Torrora.Media.Source;

namespace Torrora.Media.Sync
{
    /// <summary>
    /// Interface to manage setting and clearing of notification messages for the desktop and device media features.
    /// </summary>
    public interface IMediaFeatureNotification
    {
        /// <summary>
        /// Sets a notification message that appears on a specific desktop or device media feature's view.
        /// </summary>
        /// <param name="mediaSource">The representation for the media feature. This value must be non-<c>null</c>.</param>
        /// <param name="devicePin">The device pin associated with the media feature. This value is specified only for notifications 
        /// for a specific device and is <c>0</c> for the desktop feature.</param>
        /// <param name="message">The body for the notification message. This value must be non-<c>null</c>.</param>
        /// <param name="title">The title for the notification message. This value can be non-<c>null</c> or empty.</param>
        void SetNotificationMessage(MediaSource mediaSource, uint devicePin, string message, string title);

        /// <summary>
        /// Clears a notification message that appears on a specific desktop or device media feature's view.
        /// </summary>
        /// <param name="mediaSource">The representation for the media feature. This value must be non-<c>null</c>.</param>
        /// <param name="devicePin">The device pin associated with the media feature. This value is specified only for notifications 
        /// for a specific device and is <c>0</c> for the desktop node.</param>
        /// <param name="message">The body for the notification message that is to be cleared. In other words, only the notification 
        /// message for which this parameter matches is cleared from the view. This value must be non-<c>null</c>.</param>
        void ClearNotificationMessage(MediaSource mediaSource, uint devicePin, string message);
    }
}
