/*
 * Connects the music service to the music view model and keeps the view in step with the service's
 * state. Service events are routed into the view model. Depending on what they report, the view
 * switches the active content pane, enables or disables the music feature with a status message,
 * shows USB connection failures, and hosts a Windows Media Player listener while that player runs.
 * When third-party tracks are found, the user is prompted at once if the music content is active.
 * Otherwise a flag guarded by a lock holds the prompt until the view is next activated. The
 * constructor subscribes to every event and Dispose removes each of them again.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Forms.Integration;
using System.Windows.Threading;
using Microsoft.Practices.Composite.Events;
using Torrora.Application.Logging;
using Torrora.Application.Utilities;
using Torrora.Application.Utilities.Configuration;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;
using CalneVio.Common.Commands;
using CalneVio.Common.Configuration;
using CalneVio.Common.Dialogs;
using CalneVio.Common.Events;
using CalneVio.Common.Extensions;
using CalneVio.Common.Resources;
using CalneVio.Common.View;
using CalneVio.Common.ViewModel;
using CalneVio.Media.ViewModel;
using CalneVio.Media.ViewModel.Music;
using CalneVio.Services.Configuration;
using CalneVio.Services.Tasks;
using Torrora.Media;
using Torrora.Media.CommandRunner.SyncEvents;
using Torrora.Media.Device;
using Torrora.Media.Source;
using Torrora.Media.Source.WindowsMedia;
using Torrora.Media.Sync;
using Torrora.Media.Sync.SyncProviders;
using Microsoft.Practices.Composite.Presentation.Events;

namespace CalneVio.Media.Controllers.Music
{
    /// <summary>
    /// Nearly every view model update goes through InvokeHandler, and each subscription made in the
    /// constructor is removed in Dispose.
    /// </summary>
    internal sealed class MusicController : MediaFeatureController<IMusicService>
    {
        #region Private fields

        /// <summary>
        /// Created in the constructor and stopped in Dispose, but only if it is running at that
        /// point.
        /// </summary>
        private readonly DispatcherTimer _statusTextTimer;
        /// <summary>
        /// Guards _discoveredTracksNotificationRequired, which both the discovery handler and the
        /// view activation handler read and write.
        /// </summary>
        private readonly object _newTracksDiscoveredLock = new object();
        /// <summary>
        /// Set when tracks are discovered while the music content is not active. The next view
        /// activation clears it and shows one prompt, however many discoveries happened before
        /// that.
        /// </summary>
        private bool _discoveredTracksNotificationRequired;
        /// <summary>
        /// Assigned only in the constructor. Its EnableNormalState event refreshes the information
        /// text.
        /// </summary>
        private TaskWaitingStateHelper _taskWaitingStateHelper;

        #endregion

        #region Constructor

        internal MusicController(MusicViewModel viewModel)
            : base(viewModel)
        {
            // The service is checked through the casting property, because SubscribeToEvents
            // dereferences it.
            Validate.ParamNotNull(Service, "Service");
            Validate.ParamNotNull(viewModel, "viewModel");
            _statusTextTimer = new DispatcherTimer();
            // The helper must exist before SubscribeToEvents runs, since that method attaches to
            // the helper's EnableNormalState event.
            _taskWaitingStateHelper = new TaskWaitingStateHelper(Service);
            // Subscribing last means every field is assigned before any handler can run.
            SubscribeToEvents();
        }
        #endregion
        
        /// <summary>
        /// Returns the same helper for the controller's lifetime, because the field is only set in
        /// the constructor.
        /// </summary>
        internal TaskWaitingStateHelper TaskWaitingStateHelper 
        {
            get { return _taskWaitingStateHelper; }
        }

        #region Properties

        /// <summary>
        /// Cast the service as IMusicService
        /// </summary>
        private IMusicService Service
        {
            // The cast succeeds only if the base holds an IMusicService. Any other type throws
            // InvalidCastException.
            get { return (IMusicService)base.Service; }
        }

        /// <summary>
        /// Cast the viewmodel as MusicViewModel
        /// </summary>
        private MusicViewModel MusicViewModel
        {
            // Every MusicViewModel access in this class goes through this cast of the base view
            // model.
            get { return (MusicViewModel)ViewModel; }
        }

        #endregion

        #region Method

        /// Change the selection mode for music (collections/tracks/everything/none)
        /// and change the viewmodel BottomPaneContent accordingly
        internal void ChangeMusicSelectionMode(MusicSelectionMode newMode)
        {
            // Only the content switch and the status bar update run through InvokeHandler. The
            // autofill reset and the service call below run directly.
            InvokeHandler(delegate
            {
                // Each mode selects one content pane; for example, Songs shows TracksContent. An
                // unrecognised enum value throws ArgumentException.
                switch (newMode)
                {
                    case MusicSelectionMode.Collections:
                        MusicViewModel.ActiveContent = MusicViewModel.CollectionsContent;
                        break;

                    case MusicSelectionMode.Songs:
                        MusicViewModel.ActiveContent = MusicViewModel.TracksContent;
                        break;

                    case MusicSelectionMode.All:
                        MusicViewModel.ActiveContent = MusicViewModel.AllMusicContent;
                        break;

                    case MusicSelectionMode.None:
                        MusicViewModel.ActiveContent = MusicViewModel.NoMusicContent;
                        break;

                    default:
                        throw new ArgumentException("Invalid MusicSelectionMode", "newMode");
                }
                // Recomputed after ActiveContent changes, so the status bar matches the pane just
                // selected.
                MusicViewModel.StatusBarContent = MusicViewModel.GetStatusPaneContent();
            });

            //reset autofill settings (the library will be refreshed)
            if (MusicViewModel.MusicItemsHelperViewModel.IsAutofillSelected)
            {
                // The flag is cleared before the command executes, so the command sees autofill as
                // off.
                MusicViewModel.MusicItemsHelperViewModel.IsAutofillSelected = false;
                MusicViewModel.MusicItemsHelperViewModel.AutofillSelectionChangedCommand.Execute(null);
            }

            // The service learns the new mode last, after the view and the autofill state have
            // been updated.
            Service.ChangeMusicSelectionMode(newMode);
        }


        /// <summary>
        /// Show Information Text (BehavourPane infobar) to indicate 
        /// whether Everything is to be synced (so Autofill is disabled) 
        /// or Collections/Nothing Selected (so Autofill is enabled)
        /// </summary>
        internal void SetInformationText(MusicSelectionMode newMode)
        {
            //BugFix 18717 - test whether view in supported state before doing work
            if (!MusicViewModel.IsFeatureSupported || !MusicViewModel.InformationRefreshFlag)
            {
                // Returning here leaves InformationRefreshFlag untouched, so a later call made
                // while the feature is supported can still show the text.
                return;
            }
            // Clearing the flag means each time the flag is set allows one update. Later calls
            // return early until something sets it to true again.
            MusicViewModel.InformationRefreshFlag = false;

            MusicSelectionMode selectionMode = newMode;
            // Collections, All and Songs each show their own notification and un-dismiss the bar.
            // None, or any other value, only marks the bar dismissed and leaves the previous
            // InformationText in place.
            switch (selectionMode)
            {
                case MusicSelectionMode.Collections:
                    MusicViewModel.InformationDismissed = false;
                    MusicViewModel.InformationText = Language.___NotificationSyncMusicCollections;
                    break;

                case MusicSelectionMode.All:
                    MusicViewModel.InformationDismissed = false;
                    MusicViewModel.InformationText = Language.___NotificationSyncMusicEverything;
                    break;

                case MusicSelectionMode.Songs:
                    MusicViewModel.InformationDismissed = false;
                    MusicViewModel.InformationText = Language.___NotificationSyncMusicTracks;
                    break;

                default:
                    MusicViewModel.InformationDismissed = true;
                    break;
            }
        }

        protected override void OnDeviceDisconnected(object sender, EventArgs e)
        {
            // Filters are reset before the base handler runs.
            MusicViewModel.ResetFilters();
            base.OnDeviceDisconnected(sender, e);
        }

        protected override void OnDeviceConnected(object sender, EventArgs e)
        {
            InvokeHandler(delegate
            {
                // The view takes the service's current selection mode before the base connect
                // handling runs.
                MusicViewModel.SelectionMode = Service.MusicSelectionMode;
            });

            base.OnDeviceConnected(sender, e);
        }

        public bool AreSelectionsPendingSync()
        {
            // True when the service reports selection changes that have not been synced yet.
            return Service.HasUnsyncedSelectionChanges;
        }
        
        public override void OnDeviceConnectionFailed(object sender, EventArgs e)
        {
            // Only failures that carry UsbFailureInfo are handled. Any other event args leave the
            // view unchanged.
            FailureEventArgs<UsbFailureInfo> eventArgs = e as FailureEventArgs<UsbFailureInfo>;
            if (eventArgs == null)
            {
                return;
            }

            InvokeHandler(delegate
            {
                // The status message is built only while the feature is supported. The status bar
                // reset and the disconnected flag below apply either way.
                if (ViewModel.IsFeatureSupported)
                {
                    StatusMessageViewModel messageViewModel = new StatusMessageViewModel();
                    messageViewModel.ShowProgressBar = false;
                    messageViewModel.ShowConnectDeviceImage = false;
                    
                    // General connection errors get a centred heading and a troubleshooting link.
                    // Encrypted system files get their own title and help link. Any other reason
                    // shows the generic title with the text from UsbFailureMessages.GetReason.
                    messageViewModel.ShowCentredHeadingStyle = UsbFailureMessages.IsGeneralConnectionError(eventArgs);
                    if (messageViewModel.ShowCentredHeadingStyle)
                    {
                        messageViewModel.Title = Language.UsbConnectionError;
                        messageViewModel.HelpLinkText = Language.TroubleShootConnection;
                        messageViewModel.HelpType = HelpType.SyncFailure;
                        messageViewModel.ShowHelpLink = true;
                    }
                    else
                    {
                        if (eventArgs.Failure.Reason == UsbFailureReason.EncryptedSystemFiles)
                        {
                            messageViewModel.Title = Language.EncryptedSystemFilesTitle;
                            messageViewModel.Message = Language.MediaEncryptedOnDrive;
                            messageViewModel.HelpType = HelpType.AppEncryptedMedia;
                            messageViewModel.HelpLinkText = Language.___EncryptedDeviceWarningWithDftpEnabledLink;
                            messageViewModel.ShowHelpLink = true;
                        }
                        else
                        {
                            messageViewModel.Title = Language.MediaServicesNotAvailable;
                            messageViewModel.Message = UsbFailureMessages.GetReason(eventArgs);
                        }
                    }
                    
                    ViewModel.StatusMessage = messageViewModel;
                }

                // Clearing the status bar and marking the device disconnected happens even when no
                // message is shown.
                ViewModel.StatusBarContent = null;
                ViewModel.IsDeviceConnected = false;
            });
        }

        /// <summary>
        /// Tracks' information should be gathered for the display after an MTP Refresh
        /// For example, album art should be displayed properly.
        /// Display active sync music source, if tyhe library is empty, show empty message.
        /// </summary>
        private void OnMusicServiceRefresh(object sender, MediaSourceEventArgs e)
        {
            // After a refresh the library is checked again, so an empty library disables the
            // feature and a non-empty one enables it.
            InvokeHandler(ShowActiveMusicSource);
        }

        private void OnNormalStateEnabled(object sender, EventArgs e)
        {
            InvokeHandler(delegate
            {
                // Uses the service's current mode. SetInformationText returns early unless the
                // feature is supported and the refresh flag is set.
                SetInformationText(Service.MusicSelectionMode);
            });
        }

        /// <summary>
        /// No music sources were detected, thus the user should be informed of this state.
        /// </summary>
        /// <param name="sender">The message sender.</param>
        /// <param name="eventArgs">The related event arguments.</param>
        private void OnMusicSourcesUnsupported(object sender, MusicSourceStatusEventArgs eventArgs)
        {
            // A Valid status in the event args shows the active source instead of disabling the
            // feature.
            CheckMusicSourceValidity(eventArgs.MediaSource, eventArgs.DataSourceStatus);
        }

        /// <summary>
        /// Music Data Source Changed event comes from message box which resets the filter.
        /// </summary>
        /// <param name="sender">The message sender</param>
        /// <param name="eventArgs">The related event arguments.</param>
        private void OnMusicDataSourceChanging(object sender, EventArgs eventArgs)
        {
            // Filters are cleared before the data source changes.
            MusicViewModel.ResetFilters();
        }

        /// <summary>
        /// Check if the music source is valid
        /// </summary>
        /// <param name="musicSource">A value representing the desired music source to check for validity.</param>
        /// <param name="sourceStatus">A value indicating the music source status.</param>
        private void CheckMusicSourceValidity(MediaSource musicSource, DataSourceStatus sourceStatus)
        {
            // A valid source goes straight to the library check, which may still disable the
            // feature if the library is empty.
            if (sourceStatus == DataSourceStatus.Valid)
            {
                ShowActiveMusicSource();
                return;
            }
            // These empty defaults survive any combination not matched below. For example, Invalid
            // with NotSpecified disables the feature with an empty title and message.
            string title = string.Empty;
            string message = string.Empty;

            DataSourceStatus datasourceStatus = sourceStatus;
            switch (datasourceStatus)
            {
                case (DataSourceStatus.Invalid):
                    if (musicSource == MediaSource.Itunes)
                    {
                        title = Language.___ItunesWrongVersion;
                        // The format takes the current source first and the alternative second.
                        // Here that is iTunes then WMP; the WMP branch reverses the order.
                        message = string.Format(Language.___UpdateOrChangeMusicSourceFormat2, Language.___iTunes, Language.___WMP);
                    }
                    else if (musicSource == MediaSource.WindowsMediaPlayer)
                    {
                        title = Language.___WmpWrongVersion;
                        message = string.Format(Language.___UpdateOrChangeMusicSourceFormat2, Language.___WMP, Language.___iTunes);
                    }
                    break;

                case (DataSourceStatus.NotAvailable):
                // Any status other than Valid and Invalid gets the "not installed" wording.
                default:
                    if (musicSource == MediaSource.Itunes)
                    {
                        title = string.Format(Language.___NotInstalled, Language.___iTunes);
                        message = string.Format(Language.___InstallOrChangeMusicSourceFormat2, Language.___iTunes, Language.___WMP);
                    }
                    else if (musicSource == MediaSource.WindowsMediaPlayer)
                    {
                        title = string.Format(Language.___NotInstalled, Language.___WMP);
                        message = string.Format(Language.___InstallOrChangeMusicSourceFormat2, Language.___WMP, Language.___iTunes);
                    }
                    else if (musicSource == MediaSource.NotSpecified)
                    {
                        title = string.Format(Language.___NotInstalled, Language.___MusicSource);
                        message = Language.___InstallMusicSources;
                    }
                    break;
            }

            // The title and message computed above are captured by the delegate that disables the
            // feature.
            InvokeHandler(delegate
            {
                DisableMusicFeature(title, message);
            });
        }

        /// <summary>
        /// Display music
        /// </summary>
        /// <param name="sender">The message sender</param>
        /// <param name="e">The message additional event information</param>
        private void OnLibraryHasBeenUpdated(object sender, SelectionChangedEventArgs e)
        {
            // An UpToDate status means there is nothing to redisplay.
            if (e.SelectionChangedStatus == SelectionChangedStatus.UpToDate)
            {
                return;
            }

            InvokeHandler(ShowActiveMusicSource);
        }

        /// <summary>
        /// When refresh is complete, check if the library is empty. If it is, it disables the music view and generates an appropriate error message
        /// </summary>
        private void ShowActiveMusicSource()
        {
            // Reached from refresh completion, selection changes and a valid source check, so each
            // of these paths re-evaluates whether the library is empty.
            if (Service.IsLibraryEmpty())
            {
                // re-disable the music view
                DisableMusicFeature(string.Format(Language.___NoSongs, GetMusicSourceName()), Language.___AddContentOrSwitchMusicSource);
                return;
            }

            EnableMusicFeature();
        }

        /// <summary>
        /// Enable Music Tab.
        /// </summary>
        private void EnableMusicFeature()
        {
            MusicViewModel.IsFeatureSupported = true;
        }

        /// <summary>
        /// Disable Music Tab.
        /// </summary>
        /// <param name="title"> error title string </param>
        /// <param name="message"> error message string </param>
        private void DisableMusicFeature(string title, string message)
        {
            // Marking the feature unsupported also makes SetInformationText and the USB failure
            // message skip their work.
            MusicViewModel.IsFeatureSupported = false;

            StatusMessageViewModel status = new StatusMessageViewModel();
            status.Title = title;
            status.Message = message;
            status.ShowProgressBar = false;
            status.ShowConnectDeviceImage = false;
            MusicViewModel.StatusMessage = status;

            // Filters are reset each time the feature is disabled.
            MusicViewModel.ResetFilters();
        }

        /// <summary>
        /// return the name of the current active music source
        /// </summary>
        private string GetMusicSourceName()
        {
            string musicSourceName;
            // Maps the service's current source to the display name used in the empty-library
            // title.
            switch (Service.GetCurrentMusicSource())
            {
                case MediaSource.Itunes:
                    musicSourceName = Language.___iTunes;
                    break;

                case MediaSource.WindowsMediaPlayer:
                    musicSourceName = Language.___WMP;
                    break;
                
                default:
                    musicSourceName = Language.___iTunes;
                    break;
            }
            return musicSourceName;
        }

        /// <summary>
        /// Dispose of any instance of the WindowsMedia.
        /// </summary>
        private void DisposeWmpInstance()
        {
            // Only the listener hosted as the host's Child is stopped and disposed. WMPInstance
            // itself stays assigned until OnWindowsMediaPlayerStarted replaces it.
            if (MusicViewModel.WMPInstance != null)
            {
                // If the child is not a WindowsMediaPlayerListener, the as-cast yields null and
                // nothing is disposed.
                WindowsMediaPlayerListener wmpListener = MusicViewModel.WMPInstance.Child as WindowsMediaPlayerListener;
                if (wmpListener != null)
                {
                    // Updates stop before the listener is disposed.
                    wmpListener.StopMediaPlayerUpdates();
                    wmpListener.Dispose();
                }
            }
        }

        /// <summary>
        /// Load the WindowsMedia player interface!
        /// </summary>
        private void OnWindowsMediaPlayerStarted(ApplicationMonitorEventArgs applicationMonitorEventArgs)
        {
            InvokeHandler(delegate
            {
                // The previous listener is disposed first, so at most one listener is polling at a
                // time.
                DisposeWmpInstance();

                // The host is sized to zero, so it takes no visible space wherever the view places
                // it.
                WindowsFormsHost newHost = new WindowsFormsHost();
                newHost.Width = 0;
                newHost.Height = 0;

                WindowsMediaPlayerListener wmp = new WindowsMediaPlayerListener();
                // The listener is registered with the resolver so other code can resolve this
                // instance.
                MediaSyncApplication.Resolver.RegisterInstance(wmp);

                newHost.Child = wmp;

                MusicViewModel.WMPInstance = newHost;

                // Need to start polling wmp for updates
                wmp.StartMediaPlayerUpdates(applicationMonitorEventArgs);
            });
        }

        /// <summary>
        /// Release resouces and dispose of the WindowsMedia Player interface
        /// </summary>
        private void OnWindowsMediaPlayerTerminated(VoidType voidType)
        {
            // Player termination only disposes the listener; the host remains on the view model.
            InvokeHandler(DisposeWmpInstance);
        }

        /// <summary>
        /// An error in the mtp service or provider.
        /// </summary>
        /// <param name="sender">The message sender.</param>
        /// <param name="e">The message additional information.</param>
        private void OnServiceRefreshFailed(object sender, ServiceRefreshFailedEventArgs e)
        {
            // Only provider and service errors disable the feature. Other failure reasons are
            // ignored here.
            if (e.Reason == ServiceRefreshFailedReason.ProviderError || e.Reason == ServiceRefreshFailedReason.ServiceError)
            {
                InvokeHandler(delegate
                {
                    ViewModel.IsFeatureSupported = false;
                    StatusMessageViewModel messageViewModel = new StatusMessageViewModel();
                    messageViewModel.Title = Language.___MusicServicesFailedToLoad;
                    messageViewModel.Message = Language.___ServicesFailedToLoadMessage;
                    messageViewModel.ShowConnectDeviceImage = false;
                    // Unlike DisableMusicFeature, this path does not reset the filters.
                    ViewModel.StatusMessage = messageViewModel;
                });
            }
        }

        private void ThirdPartyTracksDiscovered(VoidType voidType)
        {
            // The lock serialises the active-content check and the flag update with
            // OnMusicViewActivated.
            lock (_newTracksDiscoveredLock)
            {
                // if the Library tab is active, display the message straight away
                if (ViewModel.IsContentActive)
                {
                    // The prompt is requested while the lock is held, and the method returns so
                    // the flag is not set.
                    NotifyNewTracksDiscovered();
                    return;
                }

                // otherwise, display it when the tab is loaded
                _discoveredTracksNotificationRequired = true;
            }
        }

        private void OnMusicViewActivated(object sender, EventArgs e)
        {
            lock (_newTracksDiscoveredLock)
            {
                if (_discoveredTracksNotificationRequired)
                {
                    // The flag is cleared before notifying, so the next activation does not prompt
                    // again.
                    _discoveredTracksNotificationRequired = false;
                    NotifyNewTracksDiscovered();
                }
            }
        }

        private void NotifyNewTracksDiscovered()
        {
            InvokeHandler(delegate
            {
                // The default text names WMP. It switches to the iTunes name only when the current
                // source is iTunes.
                string syncSourceName = string.Format(Language.___ThirdPartyFilesFound, Language.___WMP);
                if (Service.GetCurrentMusicSource() == MediaSource.Itunes)
                {
                    syncSourceName = string.Format(Language.___ThirdPartyFilesFound, Language.___ItunesNoR);
                }

                DesktopMessageBoxViewModel viewModel = new DesktopMessageBoxViewModel(MessageBoxButton.YesNo);
                viewModel.CheckField = Language.___DontCheckAgain;
                viewModel.MessageText = Language.___ThirdPartyFilesFoundTitle;
                viewModel.ExplanationText = syncSourceName;
                // CheckFieldState and Result are read immediately after this call, so both depend
                // on the user's answer being available once it returns.
                Notifier.RaiseDesktopMessageBox(viewModel);

                if (viewModel.CheckFieldState)
                {
                    // A ticked box stores ScanForThirdPartyTracks as false at user level, whether
                    // the answer was Yes or No.
                    SimpleConfiguration.CommitSetting(
                        MediaSyncApplication.Resolver,
                        MediaConfiguration.MediaSection,
                        ConfigurationLevel.User,
                        MediaConfiguration.ScanForThirdPartyTracks,
                        false);
                }

                if (viewModel.Result == MessageBoxResult.Yes)
                {
                    // if we just run the task in the background,
                    // it can clash with any user interaction and may fail,
                    // so we display the UI
                    Task task = new Task(Language.___MovingMusic, LogManager.Logger);
                    // The task holds a single operation, which asks the service to manage the
                    // discovered tracks.
                    task.AddOperation(new Operation(() => Service.ManageDiscoveredThirdPartyTracks()));

                    ProgressViewModel<DiscoveredTracksProgressController<IMusicService>> progressViewModel = new ProgressViewModel<DiscoveredTracksProgressController<IMusicService>>();
                    progressViewModel.CancelEnabled = true;

                    TaskViewModel taskViewModel = new TaskViewModel(task, progressViewModel);

                    TaskProgressView window = new TaskProgressView(new List<TaskViewModel>{ taskViewModel },
                                                                   Language.___ManagingDiscoveredMusic,
                                                                   true);
                    // The modal window blocks until the progress view closes. Only then is the
                    // completion message shown.
                    window.ShowModalWindow();
                    
                    // show a completion message in case it completed in the background while we were busy clicking around
                    MessageDialogBox.ShowMessage(
                        Language.___MusicDiscoveryComplete,
                        Language.___MusicDiscoveryComplete,
                        Language.___ThirdPartyLoadCompleteSecond,
                        MessageBoxImage.Asterisk,
                        MessageBoxButton.OK);
                }
            });
        }

        #endregion

        #region Events

        /// <summary>
        /// Subscribe to events
        /// </summary>
        private void SubscribeToEvents()
        {
            // Each handler added here has a matching removal in UnsubscribeFromEvents.
            _taskWaitingStateHelper.EnableNormalState += OnNormalStateEnabled;
            Service.RefreshComplete += OnMusicServiceRefresh;
            Service.RefreshFailed += OnServiceRefreshFailed;
            Service.DataSourceLoadStarting += OnDataSourceLoadStarting;
            Service.MusicSourceUnsupported += OnMusicSourcesUnsupported;
            Service.SelectionChanged += OnLibraryHasBeenUpdated;
            Service.MusicDataSourceChanging += OnMusicDataSourceChanging;

            // These events come from the application's event aggregator rather than from the music
            // service.
            MediaSyncApplication.Events.GetEvent<WindowsMediaPlayerStartedEvent>().Subscribe(OnWindowsMediaPlayerStarted);
            MediaSyncApplication.Events.GetEvent<WindowsMediaPlayerStoppedEvent>().Subscribe(OnWindowsMediaPlayerTerminated);

            // third party tracks discovered
            MediaSyncApplication.Events.GetEvent<TracksDiscoveredEvent>().Subscribe(ThirdPartyTracksDiscovered);
            // View activation is where a deferred discovery prompt gets shown.
            MusicViewModel.ApplicationContentActivated += OnMusicViewActivated;
        }

        private void OnDataSourceLoadStarting(object sender, EventArgs e)
        {
            InvokeHandler(delegate
            {
                // The feature is enabled only when a device is connected and there is no error
                // condition. Otherwise the current state is left as it is.
                if (ViewModel.IsDeviceConnected && !ViewModel.IsErrorCondition)
                {
                    EnableMusicFeature();
                }
            });
        }

        /// <summary>
        /// Subscribe from events
        /// </summary>
        private void UnsubscribeFromEvents()
        {
            // Mirrors SubscribeToEvents handler by handler, so the service, the helper, the
            // aggregator and the view model no longer reference this controller.
            _taskWaitingStateHelper.EnableNormalState -= OnNormalStateEnabled;
            Service.RefreshComplete -= OnMusicServiceRefresh;
            Service.RefreshFailed -= OnServiceRefreshFailed;
            Service.DataSourceLoadStarting -= OnDataSourceLoadStarting;
            Service.MusicSourceUnsupported -= OnMusicSourcesUnsupported;
            Service.SelectionChanged -= OnLibraryHasBeenUpdated;
            Service.MusicDataSourceChanging -= OnMusicDataSourceChanging;

            MediaSyncApplication.Events.GetEvent<WindowsMediaPlayerStartedEvent>().Unsubscribe(OnWindowsMediaPlayerStarted);
            MediaSyncApplication.Events.GetEvent<WindowsMediaPlayerStoppedEvent>().Unsubscribe(OnWindowsMediaPlayerTerminated);

            // third party tracks discovered
            MediaSyncApplication.Events.GetEvent<TracksDiscoveredEvent>().Unsubscribe(ThirdPartyTracksDiscovered);
            MusicViewModel.ApplicationContentActivated -= OnMusicViewActivated;
        }

        #endregion

        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                // The listener is disposed first, then handlers are removed so no event can arrive
                // during teardown.
                DisposeWmpInstance();
                UnsubscribeFromEvents();
                
                // The timer is stopped only if it is running.
                if (_statusTextTimer.IsEnabled)
                {
                    _statusTextTimer.Stop();
                }
            }
            // The base is disposed after this class has finished its own cleanup.
            base.Dispose(isDisposing);
        }
    }
}
