using System;
using System.Collections.Generic;
using System.Timers;
using Microsoft.Practices.Prism.Commands;
using static Torrora.Application.Logging.LogManager;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;
using CalneVio.Common.Commands;
using CalneVio.Services.Device;
using CalneVio.Services.Device.HttpControlChannel;
using Torrora.Media.Device;
using Torrora.Media.Format.JSON;

namespace Torrora.Media.Source.Device
{
    /// <summary>
    /// This class watches for signs that there may have been changes to a device's
    /// metadata, by checking the summary information of its media counts.  It raises
    /// Eventer events in order to signal clients about the potential need to update.
    /// It also raises events in the event the device loses power while connected (but sends
    /// no power checks over that transport)
    /// </summary>
    public class DeviceMetadataSummaryWatcher : DisposableBase
    {
        /// <summary>
        /// The device that we are monitoring.
        /// </summary>
        private readonly IGallaViaInfo _device;

        /// <summary>
        /// This is what we checked the device for last, and see if it changed since then.
        /// </summary>
        private JsonMediaCountSummary _lastInternalSummary;

        /// <summary>
        /// This is what we checked the device for last, and see if it changed since then.
        /// </summary>
        private JsonMediaCountSummary _lastSdCardSummary;

        /// <summary>
        /// We periodically force device update based on signals that we always expect
        /// to be there - useful when TORRORA's summaries are broken.
        /// </summary>
        private DateTime _lastMusicUpdate;

        /// <summary>
        /// We periodically force device update based on signals that we always expect
        /// to be there - useful when TORRORA's summaries are broken.
        /// </summary>
        private DateTime _lastPictureUpdate;

        /// <summary>
        /// We periodically force device update based on signals that we always expect
        /// to be there - useful when TORRORA's summaries are broken.
        /// </summary>
        private DateTime _lastVideoUpdate;

        /// <summary>
        /// We periodically force device update based on signals that we always expect
        /// to be there - useful when TORRORA's summaries are broken.
        /// </summary>
        private DateTime _lastDocumentUpdate;

        /// <summary>
        /// This is used to start and stop polling the device for changes.
        /// </summary>
        private readonly Timer _timer;

        /// <summary>
        /// This indicates whether polling for changes is currently enabled or not.
        /// </summary>
        private bool _timerEnabled;

        /// <summary>
        /// This flag is always true while the device supports Media Transport; otherwise
        /// it is queried from the device.
        /// </summary>
        private bool _deviceHasPower;

        /// <summary>
        /// This contains the battery level as reported by the device.
        /// </summary>
        private uint? _devicePowerLevel;

        /// <summary>
        /// This holds on to a signal that we're doing a restore.  While that is the case,
        /// we don't want to try and sneak any HTTP requests in.
        /// This flag becomes true when we get notice that a restore has kicked off,
        /// and becomes flase if we get notice that a restore has ended.
        /// </summary>
        private bool _restoreInProgress;

        /// <summary>
        /// This command tells us that restore has started
        /// </summary>
        private DelegateCommand _restoreStartedCommand;

        /// <summary>
        /// This command tells us that restore has ended
        /// </summary>
        private DelegateCommand _restoreEndedCommand;

        /// <summary>
        /// This lock protects state for managing updating.
        /// </summary>
        private readonly object _taskLock = new object();

        /// <summary>
        /// This lock protects state for managing the device's power state.
        /// </summary>
        private readonly object _deviceHasPowerLock = new object();

        /// <summary>
        /// Encapsulates MediaSources which currently do not behave as expected by the json count request.
        /// </summary>
        private readonly HashSet<MediaSource> _disabledMediaSources;

        /// <summary>
        /// Polling uses a one-shot timer that OnTimerElapsed re-arms only after a tick finishes. A
        /// slow device round trip therefore never overlaps the next poll. Each tick starts about 30
        /// seconds after the previous one ended, not on a fixed 30 second grid.
        /// </summary>
        public DeviceMetadataSummaryWatcher(IGallaViaInfo device)
        {
            _disabledMediaSources = new HashSet<MediaSource>();
            _device = device;
            _timer = new Timer();
            _timer.AutoReset = false;
            _timer.Interval = TimeSpan.FromSeconds(30).TotalMilliseconds;
            _restoreInProgress = false;
            _restoreStartedCommand = new DelegateCommand(OnRestoreStarted);
            InternalCommands.RestoreStartedCommand.RegisterCommand(_restoreStartedCommand);
            _restoreEndedCommand = new DelegateCommand(OnRestoreEnded);
            InternalCommands.RestoreEndedCommand.RegisterCommand(_restoreEndedCommand);

            SubscribeToEvents();
        }

        /// <summary>
        /// Restore notices arrive through global composite commands. This flag is read on the timer
        /// thread without a lock, so a poll already under way can still finish after a restore has
        /// started.
        /// </summary>
        private void OnRestoreEnded()
        {
            _restoreInProgress = false;
        }

        /// <summary>
        /// The Restore command is not yet executed, but all the pre selection UI is being
        /// displayed.  We want to avoid talking to the device.
        /// </summary>
        private void OnRestoreStarted()
        {
            _restoreInProgress = true;
        }

        public uint? DevicePowerLevel
        {
            get
            {
                lock (_deviceHasPowerLock)
                {
                    return _devicePowerLevel;
                }
            }
        }

        public bool DeviceHasPower
        {
            get
            {
                lock (_deviceHasPowerLock)
                {
                    return _deviceHasPower;
                }
            }
        }

        /// <summary>
        /// This runs on a thread-pool thread. The restore check only skips device traffic, and the
        /// timer is still re-armed so polling resumes once the restore ends. Checking _timerEnabled
        /// and IsDisposed before re-arming keeps the timer from restarting after Stop or Dispose.
        /// </summary>
        private void OnTimerElapsed(object sender, ElapsedEventArgs e)
        {
            if (!_restoreInProgress)
            {
                RefreshDevicePowerInformation();
                CheckForUpdates();
            }

            if (_timerEnabled && !IsDisposed)
            {
                _timer.Start();
            }
        }

        /// <summary>
        /// This event is raised whenever a change is detected in the summary information
        /// about the music scanned on the device, indicating the need to update the local
        /// metadata cache for music.
        /// </summary>
        public event EventHandler MusicChanged;

        /// <summary>
        /// This event is raised whenever a change is detected in the summary information
        /// about the pictures scanned on the device, indicating the need to update the local
        /// metadata cache for picturess.
        /// </summary>
        public event EventHandler PicturesChanged;

        /// <summary>
        /// This event is raised whenever a change is detected in the summary information
        /// about the videos scanned on the device, indicating the need to update the local
        /// metadata cache for videos.
        /// </summary>
        public event EventHandler VideoChanged;

        /// <summary>
        /// This event is raised whenever a change is detected in the summary information
        /// about the docs scanned on the device, indicating the need to update the local
        /// metadata cache for docs.
        /// </summary>
        public event EventHandler DocsChanged;

        /// <summary>
        /// This event is raised whenever a change is detected in whether the device has power,
        /// which indicates that the device lost or regained power while connected.
        /// </summary>
        public event EventHandler DeviceHasPowerChanged;

        /// <summary>
        /// This event is raised whenever a change is detected in the battery level of the device,
        /// but is only raised when the battery becomes more full, not less.  This is less meaningful
        /// when Media Transport is enabled.
        /// </summary>
        public event EventHandler DevicePowerLevelIncreased;

        /// <summary>
        /// Call this to tell this instance to start polling the device for changes.
        /// </summary>
        public void Start()
        {
            // A repeated Start is ignored while polling is enabled, so the forced-update clocks
            // are not reset mid-session.
            lock (_taskLock)
            {
                if (!_timerEnabled)
                {
                    _timerEnabled = true;
                    // The power state is read here without notify, to set a baseline. Only changes
                    // seen on later ticks raise DeviceHasPowerChanged or
                    // DevicePowerLevelIncreased.
                    RefreshDevicePowerInformation(false);
                    // Every category's clock starts now, so no forced update happens until 300
                    // seconds of polling have passed. The first tick still raises all four events,
                    // because both last summaries are null then.
                    var now = DateTime.Now;
                    _lastMusicUpdate = now;
                    _lastPictureUpdate = now;
                    _lastVideoUpdate = now;
                    _lastDocumentUpdate = now;
                    _timer.Start();
                }
            }
        }

        /// <summary>
        /// Call this to tell this instance to stop polling the device for changes.
        /// </summary>
        public void Stop()
        {
            lock (_taskLock)
            {
                // Stopping the timer does not cancel a tick that is already running. That tick
                // sees _timerEnabled false and does not re-arm.
                _timer.Stop();
                _timerEnabled = false;
            }
        }

        /// <summary>
        /// Checks count summary metadata of internal memory and the sd card for detectable
        /// changes since the last check, and raises the matching change events.
        /// </summary>
        private void CheckForUpdates()
        {
            try
            {
                // Without an SD card, an empty summary is compared in its place. This lets count
                // changes register when a card is removed or inserted, rather than keeping the
                // last card summary.
                var sdCardSummary = _device.IsSdCardPresent ? GetMediaCountSummary(MetadataSource.RemovableMedia) : new JsonMediaCountSummary();
                // If either read throws, both last summaries stay unchanged. The next tick then
                // compares against the same baseline again.
                var internalSummary = GetMediaCountSummary(MetadataSource.InternalMemory);
                var now = DateTime.Now;

                if (!_disabledMediaSources.Contains(MediaSource.MediaServerVideoList))
                {
                    // An event fires when the clock expires or when the count differs on either
                    // memory. Only a raised event resets that category's clock, so a category with
                    // steady counts is still re-announced at least every 300 seconds.
                    if (ShouldForceUpdate(now, _lastVideoUpdate) ||
                        IsVideoCountChanged(_lastInternalSummary, internalSummary) ||
                        IsVideoCountChanged(_lastSdCardSummary, sdCardSummary))
                    {
                        Eventer.Raise(this, VideoChanged);
                        // The clock is reset with a fresh DateTime.Now rather than the shared
                        // "now". Time spent in event handlers therefore does not count toward the
                        // next forced update.
                        _lastVideoUpdate = DateTime.Now;
                    }
                }

                if (!_disabledMediaSources.Contains(MediaSource.MediaServerPicturesList))
                {
                    if (ShouldForceUpdate(now, _lastPictureUpdate) ||
                        IsPictureCountChanged(_lastInternalSummary, internalSummary) ||
                        IsPictureCountChanged(_lastSdCardSummary, sdCardSummary))
                    {
                        Eventer.Raise(this, PicturesChanged);
                        _lastPictureUpdate = DateTime.Now;
                    }
                }

                if (!_disabledMediaSources.Contains(MediaSource.MediaServerMusicList))
                {
                    if (ShouldForceUpdate(now, _lastMusicUpdate) ||
                        IsMusicCountChanged(_lastInternalSummary, internalSummary) ||
                        IsMusicCountChanged(_lastSdCardSummary, sdCardSummary))
                    {
                        Eventer.Raise(this, MusicChanged);
                        _lastMusicUpdate = DateTime.Now;
                    }
                }

                if (!_disabledMediaSources.Contains(MediaSource.Document))
                {
                    if (ShouldForceUpdate(now, _lastDocumentUpdate) ||
                        IsDocumentCountChanged(_lastInternalSummary, internalSummary) ||
                        IsDocumentCountChanged(_lastSdCardSummary, sdCardSummary))
                    {
                        Eventer.Raise(this, DocsChanged);
                        _lastDocumentUpdate = DateTime.Now;
                    }
                }
                
                // The baselines are replaced only after all four comparisons. A category that is
                // disabled still has its baseline advanced, so changes made while it was disabled
                // are not reported once it is enabled again.
                _lastInternalSummary = internalSummary;
                _lastSdCardSummary = sdCardSummary;
            }
            catch (Exception e)
            {
                FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_GENERAL_ERROR);
            }
        }

        /// <summary>
        /// Call this to see if the device has power right now.
        /// </summary>
        private void RefreshDevicePowerInformation(bool notify = true)
        {
            bool hasPower;
            uint? powerLevel;

            lock (_deviceHasPowerLock)
            {
                // Without an associated device or metadata service there is nothing to query. The
                // cached power values, and any pending notification, stay as they were.
                if (_device.AssociatedDevice == null || _device.MetaDataService == null)
                {
                    return;
                }

                // Old values are captured inside the lock and the new ones are compared after
                // leaving it. Events are then raised without holding _deviceHasPowerLock, so
                // handlers can read DeviceHasPower without deadlocking.
                hasPower = _deviceHasPower;
                powerLevel = _devicePowerLevel;

                if (_device.AssociatedDevice.TransportSupported(TransportType.MediaTransport))
                {
                    _deviceHasPower = true; // always true if MTP is supported.
                    _devicePowerLevel = _device.AssociatedDevice.BatteryLevel;
                }
                else
                {
                    try
                    {
                        _devicePowerLevel = _device.AssociatedDevice.BatteryLevel;
                        // On failure the battery level may already have been updated while the
                        // power flag keeps its old value. The exception is logged, and both
                        // notifications still compare whatever state resulted.
                        _device.MetaDataService.TryGetDeviceHavePower(out _deviceHasPower);
                    }
                    catch (Exception e)
                    {
                        FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_GENERAL_ERROR); // just swallow exceptions
                    }
                }
            }

            if (notify && hasPower != _deviceHasPower)
            {
                Eventer.Raise(this, DeviceHasPowerChanged);
            }

            if (notify)
            {
                var currentPowerLevel = _devicePowerLevel;
                var lastKnownPowerLevel = powerLevel;

                // Lifted comparison on uint? is already false when either side is null. The
                // HasValue checks make that explicit. Only a rise counts, for example 40 to 55
                // raises the event while 55 to 40 does not.
                if (currentPowerLevel > lastKnownPowerLevel && currentPowerLevel.HasValue && lastKnownPowerLevel.HasValue)
                {
                    Eventer.Raise(this, DevicePowerLevelIncreased);
                }
            }
        }

        private bool ShouldForceUpdate(DateTime now, DateTime lastUpdate)
        {
            // Strictly greater than 300 seconds: exactly five minutes since the last update does
            // not force one yet.
            return (now - lastUpdate).TotalSeconds > 300;
        }

        private bool IsVideoCountChanged(JsonMediaCountSummary lastSummary, JsonMediaCountSummary currentSummary)
        {
            // A missing baseline, such as the first poll or an SD read that returned null, always
            // counts as a change. A missing current summary never does.
            if (lastSummary == null)
            {
                return true;
            }

            return currentSummary != null && (lastSummary.VideoCount != currentSummary.VideoCount);
        }

        private bool IsPictureCountChanged(JsonMediaCountSummary lastSummary, JsonMediaCountSummary currentSummary)
        {
            if (lastSummary == null)
            {
                return true;
            }

            return currentSummary != null && (lastSummary.PictureCount != currentSummary.PictureCount);
        }

        private bool IsDocumentCountChanged(JsonMediaCountSummary lastSummary, JsonMediaCountSummary currentSummary)
        {
            if (lastSummary == null)
            {
                return true;
            }

            return currentSummary != null && (lastSummary.DocumentCount != currentSummary.DocumentCount);
        }

        private bool IsMusicCountChanged(JsonMediaCountSummary lastSummary, JsonMediaCountSummary currentSummary)
        {
            if (lastSummary == null)
            {
                return true;
            }

            // Music counts as changed when any of its five aggregate counts differ, even if the
            // track count alone is unchanged.
            return currentSummary != null &&
                (lastSummary.ArtistCount != currentSummary.ArtistCount ||
                 lastSummary.AlbumCount != currentSummary.AlbumCount ||
                 lastSummary.TrackCount != currentSummary.TrackCount ||
                 lastSummary.GenreCount != currentSummary.GenreCount ||
                 lastSummary.PlaylistCount != currentSummary.PlaylistCount);
        }

        private JsonMediaCountSummary GetMediaCountSummary(MetadataSource source)
        {
            using (var stream = _device.MetaDataService.GetMediaCountMetadata(source))
            {
                // A missing stream is tolerated only for removable media, where it yields a null
                // summary. For internal memory a null stream goes on to the reader, and an empty
                // list fails at index 0. Either failure is caught and logged by CheckForUpdates.
                if (stream == null && source == MetadataSource.RemovableMedia)
                {
                    return null;
                }
                var jsonReader = new JsonMediaReader<JsonMediaCountSummary>();
                var summaryList = jsonReader.ReadList(stream);
                return summaryList[0];
            }
        }

        /// <summary>
        /// Encapsulates MediaSource
        /// </summary>
        /// <param name="mediaSource">MediaSource which should not be considered in the processing</param>
        public void DisableMediaSource(MediaSource mediaSource)
        {
            // A disabled category is skipped by CheckForUpdates until ClearDisabledMediaSources is
            // called. The HashSet has no lock and is shared with the timer thread.
            _disabledMediaSources.Add(mediaSource);
        }

        /// <summary>
        /// Releases managed and unmanaged resources allocated by this instance.
        /// </summary>
        /// <param name="disposing">true to explicitly indicate that this object is being disposed by user code; 
        /// false to indicate that this object is being disposed by the garbage collector.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The handler is detached before the timer is disposed, so a late tick does not
                // call back into a disposed watcher. The restore commands stay registered.
                UnsubscribeFromEvents();
                _timer.Dispose();
            }

            base.Dispose(disposing);
        }

        private void SubscribeToEvents()
        {
            _timer.Elapsed += OnTimerElapsed;
        }

        private void UnsubscribeFromEvents()
        {
            _timer.Elapsed -= OnTimerElapsed;
        }

        /// <summary>
        /// Clears all the disabled media sources
        /// </summary>
        public void ClearDisabledMediaSources()
        {
            this._disabledMediaSources.Clear();
        }
    }
}
