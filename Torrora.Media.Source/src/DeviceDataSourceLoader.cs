using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;
using CalneVio.Common.Extensions;
using Torrora.Media.Common;
using Torrora.Media.Device;
using Torrora.Media.Library;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;

namespace Torrora.Media.Source
{
  /// <summary>
  /// An  abstract, concrete implementation of <see cref="IDataSourceLoader{TMediaItem}"/> 
  /// which is specifically  for <see cref="IDiscreteMediaItem"/>s.
  /// </summary>
  public abstract class DeviceDataSourceLoader : DisposableBase, IDeviceDataSourceLoader
  {
    /// <summary>
    /// Created and owned by subclasses; disposed here only when disposing is true, and may stay
    /// null, so every use checks for null first.
    /// </summary>
    protected Torrora.Media.Source.Device.IDeviceThumbnailResource _thumbnailResource;
    protected readonly AddedItemsNotifierByCount<IDiscreteMediaItem, IMediaItemProvider> _itemsNotifier;
    protected readonly IGallaViaInfo _device;

    #region Ctor/Dispose

    protected DeviceDataSourceLoader(IGallaViaInfo device)
    {
      _device = device;
      // Batches added items by count and hands each batch to RaiseItemsAdded, which turns it into
      // a LibraryStructureChanged event.
      _itemsNotifier = new AddedItemsNotifierByCount<IDiscreteMediaItem, IMediaItemProvider>(RaiseItemsAdded);
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (_thumbnailResource != null)
        {
          _thumbnailResource.Dispose();
        }
      }
      base.Dispose(disposing);
    }

    #endregion

    #region Public Methods

    public abstract IMediaLibrary Initialize(IThumbnailLoaderClient thumbnailLoaderClient);

    /// <summary>
    /// This overload is always rejected; callers must pass the library to fill and get results
    /// through events instead.
    /// </summary>
    public virtual IMediaItemProvider LoadLibrary(CancellationToken cancellationToken, IThumbnailLoaderClient thumbnailLoaderClient)
    {
      throw new NotSupportedException("instead use LoadLibrary(IMediaLibrary library, CancellationToken token)");
    }

    /// <summary>
    /// The data source loader's task-driven load, rejected like the overload above.
    /// </summary>
    public IMediaItemProvider LoadLibrary(CalneVio.Services.Tasks.ICancelable task)
    {
      return LoadLibrary(CancellationToken.None, null);
    }

    public void LoadLibrary(IMediaLibrary library, CancellationToken token)
    {
      // Runs on a long-running task and returns at once; progress, completion, cancellation and
      // failure arrive only through LibraryLoadProgressUpdate.
      TaskWithLogging.StartNew(() =>
      {
        LoadLibraryInternal(library, token);
      }, token, 
        string.Format("Loading device music source, device: {0}, library id: {1}", _device.Pin, library.Id),
        TaskCreationOptions.LongRunning);
    }

    public IFilePath DataSourceLocation
    {
      // A device source has no data file on disk, so this is always null.
      get { return null; } // no IUsesDataFileLocation support since source is devices
    }

    public LibraryInfo GetLibraryInfo()
    {
      return null;
    } // no IHasLibraryInfo support since source is devices
    #endregion

    #region Public Events

    public event EventHandler<LibraryLoadProgressEventArgs> LibraryLoadProgressUpdate;
    public event EventHandler<LibraryStructureChangeEventArgs> LibraryStructureChanged;

    #endregion

    #region Implementation Methods

    /// <summary>
    /// Must be overriden to create a new library implementation.
    /// </summary>
    /// <returns></returns>
    protected abstract IMediaLibrary CreateNewLibrary();

    /// <summary>
    /// Executes the actual load strategy for this particular source.
    /// </summary>
    /// <param name="library">The library to fill.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <param name="raiseLibraryChangeEvents">if set to <c>true</c> [raise library change events].</param>
    protected abstract void LoadLibraryFromMetaData(IMediaLibrary library, CancellationToken cancellationToken, bool raiseLibraryChangeEvents);

    /// <summary>
    /// Synchronous load into a fresh library with events suppressed; the out value is set only on
    /// success and is null otherwise.
    /// </summary>
    public bool LoadLibraryAndWait(CancellationToken cancellationToken, out IMediaLibrary mediaItemProvider)
    {
      mediaItemProvider = null;
      var libraryToFill = CreateNewLibrary();
      // Passing false keeps both progress and structure-change events quiet for this blocking
      // path.
      if (LoadLibraryInternal(libraryToFill, cancellationToken, false))
      {
        mediaItemProvider = libraryToFill;
        return true;
      }
      return false;
    }

    /// <summary>
    /// Internal loader implementation that wraps <see cref="LoadLibraryFromMetaData"/>.
    /// </summary>
    /// <param name="library"></param>
    /// <param name="cancellationToken"></param>
    /// <param name="raiseEvents">whether or not we want to raise events while loading, only used when we are using the synchronous version of LoadLibrary</param>
    /// <returns></returns>
    protected bool LoadLibraryInternal(IMediaLibrary library, CancellationToken cancellationToken, bool raiseEvents = true)
    {
      // Start is raised before any loading so listeners always see Start followed by exactly one
      // of Complete, Cancelled or Failed.
      RaiseStatusUpdateEvent(LibraryLoadProgress.Start, raiseEvents);
      try
      {
        // Subclasses signal cancellation by throwing OperationCanceledException, which maps to
        // Cancelled rather than Failed.
        LoadLibraryFromMetaData(library, cancellationToken, raiseEvents);
        RaiseStatusUpdateEvent(LibraryLoadProgress.Complete, raiseEvents);
        return true;
      }
      catch (OperationCanceledException)
      {
        RaiseStatusUpdateEvent(LibraryLoadProgress.Cancelled, raiseEvents);
      }
      catch (Exception ex)
      {
        var logger = LogManager.FENRETOLogger;
        logger.WriteExceptionToLog(ex, LogConstants.LOG_ID_UNHANDLED_EXCEPTION);
        RaiseStatusUpdateEvent(LibraryLoadProgress.Failed, raiseEvents);
      }
      return false;
    }

    /// <summary>
    /// Raises the status update event if it's enabled
    /// </summary>
    /// <param name="progress">The progress.</param>
    /// <param name="raiseEventsEnabled">if set to <c>true</c> [raise events enabled].</param>
    private void RaiseStatusUpdateEvent(LibraryLoadProgress progress, bool raiseEventsEnabled)
    {
      if (raiseEventsEnabled)
      {
        // The first argument is always zero; only the progress stage carries information.
        LibraryLoadStatusUpdate(this, new LibraryLoadProgressEventArgs(0, progress));
      }
    }

    /// <summary>
    /// Raises the AddedItemsNotifier class via this class for <see cref="LibraryStructureChangeEventArgs"/>.
    /// </summary>
    /// <param name="addedItems">The IMediaItems to raise their event for.</param>
    /// <param name="lists">TO</param>
    /// <param name="isFlush">Indicates if the call to this method was via a Flush</param>
    protected void RaiseItemsAdded(IEnumerable<IDiscreteMediaItem> addedItems, IEnumerable<IMediaItemProvider> lists, bool isFlush)
    {
      var librarychangeEventArgs = new LibraryStructureChangeEventArgs();
      librarychangeEventArgs.DetectedItemsChanges = new ItemsStructureChange();
      // Copied into a set, so duplicate items in one batch are reported once; removals are always
      // empty here.
      librarychangeEventArgs.DetectedItemsChanges.AddedItems = new HashSet<IDiscreteMediaItem>(addedItems);
      librarychangeEventArgs.DetectedItemsChanges.RemovedItems = new HashSet<IDiscreteMediaItem>();
      foreach (var l in lists)
      {
        // The as cast leaves ListId null when a list id is not an IntegerMediaId.
        var listStructChange = new ListStructureChange() { ListId = l.Id as IntegerMediaId, ChangeType = ListChangeType.Added };
        librarychangeEventArgs.DetectedListChanges.Add(listStructChange);
      }
      // A flush marks the last batch, and asks receivers to combine the pending changes and commit
      // them.
      if (isFlush)
      {
        librarychangeEventArgs.IsFlush = true;
        librarychangeEventArgs.CombineAndCommit = true;
      }
      RaiseLibraryStructureChanged(librarychangeEventArgs);
    }

    /// <summary>
    /// The delegate for the status update on library loaded event
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="libEventArgs"></param>
    protected void LibraryLoadStatusUpdate(object sender, LibraryLoadProgressEventArgs libEventArgs)
    {
      Eventer.Raise(this, LibraryLoadProgressUpdate, libEventArgs);
    }

    /// <summary>
    /// Raises the library structure changed event with the specified event argument.
    /// </summary>
    /// <param name="e">The <see cref="Torrora.Media.Library.LibraryStructureChangeEventArgs"/> instance containing the event data.</param>
    protected void RaiseLibraryStructureChanged(LibraryStructureChangeEventArgs e)
    {
      Eventer.Raise(this, LibraryStructureChanged, e);
    }

    /// <summary>
    /// Both thumbnail methods do nothing until a subclass has assigned _thumbnailResource.
    /// </summary>
    public virtual void StartLoadingThumbnails()
    {
      if (_thumbnailResource != null)
      {
        _thumbnailResource.ThumbnailFetcher.Start();
      }
    }

    public virtual void StopLoadingThumbnails()
    {
      if (_thumbnailResource != null)
      {
        _thumbnailResource.ThumbnailFetcher.Stop();
      }
    }
    #endregion
  }
}
