#region Using Directives

using System.Collections.Generic;
using System.Linq;
using Torrora.Application.Logging;
using Torrora.Common.Filesystem;
using CalneVio.Common.Extensions;
using Torrora.Media.Common;
using Torrora.Media.Music;
using Torrora.Media.Source;
using Torrora.Media.Source.Device;
using Torrora.Media.Sync.Exceptions;
using Torrora.Media.Sync.SyncEngine.Helpers;
using Torrora.Media.Sync.SyncEngine.Operations;
using Torrora.Media.Sync.SyncNodes;

#endregion

namespace Torrora.Media.Sync.SyncEngine
{
    ///<summary>
    /// Manages all the <see cref="SyncRelationship"/>s for a single type of <see cref="MediaSource"/>
    ///</summary>
    internal class MusicSyncRelationshipManager : SyncRelationshipManager
    {
        #region Constructors

        /// <summary>
        /// creates new syncrelationshipmanager
        /// </summary>
        /// <param name="relationshipFilePath">file path of syncrelationships</param>
        public MusicSyncRelationshipManager(IFilePath relationshipFilePath)
            : base(relationshipFilePath)
        {
        }

        #endregion Constructors

        #region Handling Library Changes

        #region Private Methods

        /// <summary>
        /// Returns the other desktop music library, the one that is not the target of this context,
        /// so device items can be checked against it. Returns null when the target is not a desktop
        /// music source or the other library's data source is not present on the desktop node.
        /// </summary>
        private IMediaLibrary GetSecondaryDesktopMusicLibrary(SyncContext context)
        {
            // Get the desktop music library that is there is such a library that is also visible on the device + it is a different library
            if (context.TargetMediaSource != MediaSource.DesktopMediaCollection && context.TargetMediaSource != MediaSource.DesktopPlayer)
            {
                return null;
            }
            // The two desktop music sources are each other's counterpart: a DesktopPlayer target
            // looks in DesktopMediaCollection, and the other way round.
            MediaSource desktopMusicSource = context.TargetMediaSource == MediaSource.DesktopMediaCollection ? MediaSource.DesktopPlayer : MediaSource.DesktopMediaCollection;
            IDataSource dataSource = ((INode)context.DesktopNode).GetDataSource<IDataSource>(desktopMusicSource);
            return dataSource != null ? dataSource.Library : null;
        }

        /// <summary>
        /// Blocks a device file item that has no desktop counterpart in this relationship but does
        /// match an item in the secondary library. Without the block the item would also be copied
        /// into that library.
        /// </summary>
        private static void BlockDeviceMusicItemIfNecessary(SyncContext deviceToDesktopContext, IMediaLibrary secondaryMusicLibrary, SyncRelationship relationship)
        {
            // If this is not already blacklisted:
            // If we have a device music media item, but no desktop music item and this media item is also present in the other desktop library, then add the item to the blacklist, otherwise this item also gets synced to the other desktop library 
            if ((relationship.SyncMask & SyncMask.BlacklistedDeviceItem) != 0 || !(relationship.DeviceMediaItem is IFileMediaItem) || relationship.DesktopMediaItem != null)
            {
                return;
            }

            // Callers pass a non-null secondaryMusicLibrary; this line does not check it.
            IMediaItem secondaryDesktopItem = secondaryMusicLibrary.FindMatchingMediaItem(relationship.DeviceMediaItem);
            if (secondaryDesktopItem != null)
            {
                SyncMaskHelper.Blacklist(deviceToDesktopContext, ref relationship);
            } 
        }

        #region Overrides of SyncRelationshipManager

        /// <summary>
        /// First pass blacklists every removed item that has a relationship and collects the
        /// folder.jpg paths of removed device tracks. The second pass then checks each collected
        /// art path once, because the HashSet drops the duplicates left by several tracks from the
        /// same album.
        /// </summary>
        protected override void ApplyRemovedItems(SyncContext context, IDataSource dataSource, IEnumerable<IDiscreteMediaItem> removedItems)
        {
            // If the removed item is a music track, determine removed folder.jpg files
            var removedFolderJpgFilePaths = new HashSet<IFilePath>();

            foreach (var removedItem in removedItems)
            {
                var relationship = FindSyncRelationship(context, removedItem);
                if (relationship != null)
                {
                    BlacklistRemovedItem(context, relationship);

                    if (removedItem is DeviceMusicTrack)
                    {
                        // The art path is taken from the removed track itself, so it can still be
                        // worked out after the track has left the library.
                        removedFolderJpgFilePaths.Add(((MusicTrack)removedItem).FolderJpgFilePath());
                    }
                }
            }

            var library = dataSource.Library;

            foreach (var removedFolderJpgFilePath in removedFolderJpgFilePaths)
            {
                var relationship = FindSyncRelationshipBySourcePath(context, removedFolderJpgFilePath);
                if (relationship != null)
                {
                    // The art is only blacklisted when the device library says it can no longer
                    // exist; art still used by other tracks stays.
                    BlacklistMissingAlbumArt(context, relationship, library, removedFolderJpgFilePath);
                }
            }
        }

        /// <summary>
        /// Device items always get a relationship. Desktop items get one only when they are judged
        /// tagged for sync. Every created or updated relationship is appended to
        /// relationshipsRequiringAction.
        /// </summary>
        protected override void ApplyAddedItems(SyncContext context, 
            IEnumerable<IMediaItem> addedItems,
            bool isForceAddItem,
            bool isAllMediaTagged,
            IDataSource dataSource,
            ref List<SyncRelationship> relationshipsRequiringAction)
        {
            // Stays null unless the target is one of the desktop music sources; in that case the
            // cross-library blocking below is skipped.
            var secondaryMusicLibrary = GetSecondaryDesktopMusicLibrary(context);

            // Set of the added items, used to skip playlist tracks that this loop already handles
            // directly.
            var addedItemSet = new HashSet<IMediaItem>(addedItems);

            foreach (var addedItem in addedItems)
            {
                SyncRelationship relationship = null;
                if (!context.IsSourceDesktop)
                {
                    // Force Add Enabled for all device items except folder.jpgs
                    var isForceAdd = !(addedItem is IFileMediaItem) && isForceAddItem;

                    relationship = FindOrCreateSyncRelationship(context, addedItem);

                    // An existing mask is never overwritten, so an earlier user decision survives
                    // a re-add.
                    if (!isForceAdd && !relationship.IsSyncMaskSet)
                    {
                        // Blacklist device music item, except when it is in the playlists folder or force add is enabled
                        relationship.SyncMask |= GetSyncMaskForNewDeviceItem(context, addedItem, false);
                    }

                    if (secondaryMusicLibrary != null)
                    {
                        BlockDeviceMusicItemIfNecessary(context, secondaryMusicLibrary, relationship);
                    }
                }
                else
                {
                    var syncMask = GetSyncMaskForNewDesktopItem(context, addedItem, isAllMediaTagged, dataSource);
                    // If we have decided that the item needs tagging then create a relationship
                    if ((syncMask & SyncMask.TaggedDesktopItem) != 0)
                    {
                        relationship = FindOrCreateSyncRelationship(context, addedItem);
                        relationship.SyncMask |= syncMask;
                    }
                }

                if (relationship != null)
                {
                    // UpdateSyncRelationship runs before the relationship is queued, so the queued
                    // entry carries the item's current state.
                    UpdateSyncRelationship(context, relationship, addedItem);
                    relationshipsRequiringAction.Add(relationship);

                    // If we have a playlist, makes sure all its tracks are processed even if they have not changed in the library
                    if (addedItem is IMusicPlaylist && SyncMaskHelper.IsSourceTagged(context, relationship) && !SyncMaskHelper.IsBlacklisted(relationship))
                    {
                        // A tagged, non-blacklisted playlist pulls in its unchanged tracks as
                        // well. Without this, those tracks would never sync, because no change
                        // event arrives for them.
                        foreach (var musicTrack in ((IMusicPlaylist)addedItem).Items)
                        {
                            // Tracks that were added themselves are already handled
                            if (!addedItemSet.Contains(musicTrack))
                            {
                                var musicTrackRelationship = FindOrCreateSyncRelationship(context, musicTrack);
                                // Un-blacklisting the track on the source side lets it follow the
                                // playlist even if it was blocked before.
                                SyncMaskHelper.UnBlacklistSource(context, musicTrackRelationship);
                                relationshipsRequiringAction.Add(musicTrackRelationship);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Order of checks: tag-all first, then tracks whose album, genre or artist (or the
        /// library-wide lists) is tagged, then playlists through the playlists folder. Anything
        /// else comes back as the empty mask, meaning it waits to be tagged.
        /// </summary>
        internal override SyncMask GetSyncMaskForNewDesktopItem(SyncContext context, IMediaItem mediaItem, bool isAllMediaTagged, IDataSource dataSource)
        {
            if (isAllMediaTagged)
            {
                return SyncMask.TaggedDesktopItem;
            }

            var musicTrack = mediaItem as IMusicTrack;
            if (musicTrack != null)
            {
                // When the parent ie playlist, album, artist or genre of the track is already tagged for sync then sync this item by default
                var musicLibrary = (IMusicLibrary) dataSource.Library;
                if (IsMusicCollectionTagged(context, musicTrack.Album) ||
                    IsMusicCollectionTagged(context, musicTrack.Genre) ||
                    IsMusicCollectionTagged(context, musicTrack.Artist) ||
                    IsMusicCollectionTagged(context, musicLibrary.AlbumsList) ||
                    IsMusicCollectionTagged(context, musicLibrary.ArtistsList) ||
                    IsMusicCollectionTagged(context, musicLibrary.GenresList))
                {
                    return SyncMask.TaggedDesktopItem;
                }
            }

            if (mediaItem is IMusicPlaylist)
            {
                var musicLibrary = (IMusicLibrary) dataSource.Library;
                
                // When the playlists folder is already tagged then sync any new playlist, otherwise wait for it to be tagged
                return IsMusicCollectionTagged(context, musicLibrary.PlaylistsList) ? SyncMask.TaggedDesktopItem : default(SyncMask);
            }

            return default(SyncMask);
        }

        /// <summary>
        /// A relationship with no source id is handled here and never passed to the base. Only
        /// device-side folder.jpg entries get extra work: they are blacklisted once the art can no
        /// longer exist.
        /// </summary>
        protected override bool UpdateSourceMediaItem(SyncContext context, IntegerMediaId sourceMediaId, IFullPath sourceMediaPath, IMediaLibrary library, SyncRelationship syncRelationship, out IMediaItem sourceMediaItem)
        {
            sourceMediaItem = null;

            // Note a relationship for an expandable item such as album art that is not visible on the media source (device)
            // will not have any SourceMediaId
            if (sourceMediaId == null)
            {
                // we only do album art operations if the source is the device
                if (!context.IsSourceDesktop && context.SourceMediaSource == MediaSource.Device)
                { 
                   // If we do not have a media id then try to find out using the media path
                    var sourceFilePath = sourceMediaPath as IFilePath;
                    // The file name is compared ignoring case and culture, so any casing of
                    // folder.jpg matches.
                    if (sourceFilePath != null && sourceFilePath.FileName.EqualIgnoreCaseAndCulture("folder.jpg"))
                    {
                        // Note we get folder.jpgs in the new file but not deleted when the last media item referencing it is deleted
                        // Make sure we delete these when they are no longer referenced
                        BlacklistMissingAlbumArt(context, syncRelationship, library, sourceFilePath);
                    }
                }
                return false;
            }
            return base.UpdateSourceMediaItem(context, sourceMediaId, sourceMediaPath, library, syncRelationship, out sourceMediaItem);
        }

        /// <summary>
        /// Only desktop-sourced, expandable, source-tagged relationships can yield an expanded
        /// item; the album art lookup runs last, only when the cheaper checks have passed.
        /// </summary>
        private bool TryGetExpandedItem(SyncContext context, SyncRelationship syncRelationship, out IMediaItem expandedItem)
        {
            expandedItem = null;
            return context.IsSourceDesktop && (syncRelationship.IsExpandableItem) && SyncMaskHelper.IsSourceTagged(context, syncRelationship) && TryGetAlbumArt(context, syncRelationship, out expandedItem);
        }

        private bool TryGetAlbumArt(SyncContext context, SyncRelationship syncRelationship, out IMediaItem expandedItem)
        {
            expandedItem = null;
            var track = syncRelationship.DesktopMediaItem as IMusicTrack;
            if (track != null)
            {
                var sourceDataSource = context.SourceNode.GetDataSource<IDataSource>(context.SourceMediaSource);
                // The track is looked up again in the source library by the source id, so its
                // supporting album art comes from the source side.
                var sourceMusicTrack = sourceDataSource.Library.GetItemOrNull(SyncMaskHelper.GetSourceMediaId(context, syncRelationship)) as IMusicTrack;
                var albumArt = sourceMusicTrack != null ? (IMusicAlbumArt)sourceMusicTrack.SupportingItem : null;
                if (albumArt != null)
                {
                    var artRelationship = FindSyncRelationship(context, albumArt);
                    // Art counts as new only when it has no relationship or is not yet
                    // source-tagged; this prevents queuing the same art twice.
                    if ((artRelationship == null) || !SyncMaskHelper.IsSourceTagged(context, artRelationship))
                    {
                        expandedItem = albumArt;
                        return true;
                    } 
                }
            }
            return false;
        }

        /// <summary>
        /// If the source is the desktop, update them and their expanded items if tagged
        /// </summary>
        /// <param name="context"></param>
        /// <param name="syncRelationships"></param>
        protected override void UpdateAllSyncRelationships(SyncContext context, IEnumerable<SyncRelationship> syncRelationships)
        {
            // Expanded items are collected first and queued in one AddItemsForSync call after
            // every relationship has been updated.
            var expandedItems = new List<IMediaItem>();

            foreach (var syncRelationship in syncRelationships)
            {
                UpdateSyncRelationship(context, syncRelationship, null);
                IMediaItem expandedItem;
                if (TryGetExpandedItem(context, syncRelationship, out expandedItem))
                {
                    expandedItems.Add(expandedItem);
                }
            }
            AddItemsForSync(context, expandedItems);
        }

        /// <summary>
        /// update the sync state of all library music items
        /// </summary>
        /// <param name="deviceToDesktopContext"></param>
        /// <param name="allMediaItems"></param>
        protected override void UpdateSyncStateForAllDeviceItems(SyncContext deviceToDesktopContext, IEnumerable<IMediaItem> allMediaItems, bool doInitialBlacklist)
        {
            // Get the desktop music library that is there is such a library that is also visible on the device + it is a different library
            var secondaryMusicLibrary = GetSecondaryDesktopMusicLibrary(deviceToDesktopContext);

            foreach (var mediaItem in allMediaItems)
            {
                var relationship = FindOrCreateSyncRelationship(deviceToDesktopContext, mediaItem);

                // Only relationships without a mask get the default device mask, which is both
                // blacklist bits.
                if (!relationship.IsSyncMaskSet)
                {
                    relationship.SyncMask |= GetSyncMaskForNewDeviceItem(deviceToDesktopContext, mediaItem, doInitialBlacklist);
                }

                // Only when not doing the initial blacklist and there is a secondary desktop music library
                if (!doInitialBlacklist && secondaryMusicLibrary != null)
                {
                    BlockDeviceMusicItemIfNecessary(deviceToDesktopContext, secondaryMusicLibrary, relationship);
                }
            }
        }

        /// <summary>
        /// Blacklist a media item that has been moved or deleted along with any other related blacklisted items
        /// </summary>
        /// <param name="context"></param>
        /// <param name="syncRelationship"></param>
        /// <param name="library"></param>
        /// <param name="artFilePath"></param>
        public void BlacklistMissingAlbumArt(SyncContext context, SyncRelationship syncRelationship, IMediaLibrary library, IFullPath artFilePath)
        {
            var deviceMusicLibrary = library as DeviceMusicLibrary;

            // If we have a deviceMusicLibrary which says we can't find the given path then we can conclude we've lost our art.
            if (deviceMusicLibrary != null && !deviceMusicLibrary.CouldAlbumArtExist(artFilePath as IFilePath))
            {
                BlacklistRemovedItem(context, syncRelationship, artFilePath);
            } 
        }

        internal override SyncMask GetSyncMaskForNewDeviceItem(SyncContext context, IMediaItem mediaItem, bool doInitialBlacklist)
        {
            // Every new device music item starts blacklisted in both directions, whatever
            // doInitialBlacklist is.
            return SyncMask.BlacklistedDeviceItem | SyncMask.BlacklistedDesktopItem;
        }

        #endregion
        #endregion

        #region Blacklisting/Untagging missing items

        /// <summary>
        /// A collection counts only when it is source-tagged and not blacklisted; a null collection
        /// never counts.
        /// </summary>
        private bool IsMusicCollectionTagged(SyncContext context, IMediaItemList<IMusicTrack> musicCollection)
        {
            // When a parent playlist, album, artist or genre of the track is already tagged for sync then sync this item by default
            if (musicCollection == null)
            {
                return false;
            }

            var relationship = FindSyncRelationship(context, musicCollection);

            return (relationship != null) && SyncMaskHelper.IsSourceTagged(context, relationship) && !SyncMaskHelper.IsBlacklisted(relationship);
        }

        #endregion

        /// <summary>
        /// Expanded album art goes into the folder of the first album track that has a
        /// relationship. Returns null when no track has one, or when that track has no device path.
        /// </summary>
        public override IFolderPath GetPreferredParentFolder(SyncContext syncContext, SyncRelationship relationship, IMediaItem mediaItem)
        {
            if (relationship.IsExpandedItem && syncContext.IsSourceDesktop && mediaItem is MusicAlbumArt)
            {
                var musicAlbumArt = (MusicAlbumArt)mediaItem;
                var musicAlbum = musicAlbumArt.Album;

                foreach (var track in musicAlbum.Items)
                {
                    var trackRelationship = FindSyncRelationship(syncContext, track);
                    if (trackRelationship != null)
                    {
                        var devicePath = trackRelationship.DevicePath;
                        return devicePath != null ? devicePath.Parent : null;
                    }
                }
            }
            return null;
        }

        #endregion
    }
}
