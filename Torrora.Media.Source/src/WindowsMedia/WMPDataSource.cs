using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using Microsoft.Practices.Composite.Events;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Utilities;
using CalneVio.Services.Tasks;
using CalneVio.Services.Tasks.Exceptions;
using Torrora.Media.Music;
using Torrora.Media.Source.Music;

namespace Torrora.Media.Source.WindowsMedia
{
  /// <summary>
  /// A data source implementation to handle updating the media library
  /// from the Windows Media Player library.
  /// </summary>
  internal sealed class WMPDataSource : DataSource
  {
    private readonly AllowFirstAndLastThread _threadFilter;

    /// <summary>
    /// Initializes a new instance of the <see cref="WMPDataSource"/> class.
    /// </summary>
    /// <param name="changeDetector">The change detector.</param>
    /// <param name="modifier">The modifier.</param>
    /// <param name="loader">The loader.</param>
    /// <param name="watcher">The watcher.</param>
    /// <param name="eventAggregator">The event aggregator.</param>
    internal WMPDataSource(ILibraryChangeDetector changeDetector, ILibraryModifier modifier,
      IDataSourceLoader loader, IDataSourceChangeWatcher watcher, IEventAggregator eventAggregator)
    {
      _eventAggregator = eventAggregator;
      _libraryLoader = loader;
      _libraryWatcher = watcher;
      _libraryChangeDetector = changeDetector;
      _libraryModifier = modifier;
      _threadFilter = new AllowFirstAndLastThread();
      _activeLoadTasks = new TaskGroup("WMP_Library_Load_Task_Group");
      _needToSaveTle = false;

      _libraryWatcher.DataSourceChanged += OnLibraryChanged;
    }

    #region Overrides
    /// <summary>
    /// Gets the media source.
    /// </summary>
    /// <value>The media source.</value>
    public override MediaSource MediaSource
    {
      get { return MediaSource.WMP; }
    }

    /// <summary>
    /// Loads the original data source.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", 
      Justification = "Re-throwing.")]
    protected override void LoadOriginalDataSource()
    {
      // Listeners always get Start first and then exactly one of Complete or Failed; other
      // failures propagate without a Failed update.
      LibraryLoadStatusUpdate(this, new LibraryLoadProgressEventArgs(0, LibraryLoadProgress.Start));

      try
      {
        LoadLibrarySTA(true);
        DataSourceLoadedFromLoader();
        LibraryLoadStatusUpdate(this, new LibraryLoadProgressEventArgs(0, LibraryLoadProgress.Complete));
      }
      catch (DataSourceException)
      {
        LibraryLoadStatusUpdate(this, new LibraryLoadProgressEventArgs(0, LibraryLoadProgress.Failed));
        throw;
      }
    }

    /// <summary>
    /// Loads the library on an STA thread.
    /// </summary>
    /// <param name="firstLoad">if set to <c>true</c> [first load].</param>
    private void LoadLibrarySTA(bool firstLoad)
    {
      var loadLibraryTask = new Task("Load_WMP_Library_On_STA", LogManager.Logger);
      loadLibraryTask.AddOperation(delegate { loadLibraryTask.Result = LoadLibrary(firstLoad, loadLibraryTask); });
      AddToActiveLoadTasks(loadLibraryTask);
      // The WMP COM objects are loaded on a dedicated STA thread, and this call blocks until that
      // thread ends.
      loadLibraryTask.RunOnNewThread(ApartmentState.STA);
      // This will freeze the UI thread. However, the process of loading the media library happens so quickly and 
      // is such a vital operation to the rest of the application that we don't need to worry about it. 
      loadLibraryTask.IsEndedWait();
      _activeLoadTasks.RemoveTask(loadLibraryTask);

      // Cancellation is checked before reading the result, since a cancelled task yields no
      // library.
      if (loadLibraryTask.IsCancelled)
      {
        throw new DataSourceLoadCancelledException();
      }
      try
      {
        _library = (IMusicLibrary) loadLibraryTask.Result;
      }
      catch (TaskResultStateException e) //if we did not cancel, we should get a proper object back
      {
        throw new DataSourceLoadFailureException(e);
      }
    }

    /// <summary>
    /// Loads the library.
    /// </summary>
    /// <param name="firstLoad">if set to <c>true</c>, this is the first time loading the library.</param>
    /// <param name="task">Task that is executing the load</param>
    private IMusicLibrary LoadLibrary(bool firstLoad, ICancelable task)
    {
      // A fresh loader is created for each load instead of reusing _libraryLoader.
      IDataSourceLoader loader = new WMPDataSourceLoader();
      var loadedLibrary = (IMusicLibrary) loader.LoadLibrary(task);

      if (task.IsCancelRequested)
      {
        // If the datasource has been cancelled don't do anything more
        // with the library.
        return null;
      }
      // Only the first load inspects the library, and its result decides whether the library must
      // be saved later.
      if (firstLoad)
      {
        _needToSaveTle = _libraryModifier.PerformFirstInspection(loadedLibrary, task);
        LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_UBER_DEBUG, "Library inspection complete");
      }

      return loadedLibrary;
    }

    public void WMPChangeEventReceived()
    {
      ((WMPDataSourceWatcher) _libraryWatcher).WMPChangeEventReceived();
    }

    /// <summary>
    /// Gets the watcher.
    /// </summary>
    /// <value>The watcher.</value>
    public override IDataSourceChangeWatcher Watcher
    {
      get { return _libraryWatcher; }
    }

    /// <summary>
    /// Called when library has changed.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="args">The arguments.</param>
    protected override void OnLibraryChanged(object sender, EventArgs args)
    {
      if (IsDisabled)
      {
        // No need to update or save the library, as MediaRemote is disabled, or this is an original load
        return;
      }
      // The filter lets at most the first and last of overlapping change notifications through;
      // the rest return here.
      bool filterSucceeded = _threadFilter.BeginFilter();
      if (!filterSucceeded)
      {
        return;
      }

      lock (_synchronizeUpdates) //lock to prevent re-entrancy
      {
        // Initialize the Library Loading state
        LibraryLoadStatusUpdate(this, new LibraryLoadProgressEventArgs(0, LibraryLoadProgress.Start));

        // The previous library is kept so the reload can be compared against it.
        var oldLibrary = (IMusicLibrary) _library;
        IMusicLibrary newLibrary;

        //LoadLibrarySTA will throw a DataSourceException if unable to reload the WMP library
        //In this case we want to stop with this attempt, the next attempt will finish the job
        try
        {
          LoadLibrarySTA(false);
          newLibrary = (IMusicLibrary) _library;
        }
        catch (DataSourceException e)
        {
          LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_DATASOURCE_LOAD_COM_ERROR);
          LibraryLoadStatusUpdate(this, new LibraryLoadProgressEventArgs(0, LibraryLoadProgress.Failed));
          // The filter is ended before returning, so later notifications are not held back.
          _threadFilter.EndFilter();
          return;
        }

        InspectAndNotify(oldLibrary, newLibrary);
      }
      _threadFilter.EndFilter();
    }
    #endregion
  }
}
