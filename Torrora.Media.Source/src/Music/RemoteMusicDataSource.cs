using System;
using Microsoft.Practices.Prism.Events;
using Torrora.Media.Music;

namespace Torrora.Media.Source.Music
{
	/// <summary>
	/// Remote data source that updates music library information for analysis and/or display.
	/// </summary>
	/// <remarks>
	/// Methods implemented here are classes that cannot simply be passed in or have their default
	/// behaviour changed via the constructor.
	/// </remarks>
	internal sealed class RemoteMusicDataSource : MusicDataSource
	{
    private readonly MediaSource _mediaSource;

    /// <summary>
		/// Initializes a new instance of the <see cref="RemoteMusicDataSource"/> class. 
		/// </summary>
		internal RemoteMusicDataSource(MediaSource mediaSource, ILibraryChangeDetector changeDetector, ILibraryModifier modifier, IDataSourceLoader loader,
																	 IDataSourceChangeWatcher watcher, IEventAggregator eventAggregator)
		{
      // Base-class fields are assigned directly because this constructor does not chain to a base
      // constructor with arguments.
      _mediaSource = mediaSource;
      _eventAggregator = eventAggregator;
			_libraryChangeDetector = changeDetector;
			_libraryModifier = modifier;
			_libraryLoader = loader;
			_libraryWatcher = watcher;
			_eventLock = new object();
			_needToSaveTle = false;
            // Watcher changes trigger a full reload through OnLibraryChanged.
            _libraryWatcher.DataSourceChanged += OnLibraryChanged;
		}

    #region Properties

    /// <summary>
    /// Gets source for this data source
    /// </summary>
    public override MediaSource MediaSource
    {
      get { return _mediaSource; }
    }

    /// <summary>
    /// Gets the Library Watcher for this data source <see cref="IDataSourceChangeWatcher"/>
    /// </summary>
    public override IDataSourceChangeWatcher Watcher
    {
      get { return _libraryWatcher; }
    }

    #endregion

    /// <summary>
    /// Gets the libary id of the device.  If it isn't available, the base class derives an id.
    /// </summary>
    protected override IntegerLibraryId GetLibraryId()
    {
      // A device-supplied id takes precedence over the one the base derives.
      var libraryInfo = _libraryLoader.GetLibraryInfo();
      if (!libraryInfo.IsLibraryIdAvailable())
        return base.GetLibraryId();

      // We have an id from the device.
      return new IntegerLibraryId(libraryInfo.LibraryId);
    }

    /// <summary>
    /// Method to handle where a library has changed from what we have loaded into
    /// memory, by forcing the loading of the new library and then pushing
    /// the new library to the application.
    /// </summary>
    /// <param name="sender">
    /// The event sender
    /// </param>
    /// <param name="args">
    /// The event arguments
    /// </param>
    protected override void OnLibraryChanged(object sender, EventArgs args)
    {
      // Returns before taking the lock, so a disabled source never blocks here.
      if (IsDisabled)
        return;

      // Serializes reloads so only one replaces _library at a time.
      lock (_synchronizeUpdates)
      {
        // Guard to assure the queuing mechanism is taking place
        _waitForOriginalLoad.WaitOne();

        // Reloads are skipped until the original load has finished or failed.
        if (!_isOriginalLoadCompleteOrFailed)
          return;

        LibraryLoadStatusUpdate(this, new LibraryLoadProgressEventArgs(0, LibraryLoadProgress.UpdateStarted));

        // Kept so the change inspection can compare the old and new libraries.
        var oldLibrary = (IMusicLibrary)_library;

        // A load that completes after cancellation is still discarded, keeping the old library.
        try
        {
          // Attempt to load a new library
          var newLibrary = (IMusicLibrary)((RemoteLibraryDataSourceLoader)_libraryLoader).LoadLibrary(_activeLoadCancellationTokenSource.Token, null);

          // If we finished loading but the token was already marked as cancelled, we still need to throw the cancellation exception
          if (_activeLoadCancellationTokenSource.IsCancellationRequested)
            throw new DataSourceLoadCancelledException();

          // Push the new library to the application
          _library = newLibrary;
        }
        catch (DataSourceException)
        {
          // Generic error w/ library reloading means you will continue to use the currently loaded library;
          // UpdateComplete is still sent so listeners leave the update-started state.
          LibraryLoadStatusUpdate(this, new LibraryLoadProgressEventArgs(0, LibraryLoadProgress.UpdateComplete));
          return;
        }

        // Inspect the library
        InspectAndNotify(oldLibrary, _library);

        // Update the application accordingly
        LibraryLoadStatusUpdate(this, new LibraryLoadProgressEventArgs(0, LibraryLoadProgress.UpdateComplete));
      }
    }

}
}
