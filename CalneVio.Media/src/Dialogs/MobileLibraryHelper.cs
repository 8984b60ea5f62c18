namespace CalneVio.Media.Dialogs
{
    using System;
    using System.Collections.Generic;
    using System.Windows;

    using Torrora.Application.Logging;
    using Torrora.Application.Utilities.Configuration;
    using Torrora.Application.Utilities.Constants;
    using CalneVio.Common.Configuration;
    using CalneVio.Common.Dialogs;
    using CalneVio.Common.Resources;
    using CalneVio.Common.ViewModel;
    using Torrora.Media.Device;
    using Torrora.Media.Sync;

    public class MobileLibraryHelper
    {
        #region Fields
        /// <summary>
        /// This holds device pins prompted in this process only. The setting that lasts across runs
        /// is the DontShowMobileLibraryWarning configuration.
        /// </summary>
        private readonly HashSet<uint> _devicesPrompted;
        private readonly object _devicesPromptedLock = new object();
        #endregion

        /// <summary>
        /// This is the API used by the class.
        /// </summary>
        private IBBMusicSyncAPI Api { get; set; }

        public MobileLibraryHelper(IBBMusicSyncAPI api)
        {
            this.Api = api;
            _devicesPrompted = new HashSet<uint>();
        }

        #region Functions
        /// <summary>
        /// Check the configuration to see if they want to suppress warning notifications for this device.
        /// </summary>
        /// <param name="pin">The pin that we are going to be checking.</param>
        /// <returns>Boolean true if the user has checked the box not to display.</returns>
        public bool DontShowMobileLibraryWarning(string pin)
        {
            var DontShowMobileLibraryWarning = SimpleConfiguration.GetDeviceSetting(
                BBMusicSyncAPI.Resolver, 
                MediaConfiguration.MediaSection,
                pin, 
                MediaConfiguration.DontShowMobileLibraryWarning, 
                false);
            return DontShowMobileLibraryWarning;
        }

        /// <summary>
        /// Determine if we have a library that is too large on the desktop and display a message for the user instructing them that
        /// they need to remove some music.
        /// </summary>
        /// <param name="libraryTrackCount">The count of tracks in the library being synced.</param>
        public void WarnIfMusicLibraryTooLarge(int libraryTrackCount)
        {
            var selectedDevice = this.Api.SelectedDevice;
            if (selectedDevice == null)
            {
                LogManager.FENRETOLogger.WriteToLog(LogConstants.MobileSync.ServerSetup, "WarnIfMusicLibraryTooLarge, The device is null warning message not being displayed!");
                return;
            }
            // This call marks the device as prompted even when the warning is suppressed, so each
            // device is checked only once per helper instance.
            bool hasDeviceBeenPrompted = HasDeviceBeenPrompted(selectedDevice);
            bool dontShowFutureWarnings = this.DontShowMobileLibraryWarning(selectedDevice.Pin.ToString());

            LogManager.FENRETOLogger.WriteToLog(
                LogConstants.MobileSync.ServerSetup, 
                string.Format("WarnIfMusicLibraryTooLarge, Suppress future warning messages: {0}. " +
                              "Has this device been prompted with this warning: {1}. " +
                              "Number of tracks in music library: {2}",
                    dontShowFutureWarnings, hasDeviceBeenPrompted, libraryTrackCount));

            // Both conditions must hold: the user has not opted out, and the device has not been
            // seen in this session.
            if (!dontShowFutureWarnings && !hasDeviceBeenPrompted)
            {
                var dialogMessageNotifier = BBMusicSyncAPI.Resolver.Resolve<DialogMessageNotifier>();
                var viewmodel = new DesktopMessageBoxViewModel(MessageBoxButton.OK)
                                    {
                                        MessageText = Language.___WiFiMusicSyncWarningsTitle,
                                        CheckField = Language.DoNotShowMessageAgain,
                                        ExplanationText = string.Format("{0}\r\n\r\n{1}", Language.___TooLargeLabelWiFiMusic, Language.___TooLargeOKLabelWiFiMusic),

                                    };
                dialogMessageNotifier.RaiseDesktopMessageBox(viewmodel);
                // The checkbox state is read after the message box returns, so the opt-out is
                // stored only when the user ticked it.
                if (viewmodel.CheckFieldState)
                {
                    SimpleConfiguration.CommitDeviceSetting(
                        BBMusicSyncAPI.Resolver, 
                        MediaConfiguration.MediaSection,
                        selectedDevice.Pin.ToString(),
                        MediaConfiguration.DontShowMobileLibraryWarning,
                        true);
                }
            }
        }

        /// <summary>
        /// Threadsafe method for checking whether or not we have previously prompted
        /// the user they have a library that's too large. Once queried once,
        /// the device will be marked as prompted and it will not prompt again.
        /// </summary>
        /// <param name="device">The device to check.</param>
        /// <returns>True if already prompted ever.</returns>
        private bool HasDeviceBeenPrompted(IGallaViaInfo device)
        {
            lock (_devicesPromptedLock)
            {
                // The check and the add happen under one lock, so two threads querying the same
                // pin cannot both get false.
                var hasBeenPrompted = _devicesPrompted.Contains(device.Pin);
                if (!hasBeenPrompted)
                {
                    _devicesPrompted.Add(device.Pin);
                }
                return hasBeenPrompted;
            }
        }
        #endregion
    }
}
