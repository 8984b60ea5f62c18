using System;
using System.Runtime.Serialization;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities.Events;
using Torrora.Media.Common;
using Torrora.Media.Music;

namespace Torrora.Media.Sync.SyncEngine
{
    /// <summary>
    /// Represents a sync relationship, maintaining an association between media items
    /// on the Desktop and on the Device.
    /// </summary>
    /// <remarks>
    /// Only one of the two media item pairs is required (e.g., IntegerMediaId and IFilePath).  If the media item
    /// pair is missing, it indicates that the associated media doesn't exist.  For example, if the desktop media
    /// item is null, then it means our source was Device and that there was no corresponding desktop media item.
    /// This means we have an "orphaned" media item; we'll map the sync relationship to a file path on the device
    /// to facilitate discovering it later.
    /// 
    /// This class is deserialized during Sync/Targeted Sync (meaning you shouldn't make incompatible changes)
    /// </remarks>
    [Serializable]
    public class SyncRelationship : ISyncRelationship, ISerializable
    {
        #region ISyncRelationship Members

        /// <summary>
        /// Raised on every SyncMask assignment, even when the new mask equals the old one; the id
        /// and path setters below raise only on an actual change.
        /// </summary>
        public event EventHandler SyncMaskChanged;

        public IMediaItem DesktopMediaItem { get; internal set; }

        public IMediaItem DeviceMediaItem { get; internal set; }

        #endregion

        internal SyncRelationship()
        {
            // Constructed by SyncDataAccess...
        }

        internal SyncRelationship(SerializationInfo info, StreamingContext context)
        {
            // Used when deserializing during Sync and Targeted Sync; all field restoration is
            // delegated to the helper, so any field change here must be mirrored there to stay
            // compatible.
            SyncRelationshipSerializationHelper.InitializeWithSerializationInfo(info, this);
        }

        #region Properties

        internal bool IsSyncMaskSet { get; set; }

        internal SyncMask SyncMask
        {
            get { return _syncMask; }
            set
            {
                _syncMask = value;
                // Records that a mask has been assigned at least once, so a default mask value can
                // be told apart from an explicitly set one.
                IsSyncMaskSet = true;
                Eventer.Raise(this, SyncMaskChanged);
            }
        }

        internal IntegerMediaId DesktopMediaId
        {
            get { return _desktopMediaId; }
            set
            {
                IntegerMediaId oldValue = _desktopMediaId;
                // Compared with != rather than Equals; the event fires only when the value
                // differs, so a SyncRelationshipList keeps its id index current only through this
                // event.
                if (value != oldValue)
                {
                    _desktopMediaId = value;
                    Eventer.Raise(this, DesktopMediaIdChanged, new SyncRelationshipChangedEventArgs<IntegerMediaId>(oldValue, value));
                }
            }
        }

        public IFullPath DesktopPath
        {
            get { return _desktopPath; }
            set
            {
                IFullPath oldValue = _desktopPath;
                // A null assignment always raises the event, even when the path was already null,
                // which lets the owning list re-examine whether the relationship still has any
                // key.
                if (value == null || !value.Equals(oldValue))
                {
                    _desktopPath = value;
                    Eventer.Raise(this, DesktopPathChanged, new SyncRelationshipChangedEventArgs<IFullPath>(oldValue, value));
                }
            }
        }

        internal IntegerMediaId DeviceMediaId
        {
            get { return _deviceMediaId; }
            set
            {
                IntegerMediaId oldValue = _deviceMediaId;
                if (value != oldValue)
                {
                    _deviceMediaId = value;
                    Eventer.Raise(this, DeviceMediaIdChanged, new SyncRelationshipChangedEventArgs<IntegerMediaId>(oldValue, value));
                }
            }
        }

        public IFullPath DevicePath
        {
            get { return _devicePath; }
            set
            {
                IFullPath oldValue = _devicePath;
                if (value == null || !value.Equals(oldValue))
                {
                    _devicePath = value;
                    Eventer.Raise(this, DevicePathChanged, new SyncRelationshipChangedEventArgs<IFullPath>(oldValue, value));
                }
            }
        }

        internal long DeviceDateTakenTicks { get; set; }

        internal bool IsExpandableItem { get { return DesktopMediaItem as ISupportingItem != null; } }

        internal string DesktopPlaylistName { get; set; }

        internal bool IsExpandedItem { get { return DesktopMediaItem as IMusicAlbumArt != null; } }

        /// <summary>
        /// A relationship counts as synced once any sync time later than DateTime.MinValue has been
        /// stored; the default of zero ticks means never synced.
        /// </summary>
        public bool HasBeenSyncd { get { return LastSyncTimeTicks > DateTime.MinValue.Ticks; } }

        internal long LastSyncTimeTicks { get; set; }

        internal ActionRequired ActionRequired { get; set; }

        /// <summary>
        /// This will only be true when we are syncing the source A to the source B, but we detected a different datetaken
        /// on one of the files on B.  This indicates that a seek function was performed on B to resynch.  Resynchronizing
        /// in this case means copying A to B, since we're syncing from A's perspective.
        /// </summary>
        public bool HasDeviceDateTakenChanged { get; set; }
        
        #endregion

        #region ISerializable Members

        // ISerializable.GetObjectData
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            SyncRelationshipSerializationHelper.AddSerializationInfo(info, this);
        }

        #endregion

        #region Events

        internal event EventHandler<SyncRelationshipChangedEventArgs<IntegerMediaId>> DesktopMediaIdChanged;
        internal event EventHandler<SyncRelationshipChangedEventArgs<IntegerMediaId>> DeviceMediaIdChanged;
        internal event EventHandler<SyncRelationshipChangedEventArgs<IFullPath>> DesktopPathChanged;
        internal event EventHandler<SyncRelationshipChangedEventArgs<IFullPath>> DevicePathChanged;

        #endregion

        #region Public Methods
        
        /// <summary>
        /// Desktop source: in sync when the desktop file has not been modified since the last sync,
        /// or when no desktop item exists. Device source: compares the device file's time, treats a
        /// missing desktop file as a delete, and treats a list item or a missing device item as in
        /// sync.
        /// </summary>
        internal bool IsInSync(SyncContext context)
        {
            IFileMediaItem desktopFileItem = DesktopMediaItem as IFileMediaItem;
            if (context.IsSourceDesktop)
            {
                if (desktopFileItem != null)
                {
                    // Times are compared in UTC ticks, so LastSyncTimeTicks must be stored in UTC;
                    // a desktop file modified exactly at the sync tick still counts as in sync.
                    return (desktopFileItem.LastModified.ToUniversalTime().Ticks <= LastSyncTimeTicks);
                }
                return (DesktopMediaItem == null);
            }

            // The source is the device...
            IFileMediaItem deviceFileItem = DeviceMediaItem as IFileMediaItem;
            if (deviceFileItem != null)
            {
                if (desktopFileItem != null)
                {
                    // With the device as source, the pair also counts as in sync when the desktop
                    // copy changed after the last sync, so the device does not overwrite newer
                    // desktop edits.
                    return (deviceFileItem.LastModified.ToUniversalTime().Ticks <= LastSyncTimeTicks ||
                        desktopFileItem.LastModified.ToUniversalTime().Ticks > LastSyncTimeTicks);
                }

                // Delete happened
                return false;
            }
            // A device-side list item has no file timestamp to compare, so it is always reported
            // as in sync.
            if (DeviceMediaItem is IFsdsList)
            {
                return true;
            }
            return (DeviceMediaItem == null);
        }

        internal bool IsNotInSync(SyncContext context)
        {
            return !IsInSync(context);
        }

        public bool IsCopyPermitted(SyncContext context)
        {
            return SyncMaskHelper.IsCopyPermitted(context, this);
        }

        public override string ToString()
        {
            string name = GetType().Name;
            return string.Format("{0} (Desktop: {1}, Device: {2})", name, DesktopMediaItem, DeviceMediaItem);
        }

        #endregion

        #region Member Variables

        private SyncMask _syncMask;
        private IntegerMediaId _desktopMediaId;
        // Stores the desktop media's file path.
        private IFullPath _desktopPath;
        private IntegerMediaId _deviceMediaId;
        // Stores the device's media item file path (not the desktop file path)
        private IFullPath _devicePath;         

        #endregion
    }
}
