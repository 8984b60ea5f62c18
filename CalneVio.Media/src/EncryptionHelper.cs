/*
 * Shows a warning about an encrypted device at most once per helper instance for each device PIN,
 * and not at all if the device's stored setting opts out. WarnIfMediaEncrypted takes the selected
 * device from the API and checks three things: the stored per-device flag, the in-memory set of
 * PINs already prompted, and the device's encryption state. If all pass, it raises a message box.
 * Ticking the box's checkbox saves the opt-out flag, so later checks skip the warning even in a
 * new helper instance.
 */
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using CalneVio.Common.Configuration;
using CalneVio.Common.Dialogs;
using CalneVio.Common.Resources;
using CalneVio.Common.ViewModel;
using Torrora.Media.Sync;
using Torrora.Application.Utilities.Configuration;
using MediaConfiguration = Torrora.Application.Utilities.Configuration.MediaConfiguration;

namespace CalneVio.Media
{
    /// <summary>
    /// Helper class to prompt with information about encrypted devices only
    /// once per a Sync session.
    /// </summary>
    public class EncryptionHelper
    {
        private IBBMusicSyncAPI Api { get; set; }

        /// <summary>
        /// Holds PINs already warned during this helper's lifetime. The set is never cleared, so
        /// one instance warns a given device only once.
        /// </summary>
        private readonly HashSet<uint> _devicesPrompted;
        
        public EncryptionHelper(IBBMusicSyncAPI api)
        {
            Api = api;
            _devicesPrompted = new HashSet<uint>();
        }
        
        /// <summary>
        /// Reads the per-device flag keyed by the PIN's string form, defaulting to false when
        /// nothing has been stored.
        /// </summary>
        public bool DontShowMediaEncryptionWarning(string pin)
        {
            bool dontShowEncryptionWarning = SimpleConfiguration.GetDeviceSetting<bool>(
                MediaSyncApplication.Resolver, MediaConfiguration.MediaSection, pin, 
                MediaConfiguration.DontShowMediaEncryptionWarning, false);
            return dontShowEncryptionWarning;
        }

        [SuppressMessage("Microsoft.Design", "CA1031", Justification = "BB10-5826, refactored code in Gamora")]
        public void WarnIfMediaEncrypted()
        {
            var device = Api.SelectedDevice;
            if (device != null)
            {
                // The warning needs all three conditions: no stored opt-out, no earlier prompt
                // from this instance, and a device that reports itself encrypted.
                if (!DontShowMediaEncryptionWarning(device.Pin.ToString()) &&
                    !_devicesPrompted.Contains(device.Pin) &&
                    device.IsEncrypted)
                {
                    DialogMessageNotifier dialogProgressNotifier =
                        MediaSyncApplication.Resolver.Resolve<DialogMessageNotifier>();
                    using (var messageBox = new DesktopMessageBoxViewModel(System.Windows.MessageBoxButton.OK))
                    {
                        messageBox.MessageText = Language.___EncryptedDeviceTitle;
                        messageBox.CheckField = Language.DoNotShowMessageAgain;
                        messageBox.ExplanationText = Language.___EncryptedDeviceWarningWithDftpEnabled;
                        messageBox.Link(Language.___EncryptedDeviceWarningWithDftpEnabledLink, CalneVio.Common.Commands.HelpType.DftpOverview);

                        dialogProgressNotifier.RaiseDesktopMessageBox(messageBox);
                        // The opt-out is saved only when the checkbox is ticked. An unticked box
                        // leaves the stored setting unchanged.
                        if (messageBox.CheckFieldState)
                        {
                            SimpleConfiguration.CommitDeviceSetting<bool>(
                                MediaSyncApplication.Resolver, MediaConfiguration.MediaSection,
                                device.Pin.ToString(), MediaConfiguration.DontShowMediaEncryptionWarning, true);
                        }
                    }

                    // The PIN is recorded whether or not the user opted out, so this instance will
                    // not warn the same device again.
                    _devicesPrompted.Add(device.Pin);
                }
            }
        }
    }
}
