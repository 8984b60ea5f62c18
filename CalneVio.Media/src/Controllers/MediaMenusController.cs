/*
 * Drives the media menu's view model. It fills in the sync, album art import and wireless sync
 * commands, copies the wireless sync server's status and support flag into the view model, and
 * keeps those values current by reacting to events from the music service, the event aggregator,
 * the waiting-state helper and the device manager. Handlers that touch the view model run through
 * InvokeHandler. Dispose releases the subscriptions made in the constructor and disposes the album
 * art import progress view model this controller creates.
 */
using System;
using Microsoft.Practices.Composite.Presentation.Events;
using Microsoft.Practices.Composite.Regions;
using CalneVio.Common.Commands;
using CalneVio.Common.ViewModel;
using CalneVio.Media.Commands;
using CalneVio.Media.Controllers.Music;
using CalneVio.Media.Core;
using CalneVio.Media.ViewModel;
using CalneVio.Services.DeviceManager;
using Torrora.Media;
using Torrora.Media.CommandRunner.SyncEvents;
using Torrora.Media.Device;
using Torrora.Media.MobileMediaSync;
using Torrora.Media.Sync;
using Torrora.Media.Sync.MobileMediaSync;

namespace CalneVio.Media.Controllers
{
    public class MediaMenusController : ControllerBase
    {
        private ProgressViewModel<AlbumArtImportController> _albumArtImportProgressViewModel;
        private readonly WifiServerWaitingStateHelper _taskWaitingStateHelper;
        private IDeviceManager _deviceManager;

        /// <summary>
        /// Order matters: Service and ViewModel must be set before CreateCommands and
        /// InitializeViewModelProperties read them, and the waiting-state helper must exist before
        /// SubscribeToEvents attaches to its events.
        /// </summary>
        public MediaMenusController(MediaMenusViewModel viewModel) : base(viewModel)
        {
            Service = Api.GetService<MusicService>();
            _deviceManager = MediaSyncApplication.Resolver.Resolve<IDeviceManager>();
            ViewModel = viewModel;
            CreateCommands();
            InitializeViewModelProperties();
            _taskWaitingStateHelper = new WifiServerWaitingStateHelper(Service);
            SubscribeToEvents();
        }

        private IMusicService Service { get; set; }

        private MediaMenusViewModel ViewModel { get; set; }

        private void CreateCommands()
        {
            // Reuses the sync command exposed by the application's multi-progress controller
            // instead of creating one here.
            ViewModel.SyncMediaCommand = MediaSyncApplication.Application.MultiProgressViewModel.Controller.SyncMediaCommand;

            // This progress view model belongs to this controller and is disposed in Dispose.
            _albumArtImportProgressViewModel = new ProgressViewModel<AlbumArtImportController>();
            ViewModel.ImportITunesAlbumArtCommand = _albumArtImportProgressViewModel.Controller.ImportAlbumArtCommand;

            ViewModel.EnableWifiSyncCommand = MobileMediaSyncCommands.EnableWirelessSyncCommand;
        }

        private void InitializeViewModelProperties()
        {
            // Both the sync API and the server must resolve before the server status is read.
            IBBMusicSyncAPI iBBMusicSyncApi = MediaSyncApplication.Resolver.Resolve<IBBMusicSyncAPI>();
            IMobileMediaSyncServer iMobileMediaSyncServer = MediaSyncApplication.Resolver.Resolve<IMobileMediaSyncServer>();
            // If either service fails to resolve, the status properties keep whatever values they
            // had before.
            if (iBBMusicSyncApi != null && iMobileMediaSyncServer != null)
            {
                ViewModel.WirelessSyncStatus = iMobileMediaSyncServer.Status;
                ViewModel.WirelessSyncStatusVisible = iMobileMediaSyncServer.IsServerSupported;
            }

            RefreshMediaSharingVisibility();
        }

        private void RefreshMediaSharingVisibility()
        {
            ViewModel.IsMediaSharingVisible = false;
        }

        private void OnSourceLoaded(object sender, MediaSourceEventArgs mediaSourceEventArgs)
        {
            InvokeHandler(() =>
            {
                // Visibility follows whether the import command can run at the moment a data
                // source load completes, and it is recomputed on each completion.
                ViewModel.ImportITunesAlbumArtVisible = ViewModel.ImportITunesAlbumArtCommand.CanExecute(null);
            });
        }

        /// <summary>
        /// The status argument is ignored; all wireless sync properties are read again from the
        /// resolved server.
        /// </summary>
        private void OnWiFiStatusChanged(WifiServerStatus wifiServerStatus)
        {
            InitializeViewModelProperties();
        }

        private void SubscribeToEvents()
        {
            _taskWaitingStateHelper.EnableNormalState += EnableViewNormalState;
            _taskWaitingStateHelper.EnableWaitingState += EnableViewWaitingState; 

            Service.DataSourceLoadComplete += OnSourceLoaded;

            MediaSyncApplication.Events.GetEvent<WifiServerStatusChanged>().Subscribe(OnWiFiStatusChanged);

            _deviceManager.DeviceCharacteristicsUpdated += OnDeviceCharacteristicsUpdated;
        }

        private void OnDeviceCharacteristicsUpdated(object sender, EventArgs e)
        {
            InvokeHandler(RefreshMediaSharingVisibility);
        }

        private void EnableViewWaitingState(object sender, EventArgs e)
        {
            // While the helper reports a waiting state, the wireless status control is disabled;
            // EnableViewNormalState turns it back on.
            InvokeHandler(() => ViewModel.WirelessSyncStatusEnabled = false);
        }

        private void EnableViewNormalState(object sender, EventArgs e)
        {
            InvokeHandler(() => ViewModel.WirelessSyncStatusEnabled = true);
        }

        private void UnSubscribeFromEvents()
        {
            _taskWaitingStateHelper.EnableNormalState -= EnableViewNormalState;
            _taskWaitingStateHelper.EnableWaitingState -= EnableViewWaitingState; 

            Service.DataSourceLoadComplete -= OnSourceLoaded;

            MediaSyncApplication.Events.GetEvent<WifiServerStatusChanged>().Unsubscribe(OnWiFiStatusChanged);

            _deviceManager.DeviceCharacteristicsUpdated -= OnDeviceCharacteristicsUpdated;
        }

        /// <summary>
        /// Unsubscribing detaches this controller from the service, helper, aggregator and device
        /// manager, so they stop calling into it after disposal.
        /// </summary>
        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                UnSubscribeFromEvents();
                _albumArtImportProgressViewModel.Dispose();
            }

            base.Dispose(isDisposing);
        }
    }
}
