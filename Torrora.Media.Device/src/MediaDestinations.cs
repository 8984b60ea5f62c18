using System;
using CalneVio.Services.Device.Storage;

namespace Torrora.Media.Device
{
    public class MediaDestinations
    {
        /// <summary>
        /// The purpose of this method is to produce a destination type that can be used as a portion
        /// of the hash key when creating destinations of media items.
        /// 
        /// Since we can't always accurately name media drives on GallaVia 6 devices, we must consider
        /// the possibility that the media may be placed on the drive with the device config library due
        /// to the transition service's error handling.
        /// </summary>
        public static MediaDestinationType GetDestinationType(MassStorageVolumeType volumeType, MassStorageVolumeTransportType transportType)
        {
            // Network transport takes precedence over the volume type.
            if (transportType == MassStorageVolumeTransportType.Network)
            {
                return MediaDestinationType.DeviceNetwork;
            }

            switch (volumeType)
            {
                case MassStorageVolumeType.MassStorageVolumeSdCard:
                    return MediaDestinationType.DeviceSdCard;
                case MassStorageVolumeType.Internal:
                case MassStorageVolumeType.External:
                    // External volumes share the internal destination type, so media that falls
                    // back onto the config-library drive hashes to the same destination.
                    return MediaDestinationType.DeviceInternal;
                default:
                    // Unknown volume types throw. During refresh this aborts the whole scan.
                    throw new NotSupportedException();
            }
        }

        public static bool IsDeviceInternal(MediaDestinationType type)
        {
            // Network destinations count as internal, which matters for capacity, reserved space
            // and the preferred-drive choice.
            return type == MediaDestinationType.DeviceInternal || type == MediaDestinationType.DeviceNetwork;
        }
    }
}
