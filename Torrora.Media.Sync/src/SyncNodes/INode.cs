using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Practices.Unity;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities.Notification;
using Torrora.Media.Library;
using Torrora.Media.Source;
using Torrora.Media.Sync.SyncEngine;
using LibraryStructureChangeEventArgs = Torrora.Media.Library.LibraryStructureChangeEventArgs;

namespace Torrora.Media.Sync.SyncNodes {
    /// <summary>
    /// Indicates the outcome of a request to copy media.
    /// </summary>
    public enum RequestCopyNotification {
        /// <summary>
        /// The device is not connected.
        /// </summary>
        NotConnected, 
        
        /// <summary>
        /// Sync is off, and copies will be pending.
        /// </summary>
        SyncPending,

        /// <summary>
        /// Sync is on, and the copy has begun.
        /// </summary>
        SyncProceeding,

        /// <summary>
        /// Sync is off, and starting the copy failed.
        /// </summary>
        SyncPendingFail,

        /// <summary>
        /// MMC tried to update the library for this transport, 
        /// but the library failed to load.
        /// </summary>
        LibraryFailedToLoad,

        /// <summary>
        /// MMC or SilverStrand tried to open the data source,
        /// but the transport is not available for transfers.
        /// </summary>
        TransportNotAvailable
    }

    /// <summary>
    /// An entity capable of adding and removing media from a set of known devices.
    /// </summary>
    public interface INode {
        /// <summary>
        /// Gets a value indicating whether a data source is linked with this node.
        /// </summary>
        bool IsLinked { get; }

        /// <summary>
        /// Gets an IEnumerable of the available media sources.
        /// </summary>
        IEnumerable<MediaSource> MediaSources { get; }

        /// <summary>
        /// Gets this node's pin.
        /// </summary>
        uint Pin { get; }

        /// <summary>
        /// Delegate notifying that the node has begun to load a data source.
        /// </summary>
        event EventHandler<MediaSourceLoadStartingEventArgs> DataSourceLoadStarting;
        
        /// <summary>
        /// Delegate for notification that a data source has failed to load.
        /// </summary>
        event EventHandler<MediaSourceEventArgs> DataSourceLoadFailed;
        
        /// <summary>
        /// Delegate for notification that a data source has loaded.
        /// </summary>
        event EventHandler<MediaSourceEventArgs> DataSourceLoadComplete;

        /// <summary>
        /// Delegate for notification that a data source has been unloaded.
        /// </summary>
        event EventHandler<MediaSourceEventArgs> DataSourceUnloaded;

        /// <summary>
        /// Delegate for notification that a data source has finished updating.
        /// </summary>
        event EventHandler<MediaSourceEventArgs> DataSourceUpdateComplete;

        /// <summary>
        /// Delegate for notification that a data source has changed.
        /// </summary>
        event EventHandler<LibraryStructureChangeEventArgs> DataSourceLibraryChanged;

        /// <summary>
        /// Is this source instance loaded?
        /// </summary>
        bool IsDataSourceLoaded(MediaSource source);

        /// <summary>
        /// Has this source instance been created?
        /// </summary>
        bool IsDataSourceCreated(MediaSource source);

        /// <summary>
        /// Is this node's work queue connected?
        /// </summary>
        bool IsWorkQueueConnected { get; }

        /// <summary>
        /// Event handler for when this instance's work queue has connected.
        /// </summary>
        event EventHandler WorkQueueConnected;

        /// <summary>
        /// Event handler for when this instance's work queue has disconnected.
        /// </summary>
        event EventHandler WorkQueueDisconnected;

        /// <summary>
        /// Retrieves the device-side data source for MetaMedia synchronization.
        /// </summary>
        /// <remarks>
        /// <para>This function is blocking, it will return
        /// after a Load() method has gone to completion, or has timed out
        /// (typically never)</para>
        /// </remarks>
        /// <typeparam name="T">The type of data source we would like
        /// to retreive.</typeparam>
        /// <param name="source">The data source we want.</param>
        /// <returns>The loaded device-side data source with the given friendly name.</returns>
        T GetDataSource<T>(MediaSource source) where T : IDataSource;

        /// <summary>
        /// Deletes a collection of items from the specified media source.
        /// </summary>
        /// <param name="mediaSource">
        /// The media source that stores the items.
        /// </param>
        /// <param name="mediaItems">
        /// The items to delete.
        /// </param>
        void DeleteItems(MediaSource mediaSource, IEnumerable<IMediaItem> mediaItems);

        /// <summary>
        /// Gets the media source that <paramref name="mediaSource"/> mirrors.
        /// </summary>
        /// <param name="mediaSource">The media source to get the counterpart for</param>
        /// <returns>The media source that <paramref name="mediaSource"/> mirrors, or 
        /// null if none.</returns>
        MediaSource GetAssociatedMediaSource(MediaSource mediaSource);

        /// <summary>
        /// Gets this node's work manager.
        /// </summary>
        INodeWorkManager NodeWorkManager { get; }

        /// <summary>
        /// Gets the host machine's root folder path for this source.
        /// </summary>
        /// <param name="mediaSource">The media source is for.</param>
        /// <returns>The root folder path.</returns>
        IFolderPath GetMediaRootPath(MediaSource mediaSource);

        /// <summary>
        /// Gets a value indicating whether this node is initialized.
        /// </summary>
        bool IsInitialized { get; }

        /// <summary>
        /// Sets a <see cref="MediaSource"/>'s blacklist setting.
        /// </summary>
        /// <param name="mediaSource">
        /// The media source to set the setting for.
        /// </param>
        /// <param name="blacklist">
        /// The new blacklist setting.
        /// </param>
        void SetBlacklistNewDeviceMedia(MediaSource mediaSource, bool blacklist);

        /// <summary>
        /// Gets the setting indicating whether new device media should be blacklisted by
        /// devices sync'ing to this instance.
        /// </summary>
        /// <param name="mediaSource">
        /// The media source to check for the setting.
        /// </param>
        /// <returns>
        /// True if new device media should be blacklisted.
        /// </returns>
        bool ShouldBlacklistNewDeviceMedia(MediaSource mediaSource);

        /// <summary>
        /// Initializes this node instance.
        /// </summary>
        /// <param name="desktopMediaSources">IEnumerable of MediaSources suppoted by this node on Desktops.</param>
        void Initialize(IEnumerable<MediaSource> desktopMediaSources);

        /// <summary>
        /// Gets the data source detectors attached to this node.
        /// </summary>
        IDictionary<MediaSource, IDataSourceDetector> DataSourceDetectors { get; }

        /// <summary>
        /// Gets the dependency injection container for this node.
        /// </summary>
        IUnityContainer Container { get; }

        /// <summary>
        /// Attempts to load a data source for the selected media source.
        /// </summary>
        /// <param name="source">The media source to load.</param>
        /// <param name="token">
        /// The cancellation token to control the cancellation of the load operation.
        /// </param>
        void LoadDataSource(MediaSource source, CancellationToken token);

        /// <summary>
        /// An event that fires when a sync is enabled or disabled.
        /// </summary>
        event EventHandler<SyncEnabledEventArgs> SyncEnabledEvent;

        /// <summary>
        /// Display a notification message for the transport.
        /// </summary>
        /// <param name="message">The message to display.</param>
        void DisplayNotification(NotificationMessage message);
    }
}
