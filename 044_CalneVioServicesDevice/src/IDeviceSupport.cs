using Torrora.Common.Filesystem;
using CalneVio.Services.Common;
using CalneVio.Services.Device.Activation;
using CalneVio.Services.Device.BackupRestore;
using CalneVio.Services.Device.Configuration;
using CalneVio.Services.Device.DataModem;
using CalneVio.Services.Device.DesktopChannel;
using CalneVio.Services.Device.FileSystem;
using CalneVio.Services.Device.HandheldAgent;
using CalneVio.Services.Device.SoftwareLoading;

namespace CalneVio.Services.Device
{
    /// <summary>
    /// Radio technology. Unknown means not yet known; None means the device has no radio.
    /// </summary>
    public enum RadioType
    {
        Unknown,
        Mobitex,
        DataTAC,
        GPRS,
        CDMA,
        IDEN,
        WiFi,
        UMTS,
        None
    }

    /// <summary>
    /// Any lets the service pick whichever transport is available.
    /// </summary>
    public enum TransportType
    {
        Unknown,
        USB,
        Bluetooth,
        Any
    }

    public enum DeviceClassType
    {
        Unknown,
        GallaViaSmartphone,
        PlaybookTablet
    }

    /// <summary>
    /// Members are ordered from least to most available.
    /// </summary>
    public enum DeviceState
    {
        Offline,
        Connecting,
        Connected,
        Online
    }
}

namespace CalneVio.Services.Device.Support
{
    /// <summary>
    /// Marker interface; the shown code declares no members.
    /// </summary>
    public interface IDeviceSupportService
    {
    }
}
