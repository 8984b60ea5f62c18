using System;
using System.Linq;
using Torrora.Media.Common;
using Torrora.Media.Music;

namespace Torrora.Media.Source.Device
{
    /// <summary>
    /// The artist, album and genre collections of the tracks the updater adds and removes (the half of this
    /// class its add and remove paths call).
    /// </summary>
    public partial class DeviceMusicLibraryUpdater
    {
        /// <summary>
        /// The library's collection named as the desktop one, else a new device collection built for it, which
        /// the args report as added; null when the desktop track has none (the library then files the track
        /// under its unknown collection).
        /// </summary>
        private T GetTrackCollection<T>(T desktopCollection, LibraryStructureChangeEventArgs args, Func<T> buildDeviceCollection)
            where T : MusicTrackList
        {
            if (desktopCollection == null)
            {
                return null;
            }

            T collection = Library.GetMediaItems<T>().FirstOrDefault(existing => existing.Name == desktopCollection.Name);
            if (collection == null)
            {
                collection = buildDeviceCollection();
                args.DetectedListChanges.Add(new ListStructureChange { ListId = (IntegerMediaId)collection.Id, ChangeType = ListChangeType.Added });
            }
            return collection;
        }

        /// <summary>
        /// Reports the collection the removed track was in: removed when the track was its last one, else
        /// changed by the track's removal.
        /// </summary>
        private void UpdateArgsForRemovedCollection<T>(T collection, MusicTrack removedTrack, LibraryStructureChangeEventArgs args)
            where T : MusicTrackList
        {
            if (collection == null)
            {
                return;
            }

            args.DetectedListChanges.Add(new ListStructureChange
            {
                ListId = (IntegerMediaId)collection.Id,
                ChangeType = collection.Count == 0 ? ListChangeType.Remove : ListChangeType.Change,
                ListDifference = new ListDifference(Enumerable.Empty<IMediaItem>(), new IMediaItem[] { removedTrack })
            });
        }
    }
}
