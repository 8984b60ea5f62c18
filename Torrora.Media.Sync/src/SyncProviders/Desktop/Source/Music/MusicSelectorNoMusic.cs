/*
 * Keeps music out of a sync entirely. Every override either does nothing or returns an empty or
 * zero result, so no track or list is ever reported as selected, unselected or missing, and the
 * special device-selected and discovered playlists are never built.
 */
using System.Collections.Generic;
using Microsoft.Practices.Unity;
using Torrora.Media.Source;
using Torrora.Media.Source.Music;
using Torrora.Media.Music;
using System.Linq;

namespace Torrora.Media.Sync.SyncProviders.Desktop.Source.Music
{
    internal class MusicSelectorNoMusic : MusicSelector
    {
        public MusicSelectorNoMusic(DataSource source, IUnityContainer container)
            : base(source, container)
        { }

	    protected override void InitializeTrackSelection(IEnumerable<IntegerTrackId> existingTracks)
        { }

        protected override int GetSelectedTrackCount()
        {
            return 0;
        }

        protected override bool IsTrackSelected(IMediaItem mediaItem)
        {
            return false;
        }

        /// <summary>
        /// Returning false means no item is ever reported as missing, even when the library lacks
        /// it.
        /// </summary>
        protected override bool ItemIsMissingFromLibrary(IMediaItem item)
        {
            // Never Sync Music
            return false;
        }

        /// <summary>
        /// A new empty SelectionChangedEventArgs is returned, so anything the caller collected in
        /// selectionArgs is not passed back. SelectList and DeSelectItem behave the same way.
        /// </summary>
        protected override SelectionChangedEventArgs SelectTrack(IMusicTrack track, SelectionChangedEventArgs selectionArgs, bool raiseSelectionChanged)
        {
            return new SelectionChangedEventArgs();
        }

        protected override SelectionChangedEventArgs SelectList(IMediaItemList<IMusicTrack> list, SelectionChangedEventArgs selectionArgs, bool raiseSelectionChanged)
        {
            return new SelectionChangedEventArgs();
        }

        protected override void AddTrack(IMusicTrack track, SelectionChangedEventArgs args)
        {            
        }

        protected override void RemoveTrack(IMusicTrack track, SelectionChangedEventArgs args)
        {
        }

        protected override void HandleChangesToItem(IMusicTrack track, IMusicLibrary updatedLibrary, int refCountDiff, SelectionChangedEventArgs selectionArgs)
        {
        }

        protected override void SetTrackSelections(System.Collections.Generic.IEnumerable<IntegerTrackId> existingTracks)
        {
            // No Track selection in MusicSelectorNoMusic
            return;
        }

        /// <summary>
        /// Unlike MusicSelectorCollections, this accepts any item type without logging or throwing.
        /// </summary>
        protected override SelectionChangedEventArgs DeSelectItem(IMediaItem item, bool raiseSelectionChanged, bool selectionThrottled)
        {
            return new SelectionChangedEventArgs();
        }

        public override IEnumerable<T> GetSelectedMediaItems<T>(bool includeSpecialLists)
        {
            return Enumerable.Empty<T>();
        }

        public override IEnumerable<T> GetDeSelectedMediaItems<T>()
        {
            return Enumerable.Empty<T>();
        }

        /// <summary>
        /// Since this and GetDeSelectedMediaItems are both empty, no item is reported as
        /// unselected.
        /// </summary>
        public override IEnumerable<IMediaRef> GetUnSelectedMediaIds()
        {
            return Enumerable.Empty<IMediaRef>();
        }

        protected override void SetDeviceSelectedTracks()
        { }

        protected override void SetDiscoveredTracks()
        { }
    }
}
