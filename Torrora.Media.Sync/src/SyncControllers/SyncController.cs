using System;
using System.Collections.Generic;
using System.Threading;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;
using Torrora.Media.CommandRunner.SyncEvents;
using Torrora.Media.Common;
using Torrora.Media.Device;
using Torrora.Media.Source;
using Torrora.Media.Sync.SyncControllers.DesktopToDevice;
using Torrora.Media.Sync.SyncControllers.DesktopToDevice.Music;
using Torrora.Media.Sync.SyncProviders;
using CalneVio.Services.Tasks;
using CalneVio.Services.Tasks.Runner;
using Torrora.Media.Sync.SyncProviders.Device.Destination;
using Torrora.Media.Sync.SyncProviders.Device.WindowsPortableDevices;

namespace Torrora.Media.Sync.SyncControllers
{
  /// <summary> * This controller will use various Proxies, I/F implementations,
  /// * etc., to perform Sync-specific SourceProvider and DestinationProvider
  /// * operations, the responsibility of which it delegates to each Proxy.
  /// * Do not use this object outside of the Sync.
  /// </summary>
  public class SyncController : DisposableBase, ISyncController, IProxyOperations
  {
    #region Fields

    /// <summary>
    /// Both providers are swapped only under _providerLock; readers outside the lock may briefly
    /// see the older value.
    /// </summary>
    private ISyncDestinationProvider _destinationProvider;
    private ISyncSourceProvider _sourceProvider;
    private readonly object _providerLock = new object();
    private readonly object _throttlelock = new object();
    /// <summary>
    /// Collects throttled selection changes and raises them as one event once a second passes with
    /// no new change.
    /// </summary>
    private readonly System.Timers.Timer _selectionEventsThrottleTimer;
    /// <summary>
    /// Accumulates throttled changes; it is replaced, never cleared, when the timer fires, so
    /// raised args are not mutated afterwards.
    /// </summary>
    private SelectionChangedEventArgs _selectionChangedEventArgs;
    private readonly IProxyFactory _proxyFactory;
    private readonly SyncEventManager _syncEventManager;
    /// <summary>
    /// Single-runner pool, so destination updates for selection changes run one at a time in
    /// scheduling order; null until both providers are set.
    /// </summary>
    private RunnerPool _destinationUpdatePool;

    #endregion

    #region Constructor

    internal SyncController(IProxyFactory proxyFactory,
      SyncEventManager syncEventManager)
    {
      _selectionChangedEventArgs =
        new SelectionChangedEventArgs();
      _selectionEventsThrottleTimer =
        new System.Timers.Timer();
      _selectionEventsThrottleTimer.Interval = 1000d;
      _selectionEventsThrottleTimer.Elapsed +=
        OnTimerElapsed;
      _proxyFactory = proxyFactory;
      _syncEventManager = syncEventManager;
    }

    #endregion Constructor

    #region Properties

    protected IMediaSelector Selector
    {
      get
      {
        if (_sourceProvider == null)
        {
          return null;
        }
        return _sourceProvider.Selector;
      }
    }

    #endregion

    #region Events

    #region SelectionChanged Event

    public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

    #endregion

    #region MemoryInformationChanged Event

    public event EventHandler<MemoryInformationEventArgs> MemoryInformationChanged;

    #endregion

    #endregion

    #region Public Interface

    #region ISyncController implementation

    #region Methods

    /// <summary>
    /// Halts pending destination work first so no queued task touches providers being replaced. A
    /// null source keeps the current one.
    /// </summary>
    public void Initialize(
      ISyncSourceProvider sourceProvider,
      IDestinationSyncResources destinationResources)
    {
      lock (_providerLock)
      {
        Validate.NotDisposed(this);

        // Pending tasks hold references to the old providers and must not run against the new
        // ones.
        HaltDestinationUpdates();
        if (sourceProvider != null)
        {
          UpdateSourceProvider(sourceProvider);
        }
        InitializeWithDestinationProvider(destinationResources);
      }
    }

    /// <summary> * Initializes the SyncController with both
    /// * an Source library.
    /// </summary>
    public void InitializeWithSourceProvider(
      ISyncSourceProvider sourceProvider)
    {
      lock (_providerLock)
      {
        Validate.NotDisposed(this);

        HaltDestinationUpdates();
        // Rebinds selector events to the new source before the destination is rebuilt from it.
        UpdateSourceProvider(sourceProvider);
        //if we've already been initalized with a
        //destination, go back and initalize the lists
        //provided by the source lib
        InitializeDestinationWithSource();
      }
    }

    public void InitializeWithDestinationProvider(
      IDestinationSyncResources syncResources)
    {
      lock (_providerLock)
      {
        Validate.NotDisposed(this);

        HaltDestinationUpdates();

        // Unhooks and disposes the old provider before replacing it so its memory events can no
        // longer reach listeners.
        if (_destinationProvider != null)
        {
          _destinationProvider.MemoryInformationChanged -=
            RaiseMemoryInformationChanged;
          _destinationProvider.Dispose();
          _destinationProvider = null;
        }

        //A null destination provider can happen if
        //the current device has been removed and the
        //user chooses to swap the Library.
        if (syncResources == null)
        {
          _destinationProvider = null;
          return;
        }

        _destinationProvider = new
          DestinationProvider(syncResources);

        _destinationProvider.MemoryInformationChanged +=
          RaiseMemoryInformationChanged;

        //See if we have everything we need to sync music
        var selector = Selector;

        // Destination setup needs a source selector; without one it waits until a source provider
        // arrives.
        if (selector != null)
        {
          InitializeDestinationWithSource();
        }
      }
    }

    /// <summary>
    /// Blocks until all queued destination updates finish; returns at once if no destination is
    /// set.
    /// </summary>
    public void WaitForSyncReady()
    {
      RunnerPool destinationtToUpdate;
      lock (_providerLock)
      {
        if (_destinationUpdatePool == null)
        {
          return;
        }
        destinationtToUpdate = _destinationUpdatePool;
      }
      //Don't lock here as we could deadlock awaiting the runner
      destinationtToUpdate.CompleteWait();
    }

    #endregion Methods

    #region Properties

    /// <summary>
    /// * When the source library provider does not
    /// * have an adapter to convert music XML to a
    /// * managed object, the SyncController will
    /// * have a null Proxy to deal with the 
    /// * unsupported source xml file.  This method
    /// * sets a null Proxy and the user must
    /// * reselect a suitable source.
    /// </summary>
    internal void SetUnsupportedSourceCondition()
    {
      _sourceProvider = null;
      Proxy = null;
    }

    public SyncControllerProxy Proxy { get; private set; }

    public ISyncSourceProvider SourceProvider
    {
      get
      {
        Validate.NotDisposed(this);
        return _sourceProvider;
      }
    }

    public ISyncDestinationProvider DestinationProvider
    {
      get
      {
        Validate.NotDisposed(this);
        return _destinationProvider;
      }
    }

    /// <summary>
    /// By default every candidate for removal is kept in the list; subclasses may drop entries
    /// still backed by the source.
    /// </summary>
    protected virtual IList<IMediaRef>
    ReconcileFenretoEntriesWithSource(IEnumerable<IMediaRef> fenretoCandidatesForRemoval)
    {
      //we will probably do nothing in this case
      IList<IMediaRef> returnValue = new List<IMediaRef>(
        fenretoCandidatesForRemoval);
      return returnValue;
    }

    #endregion Properties

    #endregion ISyncController implementation

    #endregion

    #region Private/Protected methods.

    #region Initializing the controller

    /// <summary>
    /// Update the source and associated events
    /// </summary> <param name="newSource"></param>
    private void UpdateSourceProvider(ISyncSourceProvider newSource)
    {
      // Unsubscribes from the old selector so it no longer drives this controller after the swap.
      if (_sourceProvider != null)
      {
        var selector = Selector;
        if (Selector != null)
        {
          selector.PreviewLibraryChange -= OnPreviewLibraryChange;
          selector.PreviewSelectItem -= OnPreviewSelectItem;
          selector.PreviewDeSelectItem -= OnPreviewDeselectItem;
          selector.SelectionChanged -= OnSelectionChanged;
        }
      }

      _sourceProvider = newSource;

      var newSelector = Selector;
      if (newSelector != null)
      {
        newSelector.PreviewSelectItem += OnPreviewSelectItem;
        newSelector.PreviewDeSelectItem += OnPreviewDeselectItem;
        newSelector.PreviewLibraryChange += OnPreviewLibraryChange;
        newSelector.SelectionChanged += OnSelectionChanged;
      }
    }

    /// <summary>
    /// Disposing the pool stops pending updates; the next InitializeDestinationWithSource creates a
    /// new one.
    /// </summary>
    private void HaltDestinationUpdates()
    {
      if (_destinationUpdatePool != null)
      {
        _destinationUpdatePool.Dispose();
        _destinationUpdatePool = null;
      }
    }

    /// <summary>
    /// Raises any accumulated throttled changes now instead of waiting for the timer.
    /// </summary>
    public void ForceRaiseSelectionChanges()
    {
      OnTimerElapsed(this, null);
    }

    /// <summary>
    /// called when either the SourceProvider or the
    /// DestinationProvider are initialized
    /// </summary>
    private void InitializeDestinationWithSource()
    {
      // Runs only once both providers exist; this method assumes Selector is non-null when a
      // destination is present.
      if (_destinationProvider == null)
      {
        //not ready to go
        return;
      }
      _destinationUpdatePool = new RunnerPool(
        string.Format("{0}_{1}", GetType().Name,
          _proxyFactory.GetType().Name), 1);

      //this only needs to be done once
      var selector = Selector;
      var libraryProvider = selector.Source.Library;
      _destinationProvider.InitializeDestinationResources(
        (IntegerLibraryId) libraryProvider.Id,
        ReconcileFenretoEntriesWithSource);

      //insert unmanaged files into selection lists.
      //the capability class passes each item through all lists in the content and replaces
      //an item where there is a new reference so it is up to the call that owns that information
      //to place that info into the source selector.
      var capabilityProvider = _destinationProvider.Compatibility.Capability;
      // Registers each library item with the capability stack so unmanaged device files appear in
      // the selection lists.
      foreach (var item in libraryProvider.GetLeafMediaItems())
      {
        capabilityProvider.UpdateMediaItemStatus(item);
      }

      //Before initializing the content with the selection changes,
      //refresh the destination content so we know what is actually
      //there as if the list is hybrid, then the user may accidentally
      //delete some content.
      var content = _destinationProvider.Content;
      // Refreshing before the selector reads the content prevents a stale view from marking
      // present files for deletion.
      content.Refresh();

      //Set the selected system into the content object
      //The content system need to know what be added/removed
      selector.InitializeWithDestinationContents(_destinationProvider);
      //init with items for cross checking
      content.InitializeWithSourceSelector(selector);
      var paths = _destinationProvider.AssignedPaths;
      paths.InitializeWithSupportedMediaTypes(_sourceProvider.SupportedTypes);

      // Sizes are reset before NotifyListeners so the memory and file count figures are recomputed
      // from the new selection.
      _destinationProvider.SizeProvider.Reset();

      //causes memory, filecount changes to be made
      selector.NotifyListeners();

      // Orphans are cleared only after the selector and content have cross-checked each other.
      content.ClearOrphanedMediaItems();
      // The proxy is created last, once the destination reflects the source.
      Proxy = _proxyFactory.CreateProxy(this,
          SourceProvider, DestinationProvider,
          _syncEventManager);
    }

    #endregion

    #region Event Handling

    /// <summary>
    /// Vetoes selecting an item the device cannot play; with no destination or compatibility every
    /// item is allowed.
    /// </summary>
    protected virtual void OnPreviewSelectItem(object source,
      PreviewItemEventArgs args)
    {
      Validate.NotDisposed(this);

      var destinationProvider = DestinationProvider;
      if (destinationProvider != null)
      {
        var compatibility = destinationProvider.Compatibility;
        if ((compatibility != null) &&
            (!compatibility.IsCompatible(args.ProposedItem)))
        {
          args.Veto();
        }
      }
    }

    /// <summary>
    /// Check the destination lists to see if this item exists on it.
    /// </summary>
    /// <param name="source"> )
    /// Since this is also inspected to see if it is already selected,
    /// </param><param name="args"> We need to verify that this is included in the list.</param>
    private void OnPreviewDeselectItem(object source,
      PreviewItemEventArgs args)
    {
      // Deselection of an item already on the device is vetoed and the veto carries its existing
      // path, so device content is kept.
      Validate.NotDisposed(this);

      var destinationProvider = DestinationProvider;
      if (destinationProvider != null)
      {
        var content = destinationProvider.Content;
        if ((content != null) &&
            (content.IsMediaItemPresent(args.ProposedItem.Id
        as IntegerMediaId)))
        {
          args.Veto(
            content.GetExistingPathForMedia(
              args.ProposedItem.Id
              as IntegerMediaId));
        }
      }
    }

    /// <summary>
    /// Only items whose reference count went up are checked; removals need no capability update.
    /// </summary>
    private void OnPreviewLibraryChange(object sender,
      LibraryStructureChangeEventArgs e)
    {
      Validate.NotDisposed(this);

      var changes = e.AllMediaItemsListChanges;
      if (changes == null)
      {
        return;
      }

      var dest = DestinationProvider;
      if (dest == null)
      {
        return;
      }

      var compat = dest.Compatibility;
      if (compat == null)
      {
        return;
      }

      var capability = compat.Capability;
      if (capability == null)
      {
        return;
      }

      //check all items that were added (or perhaps new references) to fall into the capability stack
      foreach (var kvpItemIdRefCount in changes.MediaItemsRefCountDiff)
      {
        var itemDiff = kvpItemIdRefCount.Value;
        if (itemDiff > 0)
        {
          //the items are verified by the capability class for increasing 
          //refcounts - so we can just call back into it
          var itemId = kvpItemIdRefCount.Key;
          var item = e.UpdatedProvider[itemId];
          if (item != null)
          {
            capability.UpdateMediaItemStatus(item);
          }
        }
      }
    }

    /// <summary>
    /// Memory updates and device writes run on the update pool; non-reinitializing changes are
    /// forwarded to listeners right away.
    /// </summary>
    private void OnSelectionChanged(object source,
      SelectionChangedEventArgs args)
    {
      //  Create the task to raise selection changes.
      lock (_providerLock)
      {
        if (IsDisposed)
        {
          // Object is disposing.  Don't allow
          // the call to the ProxyContainer as this could
          // be pending someone going away in the app.
          return;
        }

        // When reinitialization is required, the change is forwarded only after the selector is
        // rebuilt inside the task.
        if (!args.IsSelectorReinitializationRequired)
        {
          OnSelectionChangedThrottled(args);
        }

        var task = new Task(
          string.Format("{0}_{1}_{2}", GetType().Name,
            _proxyFactory.GetType().Name, args.LogDiagnostics));
        Operation operation = null;
        task.AddOperation(operation = new Operation(
          () =>
          {
            //Make sure the device is around as we may have
            //indirectly removed it when deleting tracks - in which
            //case it is just dropped and we have no worries.
            var destinationProvider = DestinationProvider;
            // The device may have been removed by an earlier delete; in that case the task quietly
            // does nothing.
            if (destinationProvider != null && destinationProvider.Drive.IsReady)
            {
              IMemoryInformation capacity = destinationProvider.SizeProvider.GetMemoryInformation();
              var memoryArgs = new MemoryInformationEventArgs(capacity, true);
              RaiseMemoryInformationChanged(this, memoryArgs);

              destinationProvider.OnSourceSelectionChanged(args);

              if (args.IsSelectorReinitializationRequired)
              {
                Selector.InitializeWithDestinationContents(_destinationProvider);
                _destinationProvider.SizeProvider.Reset();
                Selector.NotifyListeners();
                OnSelectionChangedThrottled(args);
              }
            }
          }));
        // If no pool exists the task is dropped; if the pool refuses it, the task runs
        // synchronously on this thread.
        try
        {
          if (_destinationUpdatePool != null)
          {
            _destinationUpdatePool.Schedule(task);
          }
        }
        catch (InvalidOperationException)
        {
          task.Run();
        }
      }
    }

    private void OnSelectionChangedThrottled(SelectionChangedEventArgs selectionArgs)
    {
      // Each throttled change restarts the timer, so a burst of changes produces a single event
      // one second after the last.
      if (selectionArgs.ChangeThrottled)
      {
        lock (_throttlelock)
        {
          if (!IsDisposed)
          {
            _selectionEventsThrottleTimer.Stop();
            _selectionChangedEventArgs.Append(selectionArgs);
            _selectionEventsThrottleTimer.Start();
          }
        }
      }
      else
      {
        Eventer.Raise(this, SelectionChanged, selectionArgs);
      }
    }

    /// <summary>
    /// Also called directly with a null args value by ForceRaiseSelectionChanges.
    /// </summary>
    private void OnTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
      SelectionChangedEventArgs selectionArgs;
      lock (_throttlelock)
      {
        // The args must be swapped before stopping the timer so changes appended concurrently are
        // not lost.
        selectionArgs = _selectionChangedEventArgs;
        _selectionChangedEventArgs = new SelectionChangedEventArgs();
        // stop throttling and init pool for current throttle
        // MUST NOT do before selectionArgs set - then we would lose the old ones
        _selectionEventsThrottleTimer.Stop();
      }

      // The event is raised outside the lock so handlers cannot deadlock with
      // OnSelectionChangedThrottled.
      if (!IsDisposed)
      {
        Eventer.Raise(this, SelectionChanged, selectionArgs);
      }
    }

    private void RaiseMemoryInformationChanged(object source, MemoryInformationEventArgs args)
    {
      Eventer.Raise(source, MemoryInformationChanged, args);
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        //Dispose managed resources please
        lock (_providerLock)
        {
          HaltDestinationUpdates();
          // Unhooking the timer under _throttlelock keeps a concurrent append from restarting a
          // disposed timer.
          lock (_throttlelock)
          {
            _selectionEventsThrottleTimer.Elapsed -= OnTimerElapsed;
            _selectionEventsThrottleTimer.Stop();
            _selectionEventsThrottleTimer.Close();
            _selectionEventsThrottleTimer.Dispose();
          }
          //unsubscribe from any events and dispose the source
          //and destination information.
          if (_sourceProvider != null)
          {
            var selector = Selector;
            if (selector != null)
            {
              selector.PreviewSelectItem -= OnPreviewSelectItem;
              selector.PreviewDeSelectItem -= OnPreviewDeselectItem;
              selector.PreviewLibraryChange -= OnPreviewLibraryChange;
              selector.SelectionChanged -= OnSelectionChanged;
            }
            _sourceProvider.Dispose();
          }

          if (_destinationProvider != null)
          {
            _destinationProvider.MemoryInformationChanged -=
              RaiseMemoryInformationChanged;

            _destinationProvider.Dispose();
          }
          _sourceProvider = null;
          _destinationProvider = null;
          ReleaseProxies();
        }
      }

      base.Dispose(disposing);
    }

    private void ReleaseProxies()
    {
      Proxy = null;
    }

    #endregion

    // There is a circular dependency between the ProxyFactory and the Controller.  They must
    // be constructed 'assembled' after construction.
    #endregion
  }
}
