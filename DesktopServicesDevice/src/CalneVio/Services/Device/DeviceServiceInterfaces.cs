/*
 * Small contracts handed to device services: a validator reporting IsValid and raising
 * ServiceInvalidatedEvent, a provider of one context string, and extended properties exposing
 * Encryption and MediaEncryption states.
 */
using System;
using System.Runtime.InteropServices;
using log4net;
using log4net.Config;
using CalneVio.Services.Device.FileSystem;

namespace CalneVio.Services.Device
{
    public interface IDeviceServiceValidator
    {
        bool IsValid{ [return: MarshalAs(UnmanagedType.U1)] get; }

        event EventHandler ServiceInvalidatedEvent;
    }

    public interface IDeviceOperationContextStringProvider
    {
        string ForceMtpToUsbMassStorage
        {
            get;
        }
    }

    public interface IExtendedProperties 
    {
        EncryptionState Encryption
        {
            get;
        }

        EncryptionState MediaEncryption
        {
            get;
        }
    }
}
