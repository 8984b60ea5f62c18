/*
 * Contract for the source-side media selection. Items are selected or deselected singly or in
 * batches, optionally throttled, and cleared. The selector raises SelectionChanged, preview events
 * for selecting, deselecting and library changes. It is linked to a destination through
 * InitializeWithDestinationContents. It can list selected media (all, under a parent, or with
 * special lists), deselected items, unselected ids and orphaned media of a given ref type.
 */
using System;
using System.Collections.Generic;
using Torrora.Media.Source;
using Torrora.Media.Sync.SyncProviders.Desktop.Source;

namespace Torrora.Media.Sync.SyncProviders
{
  public interface IMediaSelector : IDisposable
  {
    DataSource Source { get; }

    event EventHandler<SelectionChangedEventArgs> SelectionChanged;
    event EventHandler<PreviewItemEventArgs> PreviewSelectItem;
    event EventHandler<PreviewItemEventArgs> PreviewDeSelectItem;
    event EventHandler<LibraryStructureChangeEventArgs> PreviewLibraryChange;

    bool IsInitialized { get; }

    void SelectItems( IEnumerable<IMediaItem> items );
    void SelectItem( IMediaItem item );
    void SelectItem( IMediaItem item, bool throttleSelection );
    void DeselectItems( IEnumerable<IMediaItem> items );
    void DeSelectItem( IMediaItem item );
    void DeSelectItem( IMediaItem item, bool throttleSelection );
    void Clear();

    void InitializeWithDestinationContents( ISyncDestinationProvider destinationProvider );

    IEnumerable<T> GetSelectedMediaItems<T>() where T : class, IMediaItem;
    IEnumerable<T> GetSelectedMediaItems<T>( IMediaRef parent ) where T : class, IMediaItem;
    IEnumerable<T> GetSelectedMediaItems<T>( bool includeSpecialLists ) where T : class, IMediaItem;

    /// <summary>
    /// Unlike the other queries here, T need not be a class.
    /// </summary>
    IEnumerable<T> GetDeSelectedMediaItems<T>() where T : IMediaItem;

    bool IsSelected( IMediaItem item );
    void NotifyListeners();

    IEnumerable<IMediaRef> GetUnSelectedMediaIds();

    /// <summary>
    /// Keyed by media ref, with each value holding OrphanedFsdsItemData.
    /// </summary>
    IDictionary<IMediaRef, OrphanedFsdsItemData> GetOrphanedMedia<T>() where T : class, IMediaRef;
  }
}
