/*
 * A mutable holder for a device's hardware values that implements IDeviceHardware, so it can be
 * used wherever that interface is expected. Every member is an auto-property with a public getter
 * and setter, with no checks or defaults beyond the type's own, so whoever creates an instance
 * must fill each value.
 */
using CalneVio.Services.Device.HandheldAgent;

namespace CalneVio.Services.DeviceManager
{
    public class CachedDeviceHardware : IDeviceHardware
    {
        public string BootromVersion { get; set; }
        public uint ColorDepth { get; set; }
        public ulong FlashSize { get; set; }
        public uint HardwareId { get; set; }
        public string Imei { get; set; }
        public string ModelName { get; set; }
        public string NetworksSupported { get; set; }
        public string NetworkType { get; set; }
        public string Pin { get; set; }
        public string BoardSerialNumber { get; set; }
        public uint ResolutionHorizontal { get; set; }
        public uint ResolutionVertical { get; set; }
        public uint ScreenHeight { get; set; }
        public uint ScreenWidth { get; set; }
        public bool SecureBootrom { get; set; }
        public uint VendorId { get; set; }
    }
}
