/*
 * Base for selectors that track which media items from one data source are chosen for sync;
 * derived classes handle the selection storage and queries. The constructor requires a source with
 * a library and subscribes to its LibraryStructureChanged event, and Dispose with disposing true
 * removes that subscription. Library changes are first offered to PreviewLibraryChange listeners
 * and then passed to the derived OnLibraryStructureChanged. Preview events let listeners weigh in
 * before a select or deselect, and SelectionChanged is raised only while the selector is not
 * disposed.
 */
using System;
using System.Collections.Generic;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;
using Torrora.Media.Source;
using Torrora.Media.Source.Music;
using Torrora.Media.Music;
using System.Runtime.CompilerServices;
using Torrora.Media.Sync.SyncProviders.Desktop.Source;
using Torrora.Media.Sync.SyncProviders.Device.Destination.Music;

namespace Torrora.Media.Sync.SyncProviders
{
    /// <summary>
    /// Defines the base functionality of the media item selector.
    /// </summary>
    /// <typeparam name="TSource">The type of the data source.</typeparam>
    public abstract class MediaSelector<TSource> : DisposableBase, IMediaSelector
        where TSource : DataSource
    {
        /// <summary>
        /// Holds the source whose LibraryStructureChanged event the constructor subscribes to and
        /// Dispose unsubscribes from.
        /// </summary>
        protected TSource _dataSource;
        /// <summary>
        /// Starts false; IsInitialized reports it, and nothing in this class changes it.
        /// </summary>
        protected bool _isInitialized = false;

        /// <summary>
        /// Initializes a new instance of the MediaSelector class.
        /// </summary>
        /// <param name="source">The data source to select from.</param>
        public MediaSelector(TSource source) :
            base()
        {
            Validate.ParamNotNull(source, "source");

            // A source without a library is rejected with an ArgumentOutOfRangeException named
            // after the Library member.
            if (source.Library == null)
            {
                throw new ArgumentOutOfRangeException("source.Library");
            }

            // Set the source
            _dataSource = source;
            // Subscribing in the constructor means the selector reacts to library changes from
            // creation until disposal.
            SubscribeToEvents();
        }

        #region Abstract Accessors/Methods

        public abstract int Count
        {
            get;
        }

        public abstract void SelectItems(IEnumerable<IMediaItem> items);
        public abstract void SelectItem(IMediaItem item, bool selectionThrottled);

        public abstract void DeselectItems(IEnumerable<IMediaItem> items);
        public abstract void DeSelectItem(IMediaItem item, bool selectionThrottled);

        public abstract void Clear();
        public abstract void NotifyListeners();
        public abstract void InitializeWithDestinationContents(ISyncDestinationProvider destinationProvider);

        public abstract IEnumerable<T> GetSelectedMediaItems<T>() where T : class, IMediaItem;
        public abstract IEnumerable<T> GetSelectedMediaItems<T>(IMediaRef parent) where T : class, IMediaItem;
        public abstract IEnumerable<T> GetSelectedMediaItems<T>(bool includeSpecialLists) where T : class, IMediaItem;
        public abstract IEnumerable<T> GetDeSelectedMediaItems<T>() where T : IMediaItem;
        public abstract IEnumerable<IMediaRef> GetUnSelectedMediaIds();
        public abstract bool IsSelected(IMediaItem item);
        protected abstract void SelectItem(IMediaItem item, bool raiseSelectionChanged, bool selectionThrottled);

        protected abstract void OnLibraryStructureChanged(object sender, EventArgs args);

        #endregion

        #region Accessors/Methods

        /// <summary>
        /// Explicit interface implementation that returns the same source as the typed Source
        /// property; both check Validate.NotDisposed before returning.
        /// </summary>
        DataSource IMediaSelector.Source
        {
            get
            {
                Validate.NotDisposed(this);
                return _dataSource;
            }
        }
        public TSource Source
        {
            get
            {
                Validate.NotDisposed(this);
                return _dataSource;
            }
        }

        public bool IsInitialized
        {
            get { return _isInitialized; }
        }

        public void SelectItem(IMediaItem item)
        {
            // These convenience overloads pass false for selectionThrottled.
            SelectItem(item, false);
        }

        public void DeSelectItem(IMediaItem item)
        {
            DeSelectItem(item, false);
        }

        /// <summary>
        /// The base returns null, not an empty sequence, unless a derived class overrides it;
        /// GetOrphanedMedia behaves the same way.
        /// </summary>
        public virtual IEnumerable<T> GetSelectedMediaItems<T>(IntegerFsdsListId parent) where T : class, IMediaItem
        {
            return null;
        }

        #endregion

        #region Methods

        protected virtual bool CanSelectItem(IMediaItem item)
        {
            // Derived classes can override this to add their own test; the base answer depends
            // only on the PreviewSelectItem handlers.
            return this.TryRaiseVetoable(_PreviewSelectItem, new PreviewItemEventArgs(item));
        }

        protected virtual bool CanDeSelectItem(IMediaItem item)
        {
            return this.TryRaiseVetoable(_PreviewDeSelectItem, new PreviewItemEventArgs(item));
        }

        protected void RaiseSelectionChanged(SelectionChangedEventArgs selectionArgs)
        {
            // After disposal the event is skipped without any error.
            if (!IsDisposed)
            {
                this.Raise(_SelectionChanged, selectionArgs);
            }
        }

        /// <summary>
        /// Unlike CanDeSelectItem, this raises the event unconditionally and hands back the args,
        /// so the caller can read whatever the handlers set on them.
        /// </summary>
        protected PreviewItemEventArgs PreviewItemDeSelection(IMediaItem item)
        {
            PreviewItemEventArgs e = new PreviewItemEventArgs(item);
            this.Raise(_PreviewDeSelectItem, e);
            return e;
        }

        public virtual IDictionary<IMediaRef, OrphanedFsdsItemData> GetOrphanedMedia<T>() where T : class, IMediaRef
        {
            return null;
        }
        #endregion

        #region Event Subscriptions

        private void OnLibraryStructureChangedInternal(object sender, EventArgs args)
        {
            LibraryStructureChangeEventArgs lscea = args as LibraryStructureChangeEventArgs;

            // Only LibraryStructureChangeEventArgs with a non-null AllMediaItemsListChanges reach
            // PreviewLibraryChange. Other arguments go straight to the derived handler, which is
            // called in every case after the preview.
            if (lscea != null && lscea.AllMediaItemsListChanges != null)
            {
                this.Raise(_PreviewLibraryChange, lscea);
            }

            OnLibraryStructureChanged(sender, args);
        }

        private void SubscribeToEvents()
        {
            _dataSource.LibraryStructureChanged += OnLibraryStructureChangedInternal;
        }

        private void UnSubscribeFromEvents()
        {
            _dataSource.LibraryStructureChanged -= OnLibraryStructureChangedInternal;
        }

        #endregion

        #region Event Definitions

        private EventHandler<PreviewItemEventArgs> _PreviewSelectItem;
        public event EventHandler<PreviewItemEventArgs> PreviewSelectItem
        {
            // Synchronized locks on the selector instance, so concurrent add and remove calls on
            // its events cannot lose a handler during the read-modify-write of the delegate field.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { _PreviewSelectItem += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { _PreviewSelectItem -= value; }
        }

        private EventHandler<PreviewItemEventArgs> _PreviewDeSelectItem;
        public event EventHandler<PreviewItemEventArgs> PreviewDeSelectItem
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { _PreviewDeSelectItem += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { _PreviewDeSelectItem -= value; }
        }

        private EventHandler<SelectionChangedEventArgs> _SelectionChanged;
        public event EventHandler<SelectionChangedEventArgs> SelectionChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { _SelectionChanged += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { _SelectionChanged -= value; }
        }

        private EventHandler<LibraryStructureChangeEventArgs> _PreviewLibraryChange;
        public event EventHandler<LibraryStructureChangeEventArgs> PreviewLibraryChange
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { _PreviewLibraryChange += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { _PreviewLibraryChange -= value; }
        }        
        #endregion

        #region Cleanup Methods

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only the managed path unsubscribes; when disposing is false, the source keeps
                // its reference to this handler.
                UnSubscribeFromEvents();
            }

            base.Dispose(disposing);
        }

        #endregion
    }
}
