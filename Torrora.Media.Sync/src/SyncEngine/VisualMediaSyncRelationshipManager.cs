using System.Collections.Generic;

using Torrora.Common.Filesystem;
using CalneVio.Common.Extensions;
using CalneVio.Services.Device;
using Torrora.Media.Device;
using Torrora.Media.Sync.SyncNodes;
using Torrora.Media.Videos;
using LibraryStructureChangeEventArgs = Torrora.Media.Library.LibraryStructureChangeEventArgs;

namespace Torrora.Media.Sync.SyncEngine
{
    /// <summary>
    /// Manages SyncRelationships for qualified media items.
    /// </summary>
    /// <remarks>
    /// <para>
    /// This factory was designed to encapsulate the logic for managing <see cref="SyncRelationship"/>s
    /// for visual media item objects. When a <see cref="SyncRelationship"/> must be created
    /// for a visual media item, the specialized properties of <see cref="VisualMediaSyncRelationshipManager"/> 
    /// are used to control the initial state of the <see cref="SyncRelationship"/> and how it
    /// relates to other <see cref="SyncRelationship"/>s. Some examples are when visual media items are:
    /// </para>
    /// <list>
    /// <item>Moved from one folder to another.</item>
    /// <item>Created on either the desktop or a device.</item>
    /// <item>Deleted on either the desktop or a device.</item>
    /// <item>Untagged on either the desktop or a device.</item>
    /// </list>
    /// <para>
    /// A good example of the last point is when a set of media items is imported on a desktop 
    /// that has been Sync'd to a device:  
    /// after the import has finished, a desktop <see cref="Library.LibraryStructureChangeEventArgs"/> event is fired since
    /// the import process added the new files and folders to the desktop media library. 
    /// The <see cref="SyncEngine"/> then handles the library events and uses 
    /// <see cref="MediaSyncRelationshipManager"/> objects to manage the appropriate <see cref="SyncRelationship"/>s
    /// that were added to the desktop library. For visual media items, the properties in
    /// <see cref="VisualMediaSyncRelationshipManager"/> are used so that you end up with 
    /// a <see cref="SyncRelationship"/> for the top level representative folder, but not for
    /// the children files and folders of that folder. This keeps the number of <see cref="SyncRelationship"/>s
    /// small since sync'ing importing media items to a device is the desired behavior. The device
    /// thumbnail media items <see cref="SyncRelationship"/>s will then be created the next time
    /// the thumbnail provider is queried. 
    /// </para>
    /// <para>
    /// It should be noted that the translation of <see cref="IMediaItem"/>s to 
    /// <see cref="SyncRelationship"/>s is encapsulated in <see cref="VisualMediaSyncRelationshipManager"/>.
    /// Quite a bit of complexity is required because <see cref="MediaRelationship"/>s are stored as 
    /// relationships among objects with an immutable identifier, whereas <see cref="SyncRelationship"/>s
    /// are stored as relationships between mutable file paths.
    /// <see cref="MediaRelationship"/>s and <see cref="SyncRelationship"/>s are synchronized by virtue of 
    /// the fact that <see cref="IMediaItem"/> objects are the object in common between the two, so
    /// much of the logic in this class is encapsulated in static members in <see cref="MediaItemExtension"/> 
    /// and <see cref="SyncMask"/>.
    /// </para>
    /// <para>
    /// <b>See Also</b>
    /// See <see cref="MediaSyncRelationshipManager"/> for a description of how implementations of 
    /// <see cref="SyncRelationshipManager"/> are expected to behave in general.
    /// See <see cref="MusicMediaSyncRelationshipManager"/> for a description of how <see cref="SyncRelationship"/>s 
    /// are managed in the case of music media items. In that case, rather than multiple levels of
    /// <see cref="SyncRelationship"/>s for music folders and music media items, there will be a single 
    /// <see cref="SyncRelationship"/> for each music media item. 
    /// </para>
    /// <para>
    /// <b>See Also</b>
    /// See <see cref="SyncRelationship"/>, <see cref="MediaRelationship"/>,
    /// and <see cref="MediaItemTranslator"/>.
    /// </para>
    /// </remarks>
    internal class VisualMediaSyncRelationshipManager : SyncRelationshipManager
    {
        /// <summary>
        /// Initializes a VisualMediaSyncRelationshipManager object.
        /// </summary>
        /// <param name="relationshipFilePath">The path to the SyncRelationship file. 
        /// <see cref="SyncRelationshipManager.RelationshipFilePath"/></param>
        public VisualMediaSyncRelationshipManager(IFilePath relationshipFilePath)
            : base(relationshipFilePath)
        {
            // Empty constructor.
        }

        /// <summary>
        /// See <see cref="SyncRelationshipManager.GetPreferredParentFolder"/>.
        /// </summary>
        public override IFolderPath GetPreferredParentFolder(SyncContext syncContext,
                                                             SyncRelationship relationship,
                                                             IMediaItem mediaItem)
        {
            // Only items that resolve to a full path can be placed under a target root; anything
            // else yields null and the caller gets no preferred folder.
            var mediaItemPath = mediaItem.FullPathOrNull();
            
            // Only handling full paths.
            if (mediaItemPath == null)
            {
                return null;
            }

            // Get the path of all the parent folders of this item's currently assigned parent folder.
            // Start with the current parent folder.
            var parentFolderPath = mediaItemPath.Parent;
            // Stays null unless some ancestor has a relationship with a target path, so an item
            // outside every synced tree returns null.
            IFolderPath preferredParentPath = null;
            // Folder names are pushed while climbing from the nearest parent upward, so ToArray
            // later yields them top-down. For a/b/c/item with a root at a, the stack holds c then
            // b, and ToArray gives b, c.
            var parentFolderPathStack = new Stack<string>();

            // Climbs one ancestor per pass until a root with a target path is found or the file
            // system root is reached.
            while (true)
            {
                // Determine if this is a media tree root, and if this item's source folder has been assigned a target 
                // folder.
                var rootRelationship = FindSyncRelationshipBySourcePath(syncContext, parentFolderPath);

                if (rootRelationship != null)
                {
                    preferredParentPath = 
                        SyncMaskHelper.GetTargetPath(syncContext, rootRelationship) as IFolderPath;
                }

                // ASSUMPTIONS ON INPUT
                // * mediaItem is a descendant of some folder with a SyncRelationship (so that you have a root that 
                // tells you where to the preferred parent should be located)
                // * mediaItem does not have a SyncRelationship itself.

                // If this is a media tree root and that root has a target folder...
                if (rootRelationship != null && preferredParentPath != null)
                {
                    // The root folder's own name is never pushed, because the subpath is rebuilt
                    // relative to the root's target.
                    break;
                }

                // ...otherwise save it so we can combine them together to be a subpath of a specified tree
                // root later.
                if (parentFolderPath != null)
                {
                    // The null check matters because an item at the top level has no parent, and
                    // pushing its name would throw.
                    parentFolderPathStack.Push(parentFolderPath.FolderName);
                }

                // Either still some parents to check or we've reached the top.
                if (parentFolderPath == null || parentFolderPath.IsRoot)
                {
                    break;
                }

                // Get next parent.
                parentFolderPath = parentFolderPath.Parent;
            }

            // Combine this media item's path relative to its source root with its sources root's target
            // path to yield this media item's preferred target subpath relative to its target root.
            if (preferredParentPath != null && parentFolderPathStack.Count > 0)
            {
                // Appends the relative subpath to the root's target. Root target T and stack b, c
                // give T/b/c.
                preferredParentPath = preferredParentPath.Combine<IFolderPath>(parentFolderPathStack.ToArray());
            }

            return preferredParentPath;
        }

        /// <summary>
        /// Some logic is required to ensure that <see cref="MediaSyncRelationshipManager"/> skips <see cref="SyncRelationship"/>s for
        /// visual media items individually and instead makes <see cref="SyncRelationship"/>s for visual media folders. This method
        /// wraps the <see cref="MediaSyncRelationshipManager"/> version of the method and adds special behavior for settings
        /// the <see cref="SyncMask"/> values for <see cref="SyncRelationship"/>s of visual media item's folders, that is, if this
        /// is item is inside a folder that has a <see cref="SyncRelationship"/>, then when a <see cref="SyncRelationship"/> is
        /// required to be added for this item, then make its <see cref="SyncMask"/> be the same as its ancestor folder
        /// (optionally pointed in the opposite direction if this context is doing a device to desktop Sync).
        /// See <see cref="SyncRelationshipManager.UpdateSyncdItem"/>.
        /// </summary>
        public override SyncRelationship UpdateSyncdItem(SyncContext context, IMediaItem sourceItem, IFullPath assignedPath)
        {
            // The item's own relationship is created first, and that is the value returned; the
            // folder handling below only adds a second relationship.
            var relationship = base.UpdateSyncdItem(context, sourceItem, assignedPath);

            // Additional steps to take for visual items so that relationships are at the folder level with the entire folder 
            // inheriting the same properties.
            var visualSourceItem = sourceItem as IVisualMediaItem;
            if (visualSourceItem != null)
            {
                // Get the folder containing the media item, set the relationship for *that* object
                // and mark it with the correct SyncMask. 
                var containingFolder = (IMediaItemProvider)visualSourceItem.Owner; // *Containing* folder in this case
                
                // The folder's assigned path is taken as the parent of the item's assigned path,
                // so the item and its folder stay in the same target folder.
                var containingFolderAssignedPath = assignedPath.Parent;

                var containingFolderRelationship = base.UpdateSyncdItem(context, containingFolder, containingFolderAssignedPath);

                // A mask that is already set is kept, so an explicit tag or blacklist on the
                // folder is never overwritten by inheritance.
                if (!containingFolderRelationship.IsSyncMaskSet)
                {
                    // Mask should become the SyncMask of an existing ancestor folder, if it exists.
                    containingFolderRelationship.SyncMask |= GetInheritedSyncMask(context, containingFolder);
                }
            }

            return relationship;
        }

        /// <summary>
        /// <see cref="SyncRelationshipManager.ApplyRemovedItems"/>. Keep in mind that different media would not 
        /// use this method if they had a different schema. For example, for music storage, there would likely be 
        /// individual files in folders. For video and pictures, folders are being managed, so removing all children 
        /// is automatic.
        /// </summary>
        protected override void ApplyRemovedItems(
            SyncContext context,
            Source.IDataSource dataSource,
            IEnumerable<IDiscreteMediaItem> removedItems)
        {
            foreach (var removedItem in removedItems)
            {
                var removedSyncRelationship = FindSyncRelationship(context, removedItem);

                if (removedSyncRelationship != null)
                {
                    // Only items with an existing relationship are blacklisted. Removing a folder
                    // covers its children, so no per-child walk is done here.
                    BlacklistRemovedItem(context, removedSyncRelationship, null);
                }
            }
        }

        /// <summary>
        /// <see cref="SyncRelationshipManager.ApplyAddedItems"/>.
        /// </summary>
        protected override void ApplyAddedItems(
            SyncContext context,
            IEnumerable<IMediaItem> addedItems,
            bool isForceAddItem,
            bool isAllMediaTagged,
            Source.IDataSource dataSource,
            ref List<SyncRelationship> relationshipsRequiringAction)
        {
            var mediaRootFolderPath = context.SourceNode.GetMediaRootPath(context.SourceMediaSource);

            // True only for a non-desktop source that is not the PlayBook camera roll and is not a
            // forced add. It decides whether device creation dates are recorded.
            var isNotSourceDesktopOrLaptop = (context.IsSourceDesktop == false)
                                             && (context.SourceMediaSource != MediaSource.PlaybookCameraRoll)
                                             && isForceAddItem == false;
                                             

            foreach (var addedItem in addedItems)
            {
                // Handle this scenario:  User imports several sets of files, where each set has subfolders.
                //                        Because of the import process, new files can be interleaved amid the new subfolders
                //                        during a single event. There is no guarantee that all the children
                //                        in a newly added subfolder have been added to the library at this point. 
                //                        A new subfolder shows up in the library in a single event, and then one or more
                //                        immediately subsequent event then include the files that went in this new subfolder.
                //                        Since the desktop library hasn't received all its children at this point, when the
                //                        paths are mapped to the device, the subfolder hasn't had all of its children mapped yet.
                //                        At some point, the desktop library will, however, receive all the children of the new subfolder. We
                //                        accomplish this by basically having all the children in the new sub folder map their """desired SyncMask""" 
                //                        to the top level new folder. New items will check if they are already being Sync'd, and if they are not,
                //                        pull in the new parent's SyncMask. This way, the next time any child is added to the parent, because that
                //                        child also adds its SyncMask to the parent, that solves the dependency violation.
                var visualItem = addedItem as IVisualMediaItem;

                if (visualItem != null)
                {
                    // Walks up the containers that already have relationships and refreshes each
                    // from its current source item. It stops at the first one without a
                    // relationship, so a folder not yet in the library ends the walk.
                    var nextContainerAsItem = visualItem.Owner as IMediaListTreeNode;

                    while (nextContainerAsItem != null)
                    {
                        var nextContainerRelationship = FindSyncRelationship(context, nextContainerAsItem);

                        // Note that the folder will not have been added to the library yet.
                        if (nextContainerRelationship == null)
                        {
                            break;
                        }

                        SyncMaskHelper.UpdateSourceItem(context, ref nextContainerRelationship, nextContainerAsItem);

                        nextContainerAsItem = nextContainerAsItem.ParentList;
                    }
                }

                SyncRelationship newRelationship = null;

                // Even though these items were added to the library, these items may not actually
                // have SyncRelationships as various special cases have modified policy about which
                // types of items should sync. For example, video collection handling changes the
                // Sync policy for videos in folders inside a device library video folder (alternatively
                // its a device operation to Sync all device video folder child videos, too). The desktop
                // does not want those child videos Sync'd in this configuration, so skip making entries for them. This is a
                // logical considerations why SyncRelationship creation for items is
                // more complicated than simply creating SyncRelationship objects for every new item 
                // coming into the library.
                if (context.IsSourceDesktop == false)
                {
                    // Despite the name, this is true for any file, any non-forced add, or the
                    // media root folder itself. Only a forced add of a non-root folder is left
                    // without a mask.
                    var fromCameraFolder =
                        (addedItem is IFileMediaItem || isForceAddItem == false
                         || mediaRootFolderPath.Equals(addedItem.FullPathOrNull()));
                    // On the device side a relationship is always created, even when no mask is
                    // applied below.
                    newRelationship = FindOrCreateSyncRelationship(context, addedItem);

                    // Handle creation dates.
                    if (isNotSourceDesktopOrLaptop)
                    {
                        var deviceCameraFolderPath =
                            context.SourceMediaSource == MediaSource.PictureCamera
                                ? ((IDeviceNode)context.SourceNode).MediaPaths.CameraPictureFolderPath
                                : ((IDeviceNode)context.SourceNode).MediaPaths.CameraVideoFolderPath;
                        // The camera folder is chosen by source: picture camera, otherwise the
                        // video camera folder.
                        SyncMaskHelper.UpdateDeviceCreationDate(newRelationship, addedItem, deviceCameraFolderPath);
                    }

                    // We only set the SyncMask for new items if:
                    //    1) we are syncing from the desktop
                    //    2) we are syncing from the device AND
                    //          the added item is a file OR
                    //          it is a folder that was imported from our camera folder OR
                    //          it came into the desktop as an item explicitly noted as a child to be sync'd
                    //
                    //    #2 so we don't add child folders when we really only want the parent to Sync, but we
                    //       still want to pick up on dependencies between new parent folders and child
                    //       items.
                    if (fromCameraFolder && newRelationship.IsSyncMaskSet == false)
                    {
                        // Given the new relationship, a SyncMask will be set according to what type of SyncContext 
                        // we are in...
                        newRelationship.SyncMask |= GetSyncMaskForNewDeviceItem(context, addedItem, false);
                    }
                }
                else // SyncContext.IsSourceDesktop()
                {
                    var syncMask = GetSyncMaskForNewDesktopItem(context, 
                                                                addedItem,
                                                                isAllMediaTagged,
                                                                dataSource);

                    // On the desktop side a relationship is created only when the mask carries the
                    // desktop tag, so untagged new items get no entry at all.
                    var shouldSync = (syncMask & SyncMask.TaggedDesktopItem) != 0;

                    if (shouldSync)
                    {
                        newRelationship = FindOrCreateSyncRelationship(context, addedItem);
                        newRelationship.SyncMask |= syncMask;
                    }
                }

                if (newRelationship != null)
                {
                    // Runs for both branches, but only when a relationship exists, and each one is
                    // queued for action.
                    UpdateSyncRelationship(context, newRelationship, addedItem);
                    relationshipsRequiringAction.Add(newRelationship);
                }
            }
        }

        protected override void ApplyUpdatedItems(SyncContext context, Library.LibraryStructureChangeEventArgs changeEventArgs, List<SyncRelationship> relationshipsRequiringAction)
        {
            var deviceNode = context.SourceNode as IDeviceNode;

            // Every case except PlayBook videos from the video camera goes through the base
            // handling. A missing device node or device also falls back to it.
            if (context.SourceMediaSource != MediaSource.VideoCamera
                || deviceNode == null
                || deviceNode.Device == null
                || deviceNode.Device.DeviceClass != DeviceClassType.PlayBook)
            {
                base.ApplyUpdatedItems(context, changeEventArgs, relationshipsRequiringAction);
                return;
            }

            ApplyUpdatedPlayBookVideos(context, deviceNode, changeEventArgs, relationshipsRequiringAction);
        }

        // Occurs when a user does the final move of the temporary file to the final location.
        private void ApplyUpdatedPlayBookVideos(
            SyncContext context,
            IDeviceNode deviceNode,
            Library.LibraryStructureChangeEventArgs changeEventArgs,
            List<SyncRelationship> relationshipsRequiringAction)
        {
            var deviceCameraFolder = deviceNode.MediaPaths.CameraVideoFolderPath;

            foreach (var updatedItem in changeEventArgs.DetectedItemsChanges.UpdatedItems)
            {
                var foundRelationship = FindSyncRelationship(context, updatedItem);

                if (foundRelationship != null)
                {
                    UpdateSyncRelationshipForItem(context, foundRelationship, updatedItem);

                    var video = updatedItem as IVideo;

                    if (video != null
                        && video.FilePath != null
                        && video.FilePath.Parent != null
                        && video.FilePath.Parent.Equals(deviceCameraFolder))
                    {
                        // Only videos directly in the device camera folder get their date reset,
                        // taken from LastModified rounded to the nearest second in local time.
                        foundRelationship.DeviceDateTakenTicks =
                            video.LastModified.LocalTimeRoundedToNearestSecond().Ticks;
                    }

                    relationshipsRequiringAction.Add(foundRelationship);
                }
            }
        }

        /// <summary>
        /// <see cref="SyncRelationshipManager.GetSyncMaskForNewDesktopItem"/>.
        /// </summary>
        internal override SyncMask GetSyncMaskForNewDesktopItem(SyncContext context,
                                                                IMediaItem mediaItem,
                                                                bool isAllMediaTagged,
                                                                Source.IDataSource dataSource)
        {
            if (isAllMediaTagged)
            {
                // When all media are tagged, inheritance is bypassed and every item is tagged.
                return SyncMask.TaggedDesktopItem;
            }

            return GetInheritedSyncMask(context, mediaItem);
        }

        protected override void UpdateAllSyncRelationships(SyncContext context, IEnumerable<SyncRelationship> syncRelationships)
        {
            foreach (var relationship in syncRelationships)
            {
                UpdateSyncRelationship(context, relationship, null);
            }
        }

        /// <summary>
        /// <see cref="SyncRelationshipManager.UpdateSyncStateForAllDeviceItems"/>.
        /// </summary>
        protected override void UpdateSyncStateForAllDeviceItems(
            SyncContext deviceToDesktopContext,
            IEnumerable<IMediaItem> allMediaItems,
            bool doInitialBlacklist)
        {
            // This cast assumes the device-to-desktop source is always a device node, and throws
            // otherwise.
            var deviceNode = (IDeviceNode)deviceToDesktopContext.SourceNode;

            // No need to update creation dates for the PlayBook camera roll.
            var isNotPlaybook = deviceToDesktopContext.SourceMediaSource != MediaSource.PlaybookCameraRoll;

            // Always add a device relationship for our media item folders. Because they
            // are by their nature specialized folders (the only files allowed inside) a
            // single entry will handle them as needed. If they already have a relationship,
            // we don't change it and we do not blacklist a camera folder that already
            // exists. Once a media-specific folder has been assigned to blacklist its
            // contents (and subsequently it and all contents are Sync'd to the Desktop
            // upon first connection of a device) all new items descending from it will
            // be sync'd accordingly (initial lister config behavior).
            foreach (var mediaItem in allMediaItems)
            {
                var deviceSyncRelationship = FindOrCreateSyncRelationship(deviceToDesktopContext, mediaItem);

                // Resolved per item but identical each pass. Any source other than the picture
                // camera uses the video camera folder.
                var deviceMediaCameraFolder =
                    deviceToDesktopContext.SourceMediaSource == MediaSource.PictureCamera
                        ? deviceNode.MediaPaths.CameraPictureFolderPath
                        : deviceNode.MediaPaths.CameraVideoFolderPath;

                if (isNotPlaybook)
                {
                    SyncMaskHelper.UpdateDeviceCreationDate(deviceSyncRelationship, 
                                                            mediaItem, 
                                                            deviceMediaCameraFolder);
                }

                var needsInit = false;

                if (deviceToDesktopContext.SourceMediaSource == MediaSource.PictureCamera)
                {
                    needsInit = deviceNode.PictureCameraImportNeedsInitialized;
                }

                if (deviceToDesktopContext.SourceMediaSource == MediaSource.VideoCamera)
                {
                    needsInit = deviceNode.VideoCameraImportNeedsInitialized;
                }

                var mediaItemListItem = mediaItem as IMediaItemList;

                if (mediaItemListItem != null)
                {
                    var path = mediaItemListItem.FullPathOrNull();


                    // For the Explorer Sync model, the root file system item got specifically designated
                    // in the Sync settings with the folder browser. For media, there is no user interaction
                    // with the root views, and Desktop and Carrier are generated by default before the
                    // user has a change to do anything, so this is the only way to say, some a priori
                    // special default thing should happen with the root files system object as opposed
                    // to a device item like Desktop or Carrier.
                    if (needsInit)
                    {
                        // Device node is linked.
                        if (deviceNode.IsLinked 
                            && !mediaItemListItem.IsVirtual 
                            && path != null 
                            && path.Equals(deviceMediaCameraFolder))
                        {
                            // Unblacklist/Tag the camera folder.
                            SyncMaskHelper.UnBlacklist(ref deviceSyncRelationship);
                            // Unblacklisting before tagging leaves the camera folder in a tagged,
                            // non-blacklisted state.
                            SyncMaskHelper.Tag(deviceToDesktopContext, ref deviceSyncRelationship);


                            // Get all media items in this folder with a relationship and unblacklist/tag such a relationship.
                            var mediaItemProvider = (IMediaItemProvider)mediaItem;

                            // Every file already in the camera folder gets the same unblacklisted,
                            // tagged state so existing captures sync on the first link.
                            foreach (var mediaFileItem in mediaItemProvider.GetMediaItems<IFileMediaItem>())
                            {
                                var relationship = FindOrCreateSyncRelationship(deviceToDesktopContext, mediaFileItem);

                                SyncMaskHelper.UnBlacklist(ref relationship);
                                SyncMaskHelper.Tag(deviceToDesktopContext, ref relationship);
                            }

                            if (deviceToDesktopContext.SourceMediaSource == MediaSource.PictureCamera)
                            {
                                // The init flag is cleared so this one-time tagging never runs
                                // again for this device and source.
                                deviceNode.PictureCameraImportNeedsInitialized = false;
                            }

                            if (deviceToDesktopContext.SourceMediaSource == MediaSource.VideoCamera)
                            {
                                deviceNode.VideoCameraImportNeedsInitialized = false;
                            }

                            // Moving to the next item here skips the LinkDrop check below for the
                            // camera folder only.
                            continue;
                        }
                    }

                    // Blacklist path for link drop
                    if (mediaItemListItem.IsVirtual == false && path != null && path.OriginalPath.Contains(@"LinkDrop"))
                    {
                        // Added to the existing mask, so any other bits the relationship already
                        // had are kept.
                        deviceSyncRelationship.SyncMask |= SyncMask.BlacklistedDeviceItem;
                    }
                }
            }
        }

        /// <summary>
        /// <see cref="SyncRelationshipManager.GetSyncMaskForNewDeviceItem"/>.
        /// </summary>
        internal override SyncMask GetSyncMaskForNewDeviceItem(
            SyncContext context,
            IMediaItem mediaItem,
            bool doInitialBlacklist)
        {
            if (doInitialBlacklist && (mediaItem as IVisualMediaItem != null))
            {
                // On the first blacklist pass a visual item is tagged on the device but
                // blacklisted on both sides.
                return (SyncMask.TaggedDeviceItem | SyncMask.BlacklistedDesktopItem | SyncMask.BlacklistedDeviceItem);
            }

            var mediaListItem = mediaItem as IMediaItemList;
            if (mediaListItem != null)
            {
                if (mediaListItem.IsAllMediaList)
                {
                    // The all-media list never gets a mask of its own.
                    return SyncMask.None;
                }
                else
                {
                    if (doInitialBlacklist)
                    {
                        return SyncMask.TaggedDeviceItem;
                    }
                }
            }

            // The default is just to inherit whatever SyncMask works for the enclosing folder.
            return GetInheritedSyncMask(context, mediaItem);
        }

        /// <summary>
        /// Find the closest ancestor <see cref="SyncRelationship"/> and return its filtered <see cref="SyncMask"/> as appropriate for the source context, if any ancestor
        /// <see cref="SyncRelationship"/> is found, otherwise return no <see cref="SyncMask"/>.
        /// </summary>
        /// <returns>
        /// The <see cref="SyncMask"/> associated with the closest ancestor <see cref="SyncRelationship"/>, or
        /// <see cref="SyncMask.None"/> (desktop) or <see cref="SyncMask.BlacklistedDeviceItem"/> (device)
        /// if no <see cref="SyncRelationship"/> exists.
        /// </returns>
        /// <remarks>
        /// The idea is to find an ancestor with a <see cref="SyncRelationship"/> (or get up to the root folder trying
        /// to do that) and then return the <see cref="SyncMask"/> enum as filtered but the appropriate
        /// <see cref="SyncMask"/> that would make that ancestor <see cref="SyncRelationship"/> act the same as the
        /// ancestor. So, in the case of a desktop, it returns
        /// <list type="bullet">
        /// <item>SyncMask.BlacklistedDesktopItem if the ancestor is blacklisted as a desktop item</item>
        /// <item>SyncMask.TaggedDesktopItem if the ancestor is tagged as a desktop item</item>
        /// </list>
        /// The operation is analagous for a device, in which case <see cref="SyncMask.BlacklistedDeviceItem"/> or
        /// <see cref="SyncMask.TaggedDeviceItem"/> is considered as appropriate.
        /// </remarks>
        private SyncMask GetInheritedSyncMask(SyncContext context, IMediaItem mediaItem)
        {
            var fullPath = mediaItem.FullPathOrNull();

            if (fullPath == null)
            {   
                // Inheritance depends on walking path ancestors, so an item without a full path
                // cannot be handled.
                throw new System.InvalidOperationException(@"Should be a file or folder");
            }

            var currentAncestorFolderPath = fullPath.Parent;
            SyncRelationship nearestExistingAncestor;

            while (true)
            {
                nearestExistingAncestor = FindSyncRelationshipBySourcePath(context, currentAncestorFolderPath);

                if (nearestExistingAncestor != null)
                {
                    break;
                }

                if (currentAncestorFolderPath == null || currentAncestorFolderPath.IsRoot)
                {
                    // With no synced ancestor, desktop items are left unmasked while device items
                    // are blacklisted by default.
                    return context.IsSourceDesktop ? SyncMask.None : SyncMask.BlacklistedDeviceItem;
                }

                currentAncestorFolderPath = currentAncestorFolderPath.Parent;
            }

            // Keep only the desktop bits (5) of the ancestor's mask when the source is the desktop,
            // otherwise only the device bits (10).
            return (SyncMask)((int)nearestExistingAncestor.SyncMask & (context.IsSourceDesktop ? 5 : 10));
        }

        /// <summary>
        /// <see cref="SyncRelationshipManager.UpdateCameraImportFolder"/>.
        /// </summary>
        internal override void UpdateCameraImportFolder(
                                MediaSource mediaSource, 
                                FolderPath newBaseImportPath,
                                SyncContext context)
        {
            var deviceNode = context.SourceNode as IDeviceNode;

            if (deviceNode == null)
            {
                return;
            }

            // Each early return below leaves the relationship unchanged when its camera folder,
            // relationship or derivable subpath is missing.
            var oldDeviceCameraFolderPath = deviceNode.GetDeviceCameraPath(mediaSource);

            if (oldDeviceCameraFolderPath == null)
            {
                return;
            }

            // Get the relationship for the device camera folder.
            var deviceCameraFolderMediaId = IntegerLibraryFolderId.GetLibraryFolderIdFromFolder(
                                                    oldDeviceCameraFolderPath);

            var relationship = FindSyncRelationship(context, 
                                                    deviceCameraFolderMediaId,
                                                    oldDeviceCameraFolderPath);

            if (relationship == null)
            {
                return;
            }

            // Get the camera import path for the old camera import root path for the device.
            var cameraImportPath = GetCameraPathRelativeToBaseImportPath(deviceNode.GetImportPath(mediaSource), 
                                                                         relationship.DesktopPath);
            
            // Ignore the case where the old import path isn't one that was created by MediaSync.            
            if (cameraImportPath == null)
            {
                return;
            }

            // The camera subfolder keeps its position under the new base. Old base B, old path
            // B/x/y and new base N give N/x/y.
            var newDesktopCameraPath = newBaseImportPath.CombineFolder(cameraImportPath);

            var desktopMediaId = IntegerFsdsListId.GetIntegerMediaFolderListIdFromFolder(newDesktopCameraPath,
                                                                                         newDesktopCameraPath);

            // Set up this camera import folder for synchronization.
            SyncMaskHelper.UpdateTargetPath(context, ref relationship, newDesktopCameraPath);
            // The desktop id is recomputed from the new path so that it matches the moved target.
            relationship.DesktopMediaId = desktopMediaId;
        }

        // Gets the portion of the camera path that is relative to the base import
        // path assuming that the cameraPath begins with the baseImportPath.
        // (These two paths are assumed to come from the same library.)
        private static string GetCameraPathRelativeToBaseImportPath(
                                  IFolderPath baseDesktopImportPath,
                                  IFullPath cameraPath)
        {
            try
            {
                // Returns null when either path is missing. GetRelativePath's ArgumentException is
                // also mapped to null, which callers read as a path not under the base import
                // folder.
                return (baseDesktopImportPath != null && cameraPath != null) ? 
                            baseDesktopImportPath.GetRelativePath(cameraPath) : null; 
            }
            catch (System.ArgumentException)
            {
                return null;
            }
        }
    }
}
