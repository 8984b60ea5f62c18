/*
 * Keeps one device's user-facing sync notifications in step with one sync engine's copy events.
 * The constructor subscribes three handlers to the engine, and Dispose removes them, so the engine
 * stops calling into this object once it is disposed. Before a desktop-to-device copy starts, a
 * free-space check either cancels the request and raises an out-of-memory message, or clears that
 * message. When the copy actually starts, the items join the device's copy queue. A failed copy
 * request becomes either a per-source feature message or, for a pending library, a toast whose
 * handle is kept until a later proceeding or failing report clears it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Practices.Unity;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Notification;
using CalneVio.Common.Resources;
using Torrora.Media.Device;
using Torrora.Media.Sync.SyncNodes;

namespace Torrora.Media.Sync.SyncEngine
{
    /// <summary>
    /// Class responsible for updating Feature notifications based on results of copy attempts
    /// </summary>
    internal class SyncEngineController : DisposableBase
    {
        #region Private Fields
        private readonly ISyncEngine _syncEngine;
        private readonly IDeviceNode _deviceNode;
        /// <summary>
        /// Toast handles for pending libraries, at most one per media source. A new pending report
        /// replaces the entry, and it is removed when that source reports proceeding or pending
        /// failure.
        /// </summary>
        private readonly IDictionary<MediaSource, NotificationHandle> _pendingSyncNotifications;
        #endregion

        #region Constructor
        internal SyncEngineController(ISyncEngine syncEngine, IDeviceNode deviceNode)
        {
            Validate.AssertNotNull(syncEngine);
            Validate.AssertNotNull(deviceNode);

            _syncEngine = syncEngine;
            _deviceNode = deviceNode;
            _pendingSyncNotifications = new Dictionary<MediaSource, NotificationHandle>();
            // Subscribing comes after every field is assigned, so no handler can run against a
            // half-built object.
            SubscribeToEvents();
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Checks memory as see if sync can proceed before starting
        /// </summary>
        public void OnRequestingCopyStart(object sender, RequestCopyToStartEventArgs e)
        {
            // Only desktop-to-device copies are checked; device-to-desktop requests pass with no
            // space check and no notification change.
            if (!e.SyncContext.IsSourceDesktop)
            {
                return;
            }

            long spaceToAdd;
            var featureNotification = _deviceNode.Container.Resolve<IMediaFeatureNotification>();
            // The same formatted id is used both to set and to clear the message, so the two calls
            // address one notification per device name.
            var outOfMemoryNotifyId = string.Format(CultureInfo.CurrentCulture, Language.____SyncToDeviceOutOfMemory1, _deviceNode.Device.FriendlyName);

            // IsDeviceSpaceAvailable returns false when the device has no unified drive, so such a
            // request is cancelled without any message being shown.
            if (!IsDeviceSpaceAvailable(e.ItemsToCopy, out spaceToAdd))
            {
                if (_deviceNode.Device.UnifiedDrive != null)
                {
                    featureNotification.SetNotificationMessage(e.MediaSource, 0, outOfMemoryNotifyId, Language.ExceededMemoryWarning);
                }
                e.Cancel = true;
                return;
            }

            // Reaching this line means there is enough space, so any earlier out-of-memory message
            // for this source is removed.
            featureNotification.ClearNotificationMessage(e.MediaSource, 0, outOfMemoryNotifyId);
        }

        /// <summary>
        /// When copying starts (and not when media is just marked for sync), add items to device queue.
        /// </summary>
        public void OnCopyStarting(object sender, CopyStartingEventArgs e)
        {
            if (e.SyncContext.IsSourceDesktop)
            {
                _deviceNode.MemoryInfo.AddToCopyQueue(e.MediaSource, e.ItemsToCopy);
            }
        }

        /// <summary>
        /// Shows notification based of <see cref="RequestCopyFailedEventArgs"/>
        /// </summary>
        private void OnRequestCopyFailed(object sender, RequestCopyFailedEventArgs e)
        {
            var device = _deviceNode.Device;

            var featureNotification = _deviceNode.Container.Resolve<IMediaFeatureNotification>();

            string notifyId;
            string text;
            // Each failure reason picks a text and an id and then reaches the shared
            // SetNotificationMessage call below. The three pending-related cases return early and
            // never touch feature notifications.
            switch (e.Reason)
            {
                case RequestCopyNotification.NotConnected:
                    text = Language.___SyncDidNotComplete;
                    notifyId = string.Format(CultureInfo.CurrentCulture, Language.____SyncToDeviceNotConnected1, device.FriendlyName);
                    break;
                case RequestCopyNotification.SyncPending:
                    var notifier = _deviceNode.Container.Resolve<INotifier>();
                    var notification = new NotificationMessage
                    {
                        Id = NotificationId.LibraryPending,
                        Summary = Language.____SyncToDeviceLibraryPending,
                        Title = Language.____SyncToDeviceLibraryPendingTitle,
                        Message = string.Empty,
                        Severity = NotificationSeverity.Medium,
                        Target = _deviceNode.Device.AssociatedDevice,
                        IsActionToastOpen = true
                    };
                    // Assigning through the indexer overwrites an earlier handle for the same
                    // source instead of throwing on a duplicate key.
                    _pendingSyncNotifications[e.MediaSource] = notifier.Notify(notification);
                    return;
                case RequestCopyNotification.SyncProceeding:
                case RequestCopyNotification.SyncPendingFail:
                    { 
                        // A source with no stored toast is ignored; otherwise the toast is cleared
                        // and then dropped from the dictionary.
                        if(_pendingSyncNotifications.ContainsKey(e.MediaSource))
                        {
                            _pendingSyncNotifications[e.MediaSource].Clear();
                            _pendingSyncNotifications.Remove(e.MediaSource);
                        }
                        return;
                    }
                case RequestCopyNotification.LibraryFailedToLoad:
                    text = Language.___SyncDidNotComplete;
                    notifyId = Language.____SyncToDeviceLibraryNotLoaded;
                    break;
                case RequestCopyNotification.TransportNotAvailable:
                    text = Language.___SyncDidNotComplete;
                    notifyId = string.Format(CultureInfo.CurrentCulture, Language.____SyncToDeviceDriveNotAccessible1, device.FriendlyName);
                    break;
                default:
                    // Any reason not listed above throws, so a new enum value fails here until a
                    // case is added.
                    throw new ArgumentOutOfRangeException();
            }
            // These messages use the node's Pin as the second argument, whereas the out-of-memory
            // message uses 0.
            featureNotification.SetNotificationMessage(e.MediaSource, _deviceNode.Pin, notifyId, text);
        }

        private bool IsDeviceSpaceAvailable(IEnumerable<IMediaItem> itemsToCopy, out long spaceToAdd)
        {
            // Without a unified drive there is nothing to measure against, so spaceToAdd is set to
            // 0 and the method reports no space.
            IGallaViaDriveInfo driveInfo = _deviceNode.Device.UnifiedDrive;
            if (driveInfo != null)
            {
                return _deviceNode.MemoryInfo.SpaceCalculator.IsSpaceAvailable(itemsToCopy, driveInfo, out spaceToAdd);
            }
            spaceToAdd = 0;
            return false;
        }
        #endregion

        #region Private Methods
        private void SubscribeToEvents()
        {
            _syncEngine.CopyStartingEvent += OnCopyStarting;
            _syncEngine.RequestCopyToStartEvent += OnRequestingCopyStart;
            _syncEngine.RequestCopyFailed += OnRequestCopyFailed;
        }

        private void UnSubscribeFromEvents()
        {
            _syncEngine.CopyStartingEvent -= OnCopyStarting;
            _syncEngine.RequestCopyToStartEvent -= OnRequestingCopyStart;
            _syncEngine.RequestCopyFailed -= OnRequestCopyFailed;
        }
        #endregion

        #region IDisposable
        protected override void Dispose(bool disposing)
        {
            // Handlers are detached only on explicit disposal, not on the finalizer path.
            if (disposing)
            {
                UnSubscribeFromEvents();
            }
            base.Dispose(disposing);
        }
        #endregion
    }
}
