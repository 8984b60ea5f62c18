using System;
using Microsoft.Practices.Composite.Events;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Utilities;
using CalneVio.Common.Events;
using Torrora.Media.Music;
using Torrora.Media.Source.Music;
using WMPLib;

namespace Torrora.Media.Source.WindowsMedia
{
  /// <summary>
  /// Detector for the Windows Media Player data source
  /// </summary>
  public sealed class WMPDetector : DataSourceDetector
  {
    private IProcessWatcher _applicationMonitor;

    /// <summary>
    /// Initializes a new instance of the <see cref="WMPDetector"/> class.
    /// </summary>
    /// <param name="eventAggregator">The event aggregator.</param>
    public WMPDetector(IEventAggregator eventAggregator)
    {
      _eventAggregator = eventAggregator;
      // Detection runs once at construction; a failed lookup yields version 0, which GetWMPStatus
      // maps to NotInstalled.
      _version = GetWMPVersion();
      _status = GetWMPStatus(_version.MajorVersion);
      _supportedTypes = new SupportedTypes(typeof(IMusicTrack), typeof(IMusicPlaylist));
    }

    /// <summary>
    /// The helper's media plug-in (CalneVioHelper.Media) hands in its STA scheduler: the player's COM detection runs on it.
    /// </summary>
    public WMPDetector(IEventAggregator eventAggregator, System.Threading.Tasks.TaskScheduler staScheduler)
    {
      _eventAggregator = eventAggregator;
      _version = System.Threading.Tasks.Task.Factory.StartNew(() => GetWMPVersion(),
          System.Threading.CancellationToken.None, System.Threading.Tasks.TaskCreationOptions.None, staScheduler).Result;
      _status = GetWMPStatus(_version.MajorVersion);
      _supportedTypes = new SupportedTypes(typeof(IMusicTrack), typeof(IMusicPlaylist));
    }

    /// <summary>
    /// Gets the version as an integer.
    /// </summary>
    /// <value>The version as an integer.</value>
    public override int VersionAsInteger
    {
      get { return _version.MajorVersion; }
    }

    /// <summary>
    /// Initializes the source library information.
    /// </summary>
    protected override void InitializeSourceLibraryInfo()
    {
      InitializeLibraryLoader();
      _libraryInfo = _libraryLoader.GetLibraryInfo();
    }

    /// <summary>
    /// Initializes the library loader.
    /// </summary>
    protected override void InitializeLibraryLoader()
    {
      _libraryLoader = _libraryLoader ?? new WMPDataSourceLoader();
    }

    /// <summary>
    /// Initializes the library watcher.
    /// </summary>
    protected override void InitializeLibraryWatcher()
    {
      // A watcher that has been disposed is replaced so monitoring can restart after a stop.
      if (_libraryWatcher == null || ((DisposableBase) _libraryWatcher).IsDisposed)
      {
        _libraryWatcher = new WMPDataSourceWatcher();
      }
    }

    /// <summary>
    /// Initializes the library modifier.
    /// </summary>
    protected override void InitializeLibraryModifier()
    {
      _libraryModifier = _libraryModifier ?? new MusicLibraryModifier();
    }

    /// <summary>
    /// Initializes the library change detector.
    /// </summary>
    protected override void InitializeLibraryChangeDetector()
    {
      _libraryChangeDetector = _libraryChangeDetector ?? new Music.MusicLibraryChangeDetector();
    }

    /// <summary>
    /// Initializes the application monitor.
    /// </summary>
    private void InitializeApplicationMonitor()
    {
      try
      {
        // The existing monitor is reused; if constructing it fails the field stays null and
        // monitoring is silently skipped.
        _applicationMonitor = _applicationMonitor ?? new ProcessWatcher("wmplayer.exe");
      }
      catch (ProcessWatcherLoadFailedException e)
      {
        LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_UNHANDLED_EXCEPTION);
      }
    }

    /// <summary>
    /// Called when application monitor process has been started.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="args">The arguments.</param>
    private void OnApplicationStarted(object sender, EventArgs args)
    {
      // Nothing is published unless the watcher is a WMPDataSourceWatcher, because the event
      // carries its change callback.
      var libWatcher = _libraryWatcher as WMPDataSourceWatcher;
      if (libWatcher != null)
      {
        var applicationMonitorEventArgs = new ApplicationMonitorEventArgs(args, libWatcher.WMPChangeEventReceived);
        _eventAggregator.GetEvent<WindowsMediaPlayerStartedEvent>().Publish(applicationMonitorEventArgs);
      }
    }

    /// <summary>
    /// Called when application monitor process has stopped.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="args">The arguments.</param>
    private void OnApplicationTerminated(object sender, EventArgs args)
    {
      _eventAggregator.GetEvent<WindowsMediaPlayerStoppedEvent>().Publish(VoidType.Instance);
    }

    #region Overrides
    protected override DataSource ConstructDataSource(ILibraryChangeDetector changeDetector, ILibraryModifier modifier,
      IDataSourceLoader loader, IDataSourceChangeWatcher watcher)
    {
      return new WMPDataSource(changeDetector, modifier, loader, watcher, _eventAggregator);
    }
    #endregion

    #region Detection
    /// <summary>
    /// Version 0 means detection failed; 10 and above are supported, for example 12 gives
    /// VersionSupported and 9 gives VersionNotSupported.
    /// </summary>
    private DataSourceStatus GetWMPStatus(int version)
    {
      if (version == 0)
      {
        return DataSourceStatus.NotInstalled;
      }
      return (version >= 10) ? DataSourceStatus.VersionSupported : DataSourceStatus.VersionNotSupported;
    }

    private VersionInfo GetWMPVersion()
    {
      try
      {
        // The COM player instance is released as soon as the version string is read.
        using (var wmp = DisposableCom.From<WindowsMediaPlayer>(new WindowsMediaPlayerClass()))
        {
          return new VersionInfo(wmp.Com.versionInfo);
        }
      }
      catch (Exception e)
      {
        LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_UNHANDLED_EXCEPTION);
        // A zero version makes the status NotInstalled instead of propagating the failure.
        return new VersionInfo("0.0.0.0");
      }
    }
    #endregion

    #region Process Monitoring
    /// <summary>
    /// Starts monitoring library updates.
    /// </summary>
    public void StartMonitoringLibraryUpdates()
    {
      Validate.NotDisposed(this);
      InitializeApplicationMonitor();
      if (_applicationMonitor != null)
      {
        _applicationMonitor.Started += OnApplicationStarted;
        _applicationMonitor.Terminated += OnApplicationTerminated;
        // If the player was already running before subscribing, no Started event will come, so the
        // start handling runs directly with null arguments.
        if (_applicationMonitor.IsRunning)
        {
          OnApplicationStarted(this, null);
        }
      }
    }

    /// <summary>
    /// Stops monitoring library updates.
    /// </summary>
    public void StopMonitoringLibraryUpdates()
    {
      // Handlers are removed before disposing so no event reaches this detector after monitoring
      // stops.
      if (_applicationMonitor != null)
      {
        _applicationMonitor.Started -= OnApplicationStarted;
        _applicationMonitor.Terminated -= OnApplicationTerminated;
        _applicationMonitor.Dispose();
        _applicationMonitor = null;
      }
    }

    protected override void Dispose(bool disposing)
    {
      // Only the process monitor is released here; the rest is left to the base class.
      if (disposing && _applicationMonitor != null)
      {
        _applicationMonitor.Dispose();
      }
      base.Dispose(disposing);
    }
    #endregion
  }
}
