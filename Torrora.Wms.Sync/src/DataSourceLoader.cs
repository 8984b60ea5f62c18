using System.Collections.Generic;
using Microsoft.Practices.Composite.Events;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using CalneVio.Services.Tasks;
using Torrora.Media;
using Torrora.Media.Source;
using Torrora.Media.Source.iTunes;
using Torrora.Media.Source.WindowsMedia;
using Torrora.Media.Sync;
using System.Threading;

namespace Torrora.Wms.Sync
{
    /// <summary>
    /// Given the music source settings in device configuration, finds an appropriate data source and opens it
    /// </summary>
    public class DataSourceLoader : IMusicServiceEvents
    {
        private readonly IEventAggregator _eventAggregator;
        private Media.Source.DataSource _dataSource;
        private MediaSource _mediaSource;
        private Task _startupTask;
        private readonly Dictionary<MediaSource, IDataSourceDetector> _dataSourceDetectors =
            new Dictionary<MediaSource, IDataSourceDetector>();
        /// <summary>
        /// Starts unsignalled and is set only in LoadDataSource's finally block, so waiters are
        /// released whether the load succeeds or throws; it is never reset, so later waits return
        /// at once.
        /// </summary>
        private readonly ManualResetEvent _initialDataSourceLoadedEvent = new ManualResetEvent(false);

        /// <summary>
        /// Initializes a new instance of the <see cref="DataSourceLoader"/> class.
        /// </summary>
        /// <param name="eventAggregator">The event aggregator.</param>
        public DataSourceLoader(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }



        #region Public methods
        /// <summary>
        /// Waits for the initial data source load to complete.
        /// </summary>
        public void WaitForInitialDataSourceLoad()
        {
            // Blocks with no timeout; if Startup is never called, this never returns.
            _initialDataSourceLoadedEvent.WaitOne();
        }

        /// <summary>
        /// Gets the data source.
        /// </summary>
        /// <value>The data source.</value>
        public IDataSource DataSource
        {
            get { return _dataSource; }
        }

        /// <summary>
        /// Runs only while the dictionary is empty, so repeated startups reuse the same detector
        /// instances instead of rebuilding them.
        /// </summary>
        private void LoadDataSourceDetectors()
        {
            // By keeping the data source detectors around, we don't need to constantly
            // reenumerate them over and over (which is a boatload expensive)
            if (_dataSourceDetectors.Count == 0)
            {
                var iTunesDetector = new ITunesDetector(_eventAggregator);
                iTunesDetector.InitializeLibraryInfo();

                // Each detector is initialized before it is added, so any detector found in the
                // dictionary has already run InitializeLibraryInfo.
                _dataSourceDetectors.Add(MediaSource.ITunes, iTunesDetector);

                var wmpDetector = new WMPDetector(_eventAggregator);
                wmpDetector.InitializeLibraryInfo();

                _dataSourceDetectors.Add(MediaSource.WindowsMediaPlayer, wmpDetector);
            }
        }

        /// <summary>
        /// Startups the specified music source settings.
        /// </summary>
        /// <param name="mediaSource">Media source to use.</param>
        public bool Startup(MediaSource mediaSource)
        {
            // Builds a new task on every call; LoadDataSource passes this same task on to the
            // initializer.
            _startupTask = new Task("LoadDataSource", LogManager.Logger);

            _startupTask.AddOperation(new Operation(delegate
                                                        {
                                                            LoadDataSource(mediaSource);
                                                        }));
            // Exceptions are logged and the handler returns false; the outcome reaches the caller
            // through IsSuccessful.
            _startupTask.ExceptionDelegate = delegate(System.Exception e)
                {
                    LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_GENERAL_ERROR);
                    return false;
                };

            _startupTask.Run();

            // Read after Run has returned.
            return _startupTask.IsSuccessful;
        }

        private void LoadDataSource(MediaSource mediaSource)
        {
            try
            {
                // The detectors are loaded inside the try, so a failing detector still releases waiters.
                LoadDataSourceDetectors();

                // With no explicit source, the default is chosen from the detectors, so
                // LoadDataSourceDetectors must run first.
                if (mediaSource == MediaSource.Undefined)
                {
                    var settings = new MusicSourceSettings(_dataSourceDetectors);

                    _mediaSource = settings.DefaultMusicSource;
                }
                else
                {
                    _mediaSource = mediaSource;
                }

                // Throws KeyNotFoundException if the chosen source has no detector, for example
                // when the default is still Undefined; the finally block still releases waiters.
                _dataSource = _dataSourceDetectors[_mediaSource].CreateDataSource();

                var dataSourceInitializer = new DataSourceInitializer(_eventAggregator);

                dataSourceInitializer.LoadDataSource(_dataSource, _mediaSource, _startupTask);

                // Library update monitoring starts only after a Windows Media Player library has
                // loaded; no monitoring is started for the other source.
                if (_mediaSource == MediaSource.WindowsMediaPlayer)
                {
                    var wmpDetector = _dataSourceDetectors[MediaSource.WindowsMediaPlayer] as WMPDetector;

                    if (wmpDetector != null)
                    {
                        wmpDetector.StartMonitoringLibraryUpdates();
                    }
                }
            }
            finally
            {
                _initialDataSourceLoadedEvent.Set();
            }
        }
        #endregion
    }
}
