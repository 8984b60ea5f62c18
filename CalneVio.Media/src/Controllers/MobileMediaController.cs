/*
 * Handles wireless media sync for a media feature. After a device connects or the service's source
 * becomes ready, the next completed refresh checks whether the current device is enabled for
 * wireless sync, and then pushes wireless metadata to it, asks the user to settle a library
 * conflict, or checks that the device is up to date. Two flags coordinate this: one marks that a
 * check is owed, and the other holds the check back while a mobile sync install runs. While a
 * device is connected, the controller also listens for an unsupported app version report and
 * offers an upgrade.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Microsoft.Practices.Composite.Presentation.Events;
using Torrora.Application.Utilities.Configuration;
using CalneVio.Common.Configuration;
using CalneVio.Common.Events;
using CalneVio.Common.Resources;
using CalneVio.Common.ViewModel;
using CalneVio.Media.Commands;
using CalneVio.Media.Dialogs;
using CalneVio.Services.Configuration;
using Torrora.Media;
using Torrora.Media.CommandRunner.SyncEvents;
using Torrora.Media.Device;
using Torrora.Media.Source;
using Torrora.Media.Sync;
using Torrora.Media.Sync.MobileMediaSync;

namespace CalneVio.Media.Controllers
{
    /// <summary>
    /// Generic over the concrete sync service type so the device synchronizer can be asked to
    /// update with that type's wireless metadata.
    /// </summary>
    internal sealed class MobileMediaController<T> : MediaFeatureController<T> where T : class, IMobileMediaSyncService
    {
        private readonly MobileLibraryHelper _mobileLibraryHelper;
        /// <summary>
        /// Set on device connect and on source ready, and cleared by the first refresh that acts on
        /// it, so the check runs once per such event.
        /// </summary>
        private bool _needDeviceMetadataRefresh;
        /// <summary>
        /// True between the install-started and install-completed events.
        /// </summary>
        private bool _installing;

        internal MobileMediaController(FeatureViewModelBase viewModel) : base(viewModel)
        {
			// Service is the base service cast to the mobile sync interface; validating it here
			// makes construction fail instead of the first event handler.
			Torrora.Common.Utilities.Validate.ParamNotNull(Service, "Service");
            _mobileLibraryHelper = new MobileLibraryHelper(Api);
            SubscribeToEvents();
        }

        private IMobileMediaSyncService Service
        {
            get { return (IMobileMediaSyncService)base.Service; }
        }

        /// <summary>
        /// Resolved on every access rather than cached.
        /// </summary>
        private IMobileMediaSyncServer MobileSyncServer
        {
            get { return MediaSyncApplication.Resolver.Resolve<IMobileMediaSyncServer>(); }
        }

        protected override string GetDeviceDisconnectMessage()
        {
            // When any device is enabled for wireless sync, the reconnect label is followed by a
            // blank line and the wireless reconnect hint; otherwise the base message is used.
            if (MobileSyncServer.DeviceConfiguration.AreAnyDevicesEnabled())
            {
                return String.Format("{0}\r\n\r\n{1}", Language.ReconnectLabel, Language.___ReconnectWifiMusicLabel);
            }
            else
            {
                return base.GetDeviceDisconnectMessage();
            }
        }

        protected override void OnDeviceDisconnected(object sender, EventArgs e)
        {
            // Stops listening for version reports once the device is gone; OnDeviceConnected
            // subscribes again.
            MediaSyncApplication.Events.GetEvent<UnsupportedDeviceAppVersionFound>().Unsubscribe(UnsupportedWifiAppFound);
            base.OnDeviceDisconnected(sender, e);
        }

        protected override void OnDeviceConnected(object sender, EventArgs eventArgs)
        {
            // Marks the next refresh to re-evaluate the device's wireless state.
            _needDeviceMetadataRefresh = true;
            MediaSyncApplication.Events.GetEvent<UnsupportedDeviceAppVersionFound>().Subscribe(UnsupportedWifiAppFound);
            base.OnDeviceConnected(sender, eventArgs);
        }

        private void OnSourceReady(object sender, EventArgs e)
        {
            _needDeviceMetadataRefresh = true;
        }

        private void OnSyncServiceRefresh(object sender, MediaSourceEventArgs e)
        {
            // While installing, this returns before the flag is cleared, so the first refresh
            // after the install completes still performs the check.
            if (_installing)
            {
                return;
            }
            if (!_needDeviceMetadataRefresh)
            {
                return;
            }

            // Cleared before any branch runs, so later refreshes skip the check until another
            // connect or source-ready event sets the flag again.
            _needDeviceMetadataRefresh = false;

            if (MobileSyncServer.DeviceConfiguration.IsCurrentDeviceEnabled())
            {
                // A matching library gets its metadata pushed. A mismatch means the user must
                // decide whether the device should be enabled for this library.
                if (Service.DoesDeviceLibraryMatchCurrent())
                {
                    int libraryTrackCount;
                    // The warning goes through InvokeHandler with the count reported by the
                    // service, and the metadata update below still proceeds.
                    if (Service.IsLibraryTooLarge(out libraryTrackCount))
                    {
                        InvokeHandler(() => ShowMusicLibraryWillBeReducedWarning(libraryTrackCount));
                    }

                    MobileSyncServer.DeviceSynchronizer.UpdateCurrentDeviceWithWirelessMetadata<T>();
                }
                else
                {
                    PromptUserOnRemoteLibraryConflict();
                }
            }
            else
            {
                // A device that is not enabled for wireless sync is only validated.
                MobileSyncServer.DeviceSynchronizer.ValidateCurrentDeviceIsUpToDate();
            }
        }

        private void ShowMusicLibraryWillBeReducedWarning(int libraryTrackCount)
        {
            _mobileLibraryHelper.WarnIfMusicLibraryTooLarge(libraryTrackCount);
        }

        internal void PromptAndLaunchNewWifiInstall()
        {
            // Shows an OK/Cancel upgrade prompt. OK starts the update on the device. Cancel stops
            // the wireless server only when no device remains enabled, so an enabled device keeps
            // its server.
            InvokeHandler(() =>
            {
                DesktopMessageBoxViewModel viewModel = new DesktopMessageBoxViewModel(MessageBoxButton.OKCancel);
                viewModel.Image = "/CalneVio.Common;Component/Resources/warning.png";
                viewModel.MessageText = Language.___WifiOldVersionTitle;
                viewModel.ExplanationText = String.Format("{0}\r\n\r\n{1}", Language.___WifiOldVersionMessage,
                                                          Language.___WifiOldVersionUpgradeMessage);
                // Gives the first button the initial focus.
                viewModel.SetButtonFocus(0);

                Notifier.RaiseDesktopMessageBox(viewModel);

                if (viewModel.Result == MessageBoxResult.OK)
                {
                    MobileMediaSyncCommands.UpdateMobileSyncOnDevice();
                }
                else
                {
                    IMobileMediaSyncServer mobileSyncServer = MediaSyncApplication.Resolver.Resolve<IMobileMediaSyncServer>();
                    if (!mobileSyncServer.DeviceConfiguration.AreAnyDevicesEnabled())
                    {
                        mobileSyncServer.StopMobileSyncServer();
                    }
                }
            });
        }

        private void PromptUserOnRemoteLibraryConflict()
        {
            InvokeHandler(() =>
            {
                DesktopMessageBoxViewModel viewModel = new DesktopMessageBoxViewModel(MessageBoxButton.YesNo);
                viewModel.Image = "/CalneVio.Common;Component/Resources/warning.png";
                viewModel.MessageText = Language.___MobileLibraryConflictTitle;
                viewModel.ExplanationText = Language.___MobileLibraryConflictMessage;

                Notifier.RaiseDesktopMessageBox(viewModel);

                // Yes enables the current device for wireless sync and No disables it; only Yes
                // goes on to the metadata update and the album art check.
                bool enableDevice = viewModel.Result == MessageBoxResult.Yes;
                if (enableDevice)
                {
                    MobileSyncServer.DeviceConfiguration.EnableCurrentDevice();
                }
                else
                {
                    MobileSyncServer.DeviceConfiguration.DisableCurrentDevice();
                }

                if (enableDevice)
                {
                    MobileSyncServer.DeviceSynchronizer.UpdateCurrentDeviceWithWirelessMetadata<T>();

                    // The last import is stored as ticks. When the setting is absent,
                    // DateTime.MinValue makes the elapsed time huge, so the check always passes.
                    // Example: a last import 10 days ago passes the 7-day test below, while one 3
                    // days ago does not.
                    long lastCompleteItunesAlbumArtImport = SimpleConfiguration.GetSetting(MediaSyncApplication.Resolver, MediaConfiguration.MediaSection, ConfigurationLevel.Local, MediaConfiguration.LastCompleteiTunesAlbumArtImport, DateTime.MinValue.Ticks);
                    // Defaults to true when unset.
                    bool launchItunesForAlbumArt = SimpleConfiguration.GetSetting(MediaSyncApplication.Resolver, MediaConfiguration.MediaSection, ConfigurationLevel.Local, MediaConfiguration.LaunchiTunesForAlbumArt, true);
                    if (launchItunesForAlbumArt)
                    {
                        if (DateTime.Now - new DateTime(lastCompleteItunesAlbumArtImport) > new TimeSpan(7, 0, 0, 0))
                        {
                            ICommand importITunesAlbumArt = MediaSyncApplication.Application.MenuViewModel.ImportITunesAlbumArtCommand;
                            // Runs the menu's import command only if it can execute now; otherwise
                            // nothing is started.
                            if (importITunesAlbumArt.CanExecute(null))
                            {
                                MediaSyncApplication.Application.MenuViewModel.ImportITunesAlbumArtCommand.Execute(null);
                            }
                        }
                    }
                }
            });
        }

        private void UnsupportedWifiAppFound(string appName)
        {
            // Compares the name case-insensitively against one fixed app name; any other name is
            // ignored.
            if (appName.Equals("net_torrora_bb_bbvegas_core", StringComparison.InvariantCultureIgnoreCase))
            {
                PromptAndLaunchNewWifiInstall();
                // Unsubscribing after the first match stops the prompt from repeating until the
                // next device connection subscribes again.
                MediaSyncApplication.Events.GetEvent<UnsupportedDeviceAppVersionFound>().Unsubscribe(UnsupportedWifiAppFound);
            }
        }

        /// <summary>
        /// The version-report subscription is not made here; it follows device connect and
        /// disconnect.
        /// </summary>
        private void SubscribeToEvents()
        {
            Service.RefreshComplete += OnSyncServiceRefresh;
            Service.SourceReady += OnSourceReady;
            MediaSyncApplication.Events.GetEvent<MobileSyncInstallStartedEvent>().Subscribe(OnInstallStarted);
            MediaSyncApplication.Events.GetEvent<MobileSyncInstallCompletedEvent>().Subscribe(OnInstallCompleted);
        }

        private void OnInstallCompleted(VoidType obj)
        {
            _installing = false;
        }

        private void OnInstallStarted(VoidType obj)
        {
            _installing = true;
        }

        private void UnsubscribeFromEvents()
        {
            Service.RefreshComplete -= OnSyncServiceRefresh;
            Service.SourceReady -= OnSourceReady;
            // Also removes the version-report handler in case a device is still connected at
            // disposal.
            MediaSyncApplication.Events.GetEvent<UnsupportedDeviceAppVersionFound>().Unsubscribe(UnsupportedWifiAppFound);
            MediaSyncApplication.Events.GetEvent<MobileSyncInstallStartedEvent>().Unsubscribe(OnInstallStarted);
            MediaSyncApplication.Events.GetEvent<MobileSyncInstallCompletedEvent>().Unsubscribe(OnInstallCompleted);
        }

        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                UnsubscribeFromEvents();
            }

            base.Dispose(isDisposing);
        }
    }
}
