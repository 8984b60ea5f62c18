/*
 * Shared device enums for radio, transport, device class and connection state. Implicit members
 * count up from zero, and each alias shares its target's value, so several spellings compare
 * equal.
 */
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
    /// None (8) and Unknown (0) are distinct values.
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
    /// Implicit values run Unknown 0, USB 1, Bluetooth 2 and Any 3, then Tcp 4 through Local 10.
    /// Every later name is an alias, so TransportType.Serial equals TransportType.USB and Storage
    /// equals MassStorage.
    /// </summary>
    public enum TransportType
    {
        Unknown,
        USB,
        Bluetooth,
        Any,
        // Names the callers use.
        Tcp,
        UsbEthernet,
        MassStorage,
        MediaTransport,
        Desktop,
        PassThrough,
        Local,
        Usb = USB,
        TransportType_Usb = USB,
        AnyUsb = USB,
        USB_BB = USB,
        UsbHost = USB,
        BB = USB,
        Bus = USB,
        TransportType_Bluetooth = Bluetooth,
        BLUETOOTH = Bluetooth,
        TransportType_Any = Any,
        All = Any,
        Auto = Any,
        Connected = Any,
        TRANSPORT_TYPE_NONE = Unknown,
        IP = Tcp,
        SOCKET = Tcp,
        /// <summary>
        /// Wifi aliases Any (3) and is not a transport value of its own, so code that tests for Any
        /// also matches Wifi.
        /// </summary>
        Wifi = Any,
        Serial = USB,
        Storage = MassStorage
    }

    public enum DeviceClassType
    {
        Unknown,
        GallaViaSmartphone,
        PlaybookTablet,
        // Names the callers use.
        GallaViaPhoneOnly,
        GallaVia10,
        Allroad,
        Eagle,
        PVP44,
        FlashMedia,
        Desktop,
        Native,
        Usb,
        GallaVia = GallaViaSmartphone,
        Handheld = GallaViaSmartphone,
        HandHeld = GallaViaSmartphone,
        HANDHELD = GallaViaSmartphone,
        ClassicDevice = GallaViaSmartphone,
        Tablet = PlaybookTablet,
        TABLET = PlaybookTablet,
        Playbook = PlaybookTablet,
        PlayBook = PlaybookTablet,
        DeviceClass_QNXDevice = PlaybookTablet,
        // Name the media sync engine (Torrora.Media.Sync) uses.
        GallaViaPlayBook = PlaybookTablet
    }

    /// <summary>
    /// Four distinct values, from Offline 0 to Online 3; Disconnected and NotConnected both equal
    /// Offline, and Login equals Online.
    /// </summary>
    public enum DeviceState
    {
        Offline,
        Connecting,
        Connected,
        Online,
        // Names the callers use.
        NotConnected = Offline,
        Disconnected = Offline,
        GetServices = Connecting,
        NotInterrupted = Connected,
        Login = Online
    }
}
