using System;
using System.Linq;
using Torrora.Application.Logging;
using Torrora.Application.Utilities;
using Torrora.Common.Filesystem;
using Torrora.Media.Common;
using Torrora.Media.Music;

namespace Torrora.Media.Sync.SyncEngine
{
    /// <summary>
    /// A helper class for setting the individual sync bits for a provided SyncRelationship
    /// </summary>
    public static class SyncMaskHelper
    {
        #region Public Methods
        /// <summary>
        /// Returns whether the source server library in the context provided an individual syncrelationship is tagged or not
        /// </summary>
        /// <param name="context">The context containing the direction of the sync</param>
        /// <param name="syncRelationship">The Sync Relationship</param>
        /// <returns>Whether the source server library in the context provided is tagged or not</returns>
        internal static bool IsSourceTagged(SyncContext context, SyncRelationship syncRelationship)
        {
            if (context.IsSourceDesktop)
            {
                return ((syncRelationship.SyncMask & SyncMask.TaggedDesktopItem) != 0);
            }
            return ((syncRelationship.SyncMask & SyncMask.TaggedDeviceItem) != 0);
        }

        /// <summary>
        /// Returns whether the individual sync relationship provided is blacklisted
        /// </summary>
        /// <param name="syncRelationship">The Sync Relationship</param>
        /// <returns>Whether the individual sync relationship provided is blacklisted</returns>
        public static bool IsBlacklisted(SyncRelationship syncRelationship)
        {
            // An item counts as blacklisted when any one of the three blacklist bits is set,
            // whatever the sync direction.
            return (syncRelationship.SyncMask & SyncMask.BlacklistedDesktopItem) != 0 || (syncRelationship.SyncMask & SyncMask.BlacklistedDeviceItem) != 0 || (syncRelationship.SyncMask & SyncMask.UserBlacklistedItem) != 0;
        }

        /// <summary>
        /// Returns whether the individual sync relationship provided is user-blacklisted
        /// </summary>
        /// <param name="syncRelationship">The Sync Relationship</param>
        /// <returns>Whether the individual sync relationship provided is user-blacklisted</returns>
        internal static bool IsUserBlacklisted(SyncRelationship syncRelationship)
        {
            return ((syncRelationship.SyncMask & SyncMask.UserBlacklistedItem) != 0);
        }

        /// <summary>
        /// Returns whether the sync relationship provided has been tagged (Synced at some point)
        /// </summary>
        /// <param name="syncRelationship">the Sync Relationship</param>
        /// <returns>Whether the sync relationship provided has been tagged (Synced at some point)</returns>
        public static bool IsTagged(SyncRelationship syncRelationship)
        {
            // Tagged on either side counts, so an item synced only toward the desktop still
            // reports true.
            return ((syncRelationship.SyncMask & SyncMask.TaggedDesktopItem) != 0 || (syncRelationship.SyncMask & SyncMask.TaggedDeviceItem) != 0);
        }

        /// <summary>
        /// Returns whether the server library in the context provided is tagged for the SyncRelationship provided
        /// </summary>
        /// <param name="context">The context containing the direction of the sync</param>
        /// <param name="syncRelationship">The Sync Relationship</param>
        internal static void Tag(SyncContext context, ref SyncRelationship syncRelationship)
        {
            if (context.IsSourceDesktop) 
            {
                syncRelationship.SyncMask |= SyncMask.TaggedDesktopItem;
            }
            else
            {
                syncRelationship.SyncMask |= SyncMask.TaggedDeviceItem;
            }
        }

        /// <summary>
        /// Removes the individual sync bits for blacklisting from the sync relationship
        /// </summary>
        /// <param name="syncRelationship">The Sync Relationship</param>
        internal static void UnBlacklist(ref SyncRelationship syncRelationship)
        {
            syncRelationship.SyncMask &= ~SyncMask.BlacklistedDesktopItem;
            syncRelationship.SyncMask &= ~SyncMask.BlacklistedDeviceItem;
            syncRelationship.SyncMask &= ~SyncMask.UserBlacklistedItem;
        }

        /// <summary>
        /// Removes the individual sync bits for blacklisting from the sync relationship for the source specified by the
        /// contexted provided.
        /// </summary>
        /// <param name="context">The context containing the direction of the sync</param>        
        /// <param name="relationship">The Sync Relationship</param>
        internal static void UnBlacklistSource(SyncContext context, SyncRelationship relationship)
        {
            if (context.IsSourceDesktop)
            {
                relationship.SyncMask &= ~SyncMask.BlacklistedDesktopItem;
            }
            else
            {
                relationship.SyncMask &= ~SyncMask.BlacklistedDeviceItem;
            }
        }
        
        /// <summary>
        /// Sets the individual sync bits for blacklisting the sync relationship
        /// </summary>
        /// <param name="context">The context containing the direction of the sync</param>
        /// <param name="syncRelationship">The Sync Relationship</param>
        internal static void Blacklist(SyncContext context, ref SyncRelationship syncRelationship)
        {
            if (context.IsSourceDesktop)
            {
                syncRelationship.SyncMask |= SyncMask.BlacklistedDesktopItem;
            }
            else
            {
                syncRelationship.SyncMask |= SyncMask.BlacklistedDeviceItem;
            }
        }

        /// <summary>
        /// Sets the individual sync bits for user-blacklisting the sync relationship.  User-blacklisted items indicate
        /// that the user cannot remove the relationship (except through a factory reset)
        /// </summary>
        /// <param name="syncRelationship">The Sync Relationship</param>
        internal static void MarkUserBlacklisted(SyncRelationship syncRelationship)
        {
            // Both side bits are set along with the user bit, so IsBlacklisted stays true even
            // after BlacklistRemovedItem clears one side.
            syncRelationship.SyncMask |= SyncMask.BlacklistedDesktopItem;
            syncRelationship.SyncMask |= SyncMask.BlacklistedDeviceItem;
            syncRelationship.SyncMask |= SyncMask.UserBlacklistedItem;
        }

        /// <summary>
        /// Indicates whether the relationship can be copied from the given source.  I.e. it's not blacklisted and
        /// it's tagged for that media.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="relationship"></param>
        /// <returns></returns>
        internal static bool IsCopyPermitted(SyncContext context, SyncRelationship relationship)
        {        
            // Blacklisting on either side blocks copies in both directions; tagging is checked
            // only on the source side.
            return ((!SyncMaskHelper.IsBlacklisted(relationship)) && SyncMaskHelper.IsSourceTagged(context, relationship));
        }

        /// <summary>
        /// Sets the Sync Relationship's last sync time to be now
        /// </summary>
        /// <param name="syncRelationship">The sync Relationship</param>
        internal static void MarkSyncd(ref SyncRelationship syncRelationship)
        {
            // Stored as UTC ticks so the value does not depend on the local time zone.
            syncRelationship.LastSyncTimeTicks = DateTime.UtcNow.Ticks;
        }

        /// <summary>
        /// Gets the media id of the media item on the relationship side that is
        /// the source for this sync type;
        /// </summary>
        /// <param name="context"></param>
        /// <param name="syncRelationship"></param>
        /// <returns></returns>
        internal static IntegerMediaId GetSourceMediaId(SyncContext context, SyncRelationship syncRelationship)
        {
            return context.IsSourceDesktop
                       ? syncRelationship.DesktopMediaId
                       : syncRelationship.DeviceMediaId;           
        }

        /// <summary>
        /// Gets the target path for this relationship. Relationship path is updated
        /// with the actual target path once a copy has completed successfully.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="syncRelationship"></param>
        /// <returns></returns>
        internal static IFullPath GetTargetPath(SyncContext context, SyncRelationship syncRelationship)
        {
            return context.IsSourceDesktop
                       ? syncRelationship.DevicePath
                       : syncRelationship.DesktopPath;
        }

        /// <summary>
        /// Updates the device path of a playlist relationship, or marks the relationship
        /// for a rename when the desktop playlist name no longer matches the source item.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="syncRelationship"></param>
        /// <param name="targetMediaItem"></param>
        /// <param name="sourceMediaItem"></param>
        internal static void UpdateDevicePlaylistPath(SyncContext context, SyncRelationship syncRelationship, IMediaItem targetMediaItem, IMediaItem sourceMediaItem)
        {
            if (context.IsSourceDesktop && targetMediaItem is IMusicPlaylist)
            {
                // A rename is detected by comparing with the name stored at the last update. For
                // example, stored "Road" and source "Road Trip" give Rename with a null device
                // path.
                var isRenamed = sourceMediaItem.Name != syncRelationship.DesktopPlaylistName;
                if (isRenamed)
                {
                    syncRelationship.ActionRequired = ActionRequired.Rename;
                    // The old device path is cleared so the renamed playlist is not matched to the
                    // stale file.
                    syncRelationship.DevicePath = null;
                    return;
                }
                syncRelationship.DevicePath = targetMediaItem.FullPathOrNull();
            }
        }

        /// <summary>
        /// Updates the device/desktop media id,path,Item of the target based on the context provided
        /// </summary>
        /// <param name="context"></param>
        /// <param name="syncRelationship"></param>
        /// <param name="targetMediaItem"></param>
        internal static void UpdateTargetItem(SyncContext context, ref SyncRelationship syncRelationship, IMediaItem targetMediaItem)
        {
            if (context.IsSourceDesktop)
            {
                // The cast throws if the target item's id is not an IntegerMediaId.
                syncRelationship.DeviceMediaId = (IntegerMediaId)targetMediaItem.Id;
                syncRelationship.DeviceMediaItem = targetMediaItem;
                syncRelationship.DevicePath = targetMediaItem.FullPathOrNull();
            }
            else
            {
                syncRelationship.DesktopMediaId = (IntegerMediaId)targetMediaItem.Id;
                syncRelationship.DesktopMediaItem = targetMediaItem;
                syncRelationship.DesktopPath = targetMediaItem.FullPathOrNull();
            }
        }

        /// <summary>
        /// Returns the Playlist name for the Desktop item if the passed item is a playlist
        /// </summary>
        /// <param name="mediaItem">The MediaItem</param>
        internal static string GetDesktopPlaylistName(IMediaItem mediaItem)
        {
            var playlist = mediaItem as IMusicPlaylist;
            if (playlist == null)
            {
                // Non-playlists return null, so UpdateItemName clears DesktopPlaylistName for
                // them.
                return null;
            }
            return playlist.Name;
        }

        /// <summary>
        /// Returns the path of the source of the relationship from the context provided.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="syncRelationship"></param>
        /// <returns></returns>
        internal static IFullPath GetSourcePath(SyncContext context, SyncRelationship syncRelationship)
        {
            return context.IsSourceDesktop
                       ? syncRelationship.DesktopPath
                       : syncRelationship.DevicePath;
        }

        /// <summary>
        /// Updates the item name for the sync relationship. This is only done
        /// for the desktop as playlist item names are the same on either side.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="syncRelationship"></param>
        /// <param name="sourceMediaItem"></param>
        internal static void UpdateItemName(SyncContext context, ref SyncRelationship syncRelationship, IMediaItem sourceMediaItem)
        {
            if (context.IsSourceDesktop)
            {
                syncRelationship.DesktopPlaylistName = GetDesktopPlaylistName(sourceMediaItem);
            }
        }

        /// <summary>
        /// Updates the desktop/device media id,path,Item based on the context provided
        /// </summary>
        /// <param name="context"></param>
        /// <param name="syncRelationship"></param>
        /// <param name="sourceMediaItem"></param>
        internal static void UpdateSourceItem(SyncContext context, ref SyncRelationship syncRelationship, IMediaItem sourceMediaItem)
        {
            if (context.IsSourceDesktop)
            {
                syncRelationship.DesktopMediaId = (IntegerMediaId)sourceMediaItem.Id;
                syncRelationship.DesktopMediaItem = sourceMediaItem;
                syncRelationship.DesktopPath = sourceMediaItem.FullPathOrNull();
            }
            else
            {
                syncRelationship.DeviceMediaId = (IntegerMediaId)sourceMediaItem.Id;
                syncRelationship.DeviceMediaItem = sourceMediaItem;
                syncRelationship.DevicePath = sourceMediaItem.FullPathOrNull();
            }
        }

        /// <summary>
        /// Logs a warning if the device creation date has changed after this relationship was
        /// created, as this then indicates we have identified the same file as a different media item.
        /// </summary>
        /// <param name="syncRelationship"></param>
        /// <param name="mediaItem"></param>
        /// <param name="cameraFolderPath"></param>
        public static void UpdateDeviceCreationDate(SyncRelationship syncRelationship, IMediaItem mediaItem, IFolderPath cameraFolderPath)
        {
            var visualMediaItem = mediaItem as IVisualMediaItem;

            if (visualMediaItem != null)
            {
                // Only items stored directly in the camera folder are tracked; items in other
                // folders, or with no path or parent, are left unchanged.
                if ((visualMediaItem.FilePath == null) || (visualMediaItem.FilePath.Parent == null) ||
                    !(visualMediaItem.FilePath.Parent.Equals(cameraFolderPath)))
                {
                    return;
                }

                var originalCreateTicks = syncRelationship.DeviceDateTakenTicks;
                var newCreateTicks = visualMediaItem.DateTaken.Ticks;

                // The new date is always stored, so the next call compares against it and reports
                // a change only once per date change.
                syncRelationship.DeviceDateTakenTicks = newCreateTicks;

                // Zero means no date was recorded yet, so the first date seen is never reported as
                // a change.
                if (originalCreateTicks != 0 && (originalCreateTicks != newCreateTicks))
                {
                    LogManager.FENRETOLogger.WriteToLog(Constants.LogConstants.LOG_ID_DUPLICATE_DISCOVER, string.Format("SYNCMASK - The item {0} has a new creation date.  This relationship will be SPLIT", visualMediaItem.FullPathOrNull()));
                    syncRelationship.HasDeviceDateTakenChanged = true;
                }                
            }
        }

        /// <summary>
        /// Updates the desktop/device path based on the context provided
        /// </summary>
        /// <param name="context"></param>
        /// <param name="syncRelationship"></param>
        /// <param name="targetPath"></param>
        internal static void UpdateTargetPath(SyncContext context, ref SyncRelationship syncRelationship, IFullPath targetPath)
        {
            if (context.IsSourceDesktop)
            {
                syncRelationship.DevicePath = targetPath;

                // A completed copy tags the target side only if the source side was already
                // tagged, so untagged relationships stay untagged.
                if ((syncRelationship.SyncMask & SyncMask.TaggedDesktopItem) != 0)
                {
                    syncRelationship.SyncMask |= SyncMask.TaggedDeviceItem;
                }
            }
            else
            {
                syncRelationship.DesktopPath = targetPath;

                if ((syncRelationship.SyncMask & SyncMask.TaggedDeviceItem) != 0)
                {
                    syncRelationship.SyncMask |= SyncMask.TaggedDesktopItem;
                }
            }
        }

        /// <summary>
        /// Gets the source media item based on the context provided
        /// </summary>
        /// <param name="context"></param>
        /// <param name="syncRelationship"></param>
        /// <returns></returns>
        internal static IMediaItem GetSourceMediaItem(SyncContext context, SyncRelationship syncRelationship)
        {
            return context.IsSourceDesktop ? syncRelationship.DesktopMediaItem : syncRelationship.DeviceMediaItem;
        }

        /// <summary>
        /// Get the target Media item based on the context provided
        /// </summary>
        /// <param name="context"></param>
        /// <param name="syncRelationship"></param>
        /// <returns></returns>
        internal static IMediaItem GetTargetMediaItem(SyncContext context, SyncRelationship syncRelationship)
        {
            return context.IsSourceDesktop ? syncRelationship.DeviceMediaItem : syncRelationship.DesktopMediaItem;
        }

        /// <summary>
        /// Updates the indivual sync mask bits for blacklisting removed items 
        /// </summary>
        /// <param name="context">The context containing the direction of the sync</param>
        /// <param name="syncRelationship">The sync relationship</param>
        public static void BlacklistRemovedItem(SyncContext context, ref SyncRelationship syncRelationship)
        {
            if (context.IsSourceDesktop)
            {
                syncRelationship.DesktopMediaId = null;
                syncRelationship.DesktopMediaItem = null;
                syncRelationship.DesktopPath = null;
                syncRelationship.DesktopPlaylistName = null;

                // Remove the blacklist bits of the removed side, including the user blacklist bit
                syncRelationship.SyncMask &= ~(SyncMask.BlacklistedDesktopItem | SyncMask.UserBlacklistedItem);

                // Mark item only blacklisted on its source, so we don't delete the target (device)
                // if the user only removed it from the Desktop, but left it on the device                
                syncRelationship.SyncMask |= SyncMask.BlacklistedDeviceItem;
            }
            else
            {
                syncRelationship.DeviceMediaId = null;
                syncRelationship.DeviceMediaItem = null;
                // The taken date is reset to 0, so the next device item found starts fresh in
                // UpdateDeviceCreationDate instead of being reported as a split.
                syncRelationship.DeviceDateTakenTicks = 0;
                syncRelationship.DevicePath = null;

                // Remove the blacklist bits of the removed side, including the user blacklist bit
                syncRelationship.SyncMask &= ~(SyncMask.BlacklistedDeviceItem | SyncMask.UserBlacklistedItem);

                // Mark item only blacklisted on its source, so we don't delete the target (desktop)
                // if the user only removed it from the device, but left it on the Desktop
                syncRelationship.SyncMask |= SyncMask.BlacklistedDesktopItem;
            }

            // Cleared in both directions, since the device item the flag described is no longer
            // linked or the desktop side was removed.
            syncRelationship.HasDeviceDateTakenChanged = false;
        }
        #endregion
    }
}
