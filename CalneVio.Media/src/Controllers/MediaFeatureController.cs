/*
 * Base controller for media features. It resolves the application API and a dialog notifier from
 * the container, gets the sync service of type T, wires a refresh command to it, and listens to
 * device connect, disconnect, failure and acquiring events. A service reporting that its
 * destination is not ready is handled exactly like a device disconnect. A failed connection
 * produces a status message that depends on the failure kind, and Dispose detaches every handler
 * it attached.
 */
using System;
using System.Windows;
using Microsoft.Practices.Unity;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;
using CalneVio.Common;
using CalneVio.Common.Commands;
using CalneVio.Common.Controllers;
using CalneVio.Common.Dialogs;
using CalneVio.Common.ViewModel;
using CalneVio.Media.ViewModel;
using Torrora.Media.Device;
using Torrora.Media.Sync;

namespace CalneVio.Media.Controllers
{
    internal class MediaFeatureController<T> : FeatureControllerBase
        where T : class, ISyncService
    {
        protected ISyncService Service { get; set; }
        protected IBBMusicSyncAPI Api { get; set; }
        protected DialogMessageNotifier Notifier { get; set; }

        internal MediaFeatureController(FeatureViewModelBase viewModel)
            : base(viewModel)
        {
            Api = MediaSyncApplication.Resolver.Resolve<IBBMusicSyncAPI>();
            Notifier = MediaSyncApplication.Resolver.Resolve<DialogMessageNotifier>();
            Validate.ParamNotNull(Api, "Api");

            // CreateCommands and SubscribeToEvents both use Service, so it has to be assigned
            // before they run.
            Service = Api.GetService<T>();
            
            CreateCommands();
            SubscribeToEvents();
        }

        /// <summary>
        /// This is a direct cast, so it throws InvalidCastException if the view model is not a
        /// MediaFeatureViewModel.
        /// </summary>
        protected MediaFeatureViewModel MediaFeatureViewModel { get { return (MediaFeatureViewModel) ViewModel; } }

        public override void OnDeviceConnectionFailed(object sender, EventArgs e)
        {
            var failureEventArgs = e as FailureEventArgs<UsbFailureInfo>;

            // Failures that do not carry UsbFailureInfo are ignored and leave the view unchanged.
            if (failureEventArgs == null)
            {
                return;
            }

            InvokeHandler(delegate
            {
                if (ViewModel.IsFeatureSupported)
                {
                    // show the status message on the first tab/panel only
                    var statusMessageViewModel = new StatusMessageViewModel { ShowProgressBar = false, ShowConnectDeviceImage = false };
                    // There are three cases. A general connection error gets a centred heading and
                    // a connection-troubleshooting help link. An encrypted device gets its own
                    // title, message and help link. Anything else gets a generic title, the
                    // failure reason as its message, and no link.
                    statusMessageViewModel.ShowCentredHeadingStyle = UsbFailureMessages.IsGeneralConnectionError(failureEventArgs);
                    if (statusMessageViewModel.ShowCentredHeadingStyle)
                    {
                        statusMessageViewModel.Title = CalneVio.Common.Resources.Language.UsbConnectionError;
                        statusMessageViewModel.HelpLinkText = CalneVio.Common.Resources.Language.TroubleShootConnection;
                        statusMessageViewModel.HelpType = HelpType.DeviceConnection;
                        statusMessageViewModel.ShowHelpLink = true;
                    }
                    else if (failureEventArgs.Failure.Reason == UsbFailureReason.DeviceIsEncrypted)
                    {
                        statusMessageViewModel.Title = CalneVio.Common.Resources.Language.EncryptedSystemFilesTitle;
                        statusMessageViewModel.Message = CalneVio.Common.Resources.Language.MediaEncryptedOnDrive;
                        statusMessageViewModel.HelpType = HelpType.EncryptedSystemFilesOnDrive_Media;
                        statusMessageViewModel.HelpLinkText = CalneVio.Common.Resources.Language.___EncryptedDeviceWarningWithDftpEnabledLink;
                        statusMessageViewModel.ShowHelpLink = true;
                    }
                    else
                    {
                        statusMessageViewModel.Title = CalneVio.Common.Resources.Language.MediaServicesNotAvailable;
                        statusMessageViewModel.Message = UsbFailureMessages.GetReason(failureEventArgs);
                    }

                    ViewModel.StatusMessage = statusMessageViewModel;
                }

                // These run even when the feature is unsupported, so every failure handled here
                // clears the status bar and marks the device disconnected.
                ViewModel.StatusBarContent = null;
                ViewModel.IsDeviceConnected = false;
            });
        }

        private void CreateCommands()
        {
            ViewModel.RefreshServiceCommand = new CommandBase(delegate
            {
                // The command only asks the service to refresh; nothing is awaited or checked
                // here.
                Service.Refresh();
            });
        }

        private void SubscribeToEvents()
        {
            Api.DeviceConnected += OnDeviceConnected;
            Api.DeviceDisconnected += OnDeviceDisconnected;
            Api.DeviceConnectionFailed += OnDeviceConnectionFailed;
            Api.DeviceAcquiring += OnDeviceConnecting;
            // Routing DestinationIsNotReady to OnDeviceDisconnected makes a destination that is
            // not ready look like a disconnected device to the view.
            Service.DestinationIsNotReady += OnDeviceDisconnected;
        }

        private void UnsubscribeFromEvents()
        {
            Api.DeviceConnected -= OnDeviceConnected;
            Api.DeviceDisconnected -= OnDeviceDisconnected;
            Api.DeviceConnectionFailed -= OnDeviceConnectionFailed;
            Api.DeviceAcquiring -= OnDeviceConnecting;
            Service.DestinationIsNotReady -= OnDeviceDisconnected;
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
