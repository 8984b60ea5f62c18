/*
 * Runs device support tasks, activation injections and volume auto-mount filtering through native
 * services. DeviceSupport's static constructor creates one native support object and one notify
 * proxy, both shared by every instance. Each task that reports progress first calls Notify, which
 * registers the instance's device with the proxy and replaces the shared receiver's Progress
 * callback; the proxy then goes to the native call, and Check turns a failed result into a
 * DeviceServiceException. Activation injections get a device agent per call and release it in a
 * finally block. The auto-mounter controller is one static native object: Initialize must run
 * before FilterDevice, and Uninitialize releases it.
 */
using System;
using CalneVio.Services.Common;
using CalneVio.Services.Device.HandheldAgent;
using NativeDevice;

namespace CalneVio.Services.Device.Support
{
    /// <summary>
    /// The support tasks through the native device support (IGallaViaDeviceSupport); one support
    /// object and its notify proxy serve every device, and the device registered last gets the
    /// progress.
    /// </summary>
    public unsafe partial class DeviceSupport
    {
        /// <summary>
        /// A static constructor runs once, before DeviceSupport is first used, so the native
        /// support object and the proxy exist before any instance method runs.
        /// </summary>
        static DeviceSupport()
        {
            s_deviceSupport = IGallaViaDeviceSupport.Create();
            s_deviceProxy = NativeProxy.Create<DeviceSupportProxy>(new DeviceNotifySupportNative.Receiver());
        }

        /// <summary>
        /// Clearing the shared receiver's callback drops the delegate installed by the latest
        /// Notify call, together with the progress handler it captured.
        /// </summary>
        private void FinalDispose()
        {
            Receiver.Progress = null;
        }

        private static DeviceNotifySupportNative.Receiver Receiver
        {
            // Native.Target returns the managed object behind the proxy. The cast holds because
            // the static constructor created the proxy around a Receiver.
            get { return (DeviceNotifySupportNative.Receiver)Native.Target(s_deviceProxy); }
        }

        private IGallaViaDeviceSupportNotify* Notify(DeviceSupportTask task, HandleProgressDelegate progress)
        {
            // The device must be registered before the native call starts, since the one proxy
            // serves all devices.
            DeviceNotifySupportNative.DeviceSupportNotifyRegisterGallaViaDevice(s_deviceProxy, m_device);
            // The native task argument is ignored: the task reported is the managed one captured
            // here, and the value is passed through unchanged.
            Receiver.Progress = delegate(IGallaViaDeviceSupportNotify.task nativeTask, float value)
            {
                // A null progress handler still installs a callback, which then reports nothing.
                if (progress != null)
                {
                    DeviceSupportProgress information = new DeviceSupportProgress();
                    information.SetProgressInformation(task, value);
                    progress(information);
                }
            };
            return (IGallaViaDeviceSupportNotify*)s_deviceProxy;
        }

        private static void Check(bool succeeded, string task)
        {
            if (!succeeded)
            {
                throw new DeviceServiceException(string.Format("Device support task failed: {0}", task));
            }
        }

        public virtual void DeviceReport(string directory, HandleProgressDelegate progress)
        {
            // DeviceReport signals success with a non-null result, while the other tasks return a
            // bool.
            Check(s_deviceSupport->DeviceReport(m_device.RawDevice, directory, Notify(DeviceSupportTask.DeviceReport, progress)) != null, "DeviceReport");
        }

        public virtual void DumpDeviceFileSystem(string filename, HandleProgressDelegate progress)
        {
            Check(s_deviceSupport->DumpFileSystem(m_device.RawDevice, filename, Notify(DeviceSupportTask.DumpDeviceFileSystem, progress)), "DumpDeviceFileSystem");
        }

        public virtual void ResetToFactory(HandleProgressDelegate progress)
        {
            Check(s_deviceSupport->ResetToFactory(m_device.RawDevice, Notify(DeviceSupportTask.ResetToFactory, progress)), "ResetToFactory");
        }

        public virtual void EnableRadio(bool enable)
        {
            // EnableRadio and EnableDebugMode pass no notify interface, so they never call Notify
            // or report progress.
            Check(s_deviceSupport->EnableRadio(m_device.RawDevice, enable), "EnableRadio");
        }

        public virtual void EnableDebugMode(bool enable)
        {
            Check(s_deviceSupport->EnableDebugMode(m_device.RawDevice, enable), "EnableDebugMode");
        }
    }
}

namespace CalneVio.Services.Device.Activation
{
    /// <summary>Service books and IT policies are written to the device's handheld agent.</summary>
    internal unsafe partial class ActivationServiceImpl
    {
        public virtual void InjectServiceBook(byte[] serviceData)
        {
            ValidateService();
            // The kind string names what the agent injects and also appears in the failure
            // message.
            Inject("servicebook", serviceData);
        }

        public virtual void InjectITPolicy(byte[] policyData)
        {
            ValidateService();
            Inject("itpolicy", policyData);
        }

        /// <summary>
        /// Inject does not validate the service itself; both public callers call ValidateService
        /// first.
        /// </summary>
        private void Inject(string kind, byte[] data)
        {
            DeviceAgent* agent = m_device.RawDevice->GetDeviceAgent();
            try
            {
                if (!agent->Inject(kind, data))
                {
                    throw new DeviceServiceException(string.Format("Injecting {0} failed", kind));
                }
            }
            finally
            {
                // This runs after a failed injection too, so the exception leaves no agent held.
                DeviceAgent.Release(agent);
            }
        }
    }
}

namespace CalneVio.Services.Device.VolumeAutoMounter
{
    /// <summary>
    /// The host's volume auto-mounter: while a device is filtered its volumes are not mounted as
    /// drives. Cookies are the native filter ids.
    /// </summary>
    internal unsafe partial class VolumeAutoMounterController
    {
        internal static void Initialize()
        {
            // Later calls keep the existing controller, so calling Initialize more than once has
            // no further effect.
            if (s_controller == null)
            {
                s_controller = desktop_device_connection.IVolumeAutoMounterController.Create();
            }
        }

        internal static void Uninitialize()
        {
            if (s_controller != null)
            {
                desktop_device_connection.IVolumeAutoMounterController.Release(s_controller);
                // Setting the field to null lets a later Initialize create a new controller.
                s_controller = null;
            }
        }

        internal static void FilterDevice(IDeviceInternal device, out int cookie)
        {
            if (s_controller == null)
            {
                throw new InvalidOperationException("Volume auto-mounter not initialized");
            }
            // The native filter id is cast from uint to int without an overflow check.
            // RemoveFilter casts it back, so ids above int.MaxValue round-trip through negative
            // cookies.
            cookie = (int)s_controller->AddFilter(device.Guid);
        }

        internal static void RemoveFilter(int cookie)
        {
            // An uninitialized controller and a filter id that the native side rejects raise the
            // same exception.
            if (s_controller == null || !s_controller->RemoveFilter((uint)cookie))
            {
                throw new InvalidOperationException(string.Format("Unknown volume filter {0}", cookie));
            }
        }
    }
}

internal partial class DeviceSupportProgress
{
    public virtual CalneVio.Services.Device.Support.DeviceSupportTask Operation { get { return m_operation; } }
}

partial class ExtendedPropertiesImpl
{
    public virtual CalneVio.Services.Device.FileSystem.EncryptionState Encryption { get { return m_encryptionMode; } }
    public virtual CalneVio.Services.Device.FileSystem.EncryptionState MediaEncryption { get { return m_mediaEncryptionMode; } }
}

unsafe partial class DevicePasswordRequestContext
{
    internal DevicePasswordRequestContext(desktop_device_connection.ITransportInstance* transport_instance)
    {
        m_transport_instance = transport_instance;
    }

    /// <summary>A request stays valid while its transport instance is held.</summary>
    public virtual bool RequestValid { get { return m_transport_instance != null; } }

    private void FinalDispose()
    {
        // Once the pointer is cleared, RequestValid reports false.
        m_transport_instance = null;
    }
}

internal partial class DeviceUnlockRequestContext
{
    public virtual bool RequestValid { get { return !m_isCancelled; } }
}
