/*
 * A settable pair of EncryptionState values that implements IExtendedProperties, so it can be
 * passed wherever that interface is needed.
 */
using CalneVio.Services.Device;
using CalneVio.Services.Device.FileSystem;

namespace CalneVio.Services.DeviceManager
{
    public class CachedExtendedProperties : IExtendedProperties
    {
        public EncryptionState Encryption { get; set; }
        public EncryptionState MediaEncryption { get; set; }
    }
}
