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
        SdCard = 0x02
    }

    public enum WebRequestType
    {
        Unknown = 0,
        BackupRestore = 1
    }
}
