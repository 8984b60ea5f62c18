using System;
using CalneVio.Services.Logging;

namespace CalneVio.Services.Device.HttpControlChannel
{
    /// <summary>
    /// Flags allow both locations at once, e.g. Internal | SdCard equals 0x03.
    /// </summary>
    [Flags]
    public enum MetadataSource
    {
        Internal = 0x01,
        SdCard = 0x02,
        // Names the callers use: the locations above, then where an item's metadata came from.
        InternalStorage = Internal,
        InternalMemory = Internal,
        RemovableMedia = SdCard,
        NoMetaData = 0,
        Media = 0x04,
        Device = 0x08,
        DeviceAllScan = 0x10,
        Firmware = 0x20,
        Windows = 0x40
    }

    public enum WebRequestType
    {
        Unknown = 0,
        BackupRestore = 1
    }
}
