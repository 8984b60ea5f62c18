/*
 * Names media destinations: DeviceSdCard is zero and the others follow as 1, 2 and 3.
 */
using Torrora.Media.Transport;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;

namespace Torrora.Media.Device
{
    public enum MediaDestinationType
    {
        DeviceSdCard = 0,
        DeviceInternal,
        DeviceNetwork,
        Desktop
    }
}
