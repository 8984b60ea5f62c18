/*
 * Exposes music-specific queries to the UI on top of the shared sync proxy: album-art checks,
 * playlist and album lists filtered by device capability, and track listings. It uses the
 * selector, library and destination helpers that the base class caches from the source and
 * destination providers. Wherever the selector is a MusicSelectorCollections, its special
 * playlists are added to the playlist results. A disposed library or selector raises
 * ObjectDisposedException, which each method swallows so that it can return an empty or false
 * result. Unlike the base class, it does not set the base's private disposed latch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torrora.Common.Filesystem;
using Torrora.Media.CommandRunner;
using Torrora.Media.CommandRunner.SyncEvents;
using Torrora.Media.Device;
using Torrora.Media.DataAccess.Accessors;
using Torrora.Media.Music;
using Torrora.Media.Source;
using Torrora.Media.Source.iTunes;
using Torrora.Media.Sync.SyncProviders;
using Torrora.Media.Sync.SyncProviders.Desktop.Source;
using Torrora.Media.Sync.SyncProviders.Desktop.Source.Music;

namespace Torrora.Media.Sync.SyncControllers.DesktopToDevice
{
    /// <summary>
    /// This is a facade that encapsulates access to the media sync controller.
    /// Its purpose is to be wired up to the UI (View/ViewModel), allowing the user
    /// to sync their media. The sync may proceed in the background.
    /// </summary>
    public class MusicSyncProxy : SyncControllerProxy
    {
        /// <summary>
        /// Passed unchanged to every MusicSynchronizer that CreateSynchronizer builds.
        /// </summary>
        private readonly SyncEventManager _syncEventManager;

        /// <summary>
        /// The base constructor validates and caches the providers. The two event managers are only
        /// stored here and passed on when a synchronizer is created.
        /// </summary>
        internal MusicSyncProxy(IProxyOperations controller, ISyncSourceProvider sourceProvider, ISyncDestinationProvider destinationProvider, SyncEventManager syncEventManager, ProgressDataEventManager progressDataEventManager)
            : base(controller, sourceProvider, destinationProvider)
        {
            _syncEventManager = syncEventManager;
            // The source and destination providers don't know about notifications.
            ProgressDataEventManager = progressDataEventManager;
        }

        internal ProgressDataEventManager ProgressDataEventManager { get; private set; }


        /// <summary>
        /// Hides the base Selector with a hard cast, so it throws InvalidCastException if the
        /// source provider's selector does not implement IMusicSelector.
        /// </summary>
        protected new IMusicSelector Selector
        {
            get { return (IMusicSelector)base.Selector; }
        }

        /// <summary>
        /// Hides the base Library with a hard cast. The library must implement IMusicLibrary, or
        /// every member that reads it throws.
        /// </summary>
        protected new IMusicLibrary Library
        {
            get { return (IMusicLibrary)base.Library; }
        }


        public ISynchronizer CreateSynchronizer()
        {
            // Builds a new synchronizer on each call. All of them share the same providers and
            // event managers, so they report progress and sync events through the same channels.
            return new Music.MusicSynchronizer(SourceProvider, DestinationProvider, _syncEventManager, ProgressDataEventManager);
        }

        /// <summary>
        /// Returns true as soon as one selected track meets three conditions: it is already on the
        /// device, it has CopyAlbumArt set, and its assigned folder has no folder.jpg yet. For
        /// example, if two tracks are synced into one folder and that folder lacks the file, the
        /// first of them ends the loop with true.
        /// </summary>
        public bool IsNewAlbumArtAvailable()
        {
            try
            {
                IEnumerable<IMediaItem> itemsForSync = Selector.GetSelectedMediaItems<IMediaItem>();
                foreach (IMediaItem item in itemsForSync)
                {
                    if (IsMediaItemOnDestination(item))
                    {
                        var track = item as IMusicTrack;
                        if (track != null && track.CopyAlbumArt)
                        {
                            IFullPath path = GetAssignedPathForMediaItem(item);
                            if (path != null)
                            {
                                try
                                {
                                    // Checks for folder.jpg next to the track's assigned file, in
                                    // the same directory, rather than at the track's own path.
                                    if (!((IFullPath)path.Parent.Combine<IFilePath>("folder.jpg")).Exists)
                                    {
                                        return true;
                                    }
                                }
                                catch (DriveNotReadyException)
                                {
                                    // A device that is not ready ends the whole scan with false.
                                    // It does not skip to the next item.
                                    return false;
                                }
                            }
                        }
                    }
                }
            }
            catch (ObjectDisposedException)
            {
                // ignored
            }
            return false;
        }

        public IITunesDataSource GetITunesDataSource()
        {
            return Source as IITunesDataSource;
        }

        /// <summary>
        /// Gets the library's lists of type T for the given capability through FilteredMusic. For
        /// playlist types, it then appends the selector's special playlists.
        /// </summary>
        public IList<T> GetList<T>(DeviceCapability deviceCapability) where T : IMediaItemList<IMusicTrack>
        {
            IList<T> lists = new List<T>();
            try
            {
                // The "as" cast yields null when the returned collection is not an IList<T>. In
                // that case the initial empty list is discarded.
                lists = FilteredMusic.GetAllLists<T>(Library, deviceCapability) as IList<T>;
                // True only when T is IMusicPlaylist or a type it derives from. A request for any
                // other list type never receives the special playlists, and that makes the (T)
                // cast below valid.
                if (typeof(T).IsAssignableFrom(typeof(IMusicPlaylist)))
                {
                    var selector = Selector as MusicSelectorCollections;
                    if (selector != null)
                    {
                        // Rebuilds the list if the cast above produced null, so that the special
                        // playlists still have a list to be added to.
                        if (lists == null)
                        {
                            lists = new List<T>();
                        }
                        foreach (var item in selector.SpecialPlaylists.Values)
                        {
                            lists.Add((T)item);
                        }
                    }
                }
            }
            catch (ObjectDisposedException)
            {
            }

            return lists;
        }

        /// <summary>
        /// Unlike GetList, this reads every list of type T straight from the source library and
        /// applies no capability filter. Each candidate, special playlists included, is kept only
        /// if the destination's compatibility check accepts it.
        /// </summary>
        public IList<T> GetSupportedListsForDevice<T>() where T : class, IMediaItemList<IMusicTrack>
        {
            List<T> list = new List<T>();
            try
            {
                var lists = Selector.Source.Library.GetMediaItems<T>();
                foreach (T candidateList in lists)
                {
                    if (IsCompatible(candidateList))
                    {
                        list.Add(candidateList);
                    }
                }

                if (typeof(T).IsAssignableFrom(typeof(IMusicPlaylist)))
                {
                    var selector = Selector as MusicSelectorCollections;
                    if (selector != null)
                    {
                        foreach (var item in selector.SpecialPlaylists.Values)
                        {
                            if (IsCompatible(item))
                            {
                                list.Add((T)item);
                            }
                        }
                    }
                }
            }
            catch (ObjectDisposedException)
            {
            }
            return list;
        }

        /// <summary>
        /// Copies the selection into a new list inside the try, so a disposal during lazy
        /// enumeration is caught here. Items read before the disposal are still returned.
        /// </summary>
        public IList<T> GetSelectedLists<T>() where T : class, IMediaItemList<IMusicTrack>
        {
            List<T> list = new List<T>();
            try
            {
                var selections = Selector.GetSelectedMediaItems<T>();
                foreach (var selected in selections)
                {
                    list.Add(selected);
                }
            }
            catch (ObjectDisposedException)
            {
            }

            return list;
        }

        public bool HasPlaylists(DeviceCapability deviceCapability)
        {
            try
            {
                var selectionList = Selector as MusicSelectorCollections;
                // An empty dictionary stands in when the selector has no special playlists, so
                // FilteredMusic always receives a non-null collection.
                var dictionary = selectionList != null ? selectionList.SpecialPlaylists : new Dictionary<IMediaRef, IMusicPlaylist>();
                return FilteredMusic.HasPlaylists(Library, deviceCapability, dictionary);
            }
            catch (ObjectDisposedException)
            {
            }
            return false;
        }

        /// <summary>
        /// ToList enumerates inside the try. If the library is disposed mid-read, the exception is
        /// caught here and an empty sequence is returned, instead of the exception surfacing later
        /// in the caller's loop.
        /// </summary>
        public IEnumerable<IMusicTrack> GetAllTracks()
        {
            try
            {
                // We take a copy just because we dispose the Library multiple times during the
                //   Device syncing process (sort of Re-open the Library)
                return Library.Tracks.ToList();
            }
            catch (ObjectDisposedException)
            {
            }
            return Enumerable.Empty<IMusicTrack>();
        }
    }
}
