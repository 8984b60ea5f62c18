/*
 * Shows a yes/no warning about disabled transcoding for the selected device, at most once per
 * helper instance for each device PIN, unless a persisted per-device setting suppresses it.
 * Ticking the dialog's check box stores that setting. The dialog's answer is returned, or None
 * when nothing was shown.
 */
using System.Collections.Generic;
using System.Windows;
using Torrora.Application.Utilities.Configuration;
using CalneVio.Common.Configuration;
using CalneVio.Common.Dialogs;
using CalneVio.Common.Resources;
using CalneVio.Common.ViewModel;
using Torrora.Media.Device;
using Torrora.Media.Sync;

namespace CalneVio.Media
{
    public class TranscodeDisableHelper
    {
        /// <summary>
        /// Holds the PINs already prompted during this instance's lifetime. It is not persisted, so
        /// a new helper prompts again unless the setting has been stored.
        /// </summary>
        private readonly HashSet<uint> _devicesPrompted;

        private IBBMusicSyncAPI Api { get; set; }

        public TranscodeDisableHelper(IBBMusicSyncAPI api)
        {
            Api = api;
            _devicesPrompted = new HashSet<uint>();
        }

        public bool DontShowTranscodeDisabledWarning()
        {
            // Reads the flag for the device manager's current device, defaulting to false when
            // nothing has been stored.
            return SimpleConfiguration.GetDeviceSetting(
                MediaSyncApplication.Resolver,
                MediaConfiguration.MediaSection,
                Api.DeviceManager.CurrentDevice.Pin.ToString(),
                MediaConfiguration.DontShowTranscodeDisableWarning,
                false);
        }

        public MessageBoxResult WarnIfTranscodingDisabled()
        {
            MessageBoxResult result = MessageBoxResult.None;
            IGallaViaInfo device = Api.SelectedDevice;

            // The null check comes first, so no setting is read when no device is selected.
            if (device != null && DontShowTranscodeDisabledWarning() == false && _devicesPrompted.Contains(device.Pin) == false)
            {
                DialogMessageNotifier notifier = MediaSyncApplication.Resolver.Resolve<DialogMessageNotifier>();

                var viewModel = new DesktopMessageBoxYesNoViewModel();
                viewModel.MessageText = Language.___VideoTranscodeDisableWarningLabel;
                viewModel.CheckField = Language.DoNotShowMessageAgain;
                viewModel.ExplanationText = Language.___VideoTranscodeDisableWarning;
                viewModel.Image = "/CalneVio.Common;Component/Resources/warning.png";
                result = notifier.RaiseDesktopMessageBox(viewModel);

                if (viewModel.CheckFieldState)
                {
                    SimpleConfiguration.CommitDeviceSetting(
                        MediaSyncApplication.Resolver,
                        MediaConfiguration.MediaSection,
                        device.Pin.ToString(),
                        MediaConfiguration.DontShowTranscodeDisableWarning,
                        true);
                }

                // The PIN is recorded whether or not the box was ticked, so leaving it unticked
                // still prevents repeat prompts from this instance.
                _devicesPrompted.Add(device.Pin);
            }

            return result;
        }
    }
}
