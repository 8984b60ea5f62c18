/*
 * Maps a USB failure's reason to how the UI handles it: one method decides whether it counts as a
 * general connection error, and the other picks the localized message text. Both switches name the
 * same six reasons, so any other reason is a general error and gets the generic connection
 * message.
 */
using System;

using Torrora.Common.Utilities.Events;
using CalneVio.Common.Resources;
using Torrora.Media.Device;
using CalneVio.Services.Device;

namespace Torrora.Media.Device
{
    public static class UsbFailureMessages
    {
        // this determines if this is a connection error for which we want to present a dialog in the UI
        public static bool IsGeneralConnectionError(FailureEventArgs<UsbFailureInfo> e)
        {
            // Returns false for reasons that have their own message. For example, MediaCardFull
            // gives false, while ConnectFailed falls through to true.
            switch (e.Failure.Reason)
            {
                case UsbFailureReason.UsbFileNotFound:
                case UsbFailureReason.NoDrivesFound:
                case UsbFailureReason.MtpNotCancelled:
                case UsbFailureReason.MediaCardFull:
                case UsbFailureReason.DeviceNotSupported:
                case UsbFailureReason.MediaEncrypted:
                    return false;
                default:
                    return true;
            }
        }

        public static String GetReason(FailureEventArgs<UsbFailureInfo> e)
        {
            switch (e.Failure.Reason)
            {
                case UsbFailureReason.MediaCardFull:
                    // Only MediaCardFull depends on the device class: a tablet gets the tablet
                    // wording, and any other class gets the media card wording.
                    if (e.Failure.DeviceClass == DeviceClassType.Tablet)
                    {
                        return Language.TabletDriveIsFull;
                    }
                    else
                    {
                        return Language.MediaCardFullOnConnect;
                    }
                case UsbFailureReason.UsbFileNotFound:
                    return Language.NotCompatible;
                case UsbFailureReason.NoDrivesFound:
                    return Language.NotCompatible;
                case UsbFailureReason.MtpNotCancelled:
                    return Language.MtpNotCancelled;
                case UsbFailureReason.DeviceNotSupported:
                    return Language.NotCompatible;
                case UsbFailureReason.MediaEncrypted:
                    return Language.MediaEncryptedOnDrive;
                default:
                    return Language.UsbConnectionError;
            }
        }
    }
}
