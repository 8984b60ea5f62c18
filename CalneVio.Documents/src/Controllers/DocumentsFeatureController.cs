/*
 * Connects the Documents tab's view model to a device service. The constructor stores the service
 * and hooks its connect, disconnect, acquire-failed and acquire-starting events. It then loads the
 * user-level setting that says whether the feature is enabled. That flag is cached in a field and
 * written back to configuration on every set, so reads never go to configuration after
 * construction. A failed acquisition replaces the tab's status message and marks the device as
 * disconnected, and Dispose(true) removes the four event handlers again.
 */
using CalneVio.Common.Configuration;
using CalneVio.Common.Controllers;
using CalneVio.Common.ViewModel;
using Torrora.Media.Device;
using System;
using CalneVio.Documents.Configuration;
using Torrora.Common.Utilities.Events;
using Torrora.Media.Transport.Interfaces.Exceptions;
using CalneVio.Common.Resources;
using CalneVio.Common.Commands;
using Torrora.Media.CommandRunner.CommandResponses;
using Torrora.Application.Logging.Logging;
using System.Windows;
using CalneVio.Common;
using CalneVio.Common.VisualTree;
using System.Windows.Controls;

namespace CalneVio.Documents.Controllers
{
    /// <summary>
    /// This controller is specifically for the Documents tab.
    /// Common logic between this controller and other Feature tab controllers
    /// are held onto in the FeatureControllerBase class.
    /// </summary>
    class DocumentsFeatureController : FeatureControllerBase
    {
        private bool _isEnabled;
        protected IDeviceService Service { get; set; }

        internal DocumentsFeatureController(FeatureViewModelBase viewModel, IDeviceService deviceService)
            : base(viewModel)
        {
            Service = deviceService;

            SubscribeToEvents();

            InitializeFeatureEnabledSetting();
        }

        private void InitializeFeatureEnabledSetting()
        {
            // Reads the flag once, with false as the default when the user level has no stored
            // value. Later writes to the same key made elsewhere, such as by
            // RestoreDefaultsCommand, are not picked up by this instance.
            _isEnabled = SimpleConfiguration.GetSetting<bool>(DocumentsApplication.Resolver, DocumentsConfiguration.DocumentsSection, Services.Configuration.ConfigurationLevel.User, DocumentsConfiguration.IsDocumentsFeatureEnabled, false);
        }

        private static void SetFeatureEnabledSetting(bool value)
        {
            SimpleConfiguration.CommitSetting<bool>(DocumentsApplication.Resolver, DocumentsConfiguration.DocumentsSection, Services.Configuration.ConfigurationLevel.User, DocumentsConfiguration.IsDocumentsFeatureEnabled, value);
        }

        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                _isEnabled = value;
                // Every assignment is committed at once, even when the value has not changed.
                SetFeatureEnabledSetting(_isEnabled);
            }
        }

        public override void OnDeviceConnectionFailed(object sender, EventArgs e)
        {
            // The as-cast gives null when the service raises the event with another EventArgs
            // type, and that null is passed on to UsbFailureMessages unchanged.
            var failureEventArgs = e as FailureEventArgs<UsbFailureInfo>;

            InvokeHandler(() =>
            {
                // A status message is built only for a supported feature, but the status bar and
                // the connection flag below are reset in every case.
                if (ViewModel.IsFeatureSupported)
                {
                    var message = new StatusMessageViewModel();

                    message.ShowProgressBar = false;

                    //USB Failure details
                    message.ShowCentredHeadingStyle = UsbFailureMessages.IsGeneralConnectionError(failureEventArgs);

                    //USB Failure general
                    if (message.ShowCentredHeadingStyle)
                    {
                        // General connection errors get a centred heading and a troubleshooting
                        // help link, with no reason text.
                        message.Title = Language.UsbConnectionError;
                        message.HelpLinkText = Language.TroubleShootConnection;
                        message.HelpType = HelpType.TroubleShootConnection;
                        message.ShowHelpLink = true;
                    }
                    else
                    {
                        //All other errors
                        message.Title = Language.MediaServicesNotAvailable;
                        // Any other failure shows the reason text taken from the failure details
                        // under a fixed title.
                        message.Message = UsbFailureMessages.GetReason(failureEventArgs);
                    }
                    ViewModel.StatusMessage = message;
                }

                ViewModel.StatusBarContent = null;
                ViewModel.IsDeviceConnected = false;
            });
        }

        #region Event Wiring


        /// <summary>
        /// Each handler added here is removed in UnsubscribeFromEvents. The two lists must stay in
        /// step, or the service keeps a reference to this controller after it is disposed.
        /// </summary>
        private void SubscribeToEvents()
        {
            this.Service.DeviceConnected += OnDeviceConnected;
            this.Service.DeviceDisconnected += OnDeviceDisconnected;
            this.Service.DeviceAcquireFailed += OnDeviceConnectionFailed;
            this.Service.DeviceAcquireStarting += OnDeviceConnecting;
        }

        private void UnsubscribeFromEvents()
        {
            this.Service.DeviceConnected -= OnDeviceConnected;
            this.Service.DeviceDisconnected -= OnDeviceDisconnected;
            this.Service.DeviceAcquireFailed -= OnDeviceConnectionFailed;
            this.Service.DeviceAcquireStarting -= OnDeviceConnecting;
        }

        protected override void Dispose(bool isDisposing)
        {
            // Handlers are detached only on an explicit dispose and not on the finalizer path,
            // where other managed objects may already have been finalized.
            if (isDisposing)
            {
                UnsubscribeFromEvents();
            }

            base.Dispose(isDisposing);
        }

        #endregion
    }
}
