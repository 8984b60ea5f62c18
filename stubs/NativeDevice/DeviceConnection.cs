// Stand-in for the native device library: desktop_device_connection, the device monitor and the device
// object it reports (identity, transports, the channels and accesses a device opens). The monitor supports the
// Bluetooth feature where the device folder's transports name BLUETOOTH and keeps whether it is enabled.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using NativeDevice;

namespace desktop_device_connection
{
    /// <summary>Receives the monitor's calls; vtbl refers to an object implementing Calls.</summary>
    public unsafe struct IDeviceMonitorNotify
    {
        public IntPtr vtbl;

        public enum PowerEvent { Suspend, Resume }

        public interface Calls
        {
            void deviceAttached(IDevice* device);
            void deviceDetached(IDevice* device);
            void transportAdded(IDevice* device, IDevice.device_transport transport);
            void transportRemoved(IDevice* device, IDevice.device_transport transport);
            void PowerEvent(PowerEvent powerEvent);
        }
    }

    /// <summary>
    /// Watches the device folder named by DeviceSettings.Path: the device attaches when its device.xml
    /// appears, over each transport it names, and detaches when it goes away.
    /// </summary>
    public unsafe struct IDeviceMonitor
    {
        public IntPtr vtbl;

        public enum feature { NONE, BLUETOOTH }

        public static IDeviceMonitor* Create(IDeviceMonitorNotify* notify)
        {
            return Native.New<IDeviceMonitor>(new Impl((IDeviceMonitorNotify.Calls)Native.Target(notify)));
        }

        public void Start() { ((Impl)GCHandle.FromIntPtr(vtbl).Target).Start(); }
        public void Stop() { ((Impl)GCHandle.FromIntPtr(vtbl).Target).Stop(); }

        /// <summary>Bluetooth is supported where the device folder's transports name it.</summary>
        public bool IsFeatureSupported(feature f)
        {
            string root = DeviceSettings.Path;
            return f == feature.NONE || DeviceImage.Present(root) && new DeviceImpl(DeviceImage.Load(root)).Transports.Contains(IDevice.device_transport.BLUETOOTH);
        }

        public bool IsFeatureEnabled(feature f) { return f == feature.NONE || IsFeatureSupported(f) && ((Impl)GCHandle.FromIntPtr(vtbl).Target).Enabled.Contains(f); }

        /// <summary>Only features the monitor supports can be enabled; the monitor keeps the state.</summary>
        public bool EnableFeature(feature f, bool enable)
        {
            if (!IsFeatureSupported(f)) return false;
            HashSet<feature> enabled = ((Impl)GCHandle.FromIntPtr(vtbl).Target).Enabled;
            if (enable) enabled.Add(f); else enabled.Remove(f);
            return true;
        }

        public static void Release(IDeviceMonitor* monitor)
        {
            ((Impl)Native.Target(monitor)).Stop();
            Native.Release(monitor);
        }

        private sealed class Impl
        {
            private readonly IDeviceMonitorNotify.Calls m_notify;
            private Timer m_timer;
            private IDevice* m_device;
            private DeviceImpl m_deviceImpl;
            public readonly HashSet<feature> Enabled = new HashSet<feature>();

            public Impl(IDeviceMonitorNotify.Calls notify) { m_notify = notify; }

            public void Start()
            {
                lock (this)
                {
                    if (m_timer == null) m_timer = new Timer(delegate { Poll(); }, null, 0, 250);
                }
            }

            public void Stop()
            {
                lock (this)
                {
                    if (m_timer != null) m_timer.Dispose();
                    m_timer = null;
                }
            }

            private void Poll()
            {
                lock (this)
                {
                    if (m_timer == null) return;
                    string root = DeviceSettings.Path;
                    // A folder setting that names another device folder detaches the device (a device switch).
                    bool present = DeviceImage.Present(root) && (m_device == null || m_deviceImpl.Image.Root == root);
                    if (present && m_device == null)
                    {
                        m_deviceImpl = new DeviceImpl(DeviceImage.Load(root));
                        m_device = Native.New<IDevice>(m_deviceImpl);
                        m_notify.deviceAttached(m_device);
                        foreach (IDevice.device_transport t in m_deviceImpl.Transports) m_notify.transportAdded(m_device, t);
                    }
                    else if (!present && m_device != null)
                    {
                        m_deviceImpl.Attached = false;
                        foreach (IDevice.device_transport t in m_deviceImpl.Transports) m_notify.transportRemoved(m_device, t);
                        m_notify.deviceDetached(m_device);
                        m_device = null;
                    }
                }
            }
        }
    }

    public unsafe struct ITransportInstance
    {
        public IntPtr vtbl;
    }

    /// <summary>The attached device.</summary>
    public unsafe struct IDevice
    {
        public IntPtr vtbl;

        public enum device_transport { NONE, USB, BLUETOOTH, TCP }

        public enum dcerror { DC_RESULT_OK, DC_RESULT_FAILED, DC_RESULT_NEED_PASSWORD, DC_RESULT_NOT_CONNECTED, DC_RESULT_NOT_SUPPORTED }

        internal DeviceImpl Impl { get { return (DeviceImpl)GCHandle.FromIntPtr(vtbl).Target; } }

        public uint GetPin() { return Impl.Image.Pin; }
        public string GetGuid() { return Impl.Image.Get("guid", "USB\\VID_0FCA&PID_8004\\" + Impl.Image.Get("pin", "0")); }
        public uint GetVendorId() { return Impl.Image.GetNumber("vendor"); }
        public uint GetHardwareId() { return Impl.Image.GetNumber("hardwareId"); }
        public uint GetHardwareVariant() { return Impl.Image.GetNumber("hardwareVariant"); }
        public string GetRadio() { return Impl.RadioOn ? Impl.Image.Get("radio", "Unknown") : "None"; }
        public ushort GetCoreApplicationVersion() { return (ushort)Impl.Image.GetNumber("coreApp"); }
        public bool IsAttached() { return Impl.Attached; }

        /// <summary>In a device switch the loader carries this device's data (switchByLoader="true"); else backup and restore do.</summary>
        public bool IsSwitchedByLoader() { return Impl.Image.Get("switchByLoader", "false") == "true"; }

        /// <summary>A tablet (class="tablet") is reached over USB networking at its address (host:port).</summary>
        public bool IsTablet() { return Impl.Image.Get("class", "smartphone") == "tablet"; }
        public string GetNetworkAddress() { return Impl.Image.Get("address", null); }

        /// <summary>The device is reached over the transports its device.xml names while attached.</summary>
        public bool IsTransportAvailable(device_transport transport)
        {
            return Impl.Attached && Impl.Transports.Contains(transport);
        }

        public bool IsLocked() { return Impl.Locked; }
        public uint GetPasswordAttemptsRemaining() { return Impl.AttemptsRemaining; }
        public uint GetPasswordMaxAttempts() { return DeviceImpl.MaxAttempts; }

        /// <summary>The transport a password request comes over (the release frees it).</summary>
        public ITransportInstance* GetTransportInstance() { return Native.New<ITransportInstance>(Impl); }

        /// <summary>Unlocks with the device password; each wrong one uses up an attempt, and none are left after the last.</summary>
        public bool Unlock(string password)
        {
            if (!Impl.Locked) return true;
            if (Impl.AttemptsRemaining > 0 && password == Impl.Image.Get("password", null))
            {
                Impl.Unlocked = true;
                return true;
            }
            if (Impl.AttemptsRemaining > 0) Impl.AttemptsRemaining--;
            return false;
        }

        public DeviceAgent* GetDeviceAgent()
        {
            return Native.New<DeviceAgent>(Impl.Image);
        }

        public dcerror OpenFileAccess(device_file_access_notify* notify, device_file_access** access)
        {
            if (!Impl.Attached) return dcerror.DC_RESULT_NOT_CONNECTED;
            if (Impl.Locked) return dcerror.DC_RESULT_NEED_PASSWORD;
            *access = Native.New<device_file_access>(new FileAccessImpl(Impl, notify));
            return dcerror.DC_RESULT_OK;
        }

        public dcerror OpenDatabaseAccess(IDeviceDatabaseAccessNotify* notify, IDeviceDatabaseAccess** access)
        {
            if (!Impl.Attached) return dcerror.DC_RESULT_NOT_CONNECTED;
            if (Impl.Locked) return dcerror.DC_RESULT_NEED_PASSWORD;
            *access = Native.New<IDeviceDatabaseAccess>(new DatabaseAccessImpl(Impl, notify));
            return dcerror.DC_RESULT_OK;
        }

        public dcerror OpenDesktopChannel(IDesktopChannelNotify* notify, IDesktopChannelConnection** connection)
        {
            if (!Impl.Attached) return dcerror.DC_RESULT_NOT_CONNECTED;
            if (Impl.Locked) return dcerror.DC_RESULT_NEED_PASSWORD;
            *connection = Native.New<IDesktopChannelConnection>(new DesktopChannelImpl(Impl, notify));
            return dcerror.DC_RESULT_OK;
        }

        /// <summary>The volumes the device presents as USB mass storage (none until one is enabled).</summary>
        public int GetMassStorageCount() { return Impl.MassStorage.Count; }

        public _tag_gallavia_mass_storage_information* GetMassStorage(int index)
        {
            return _tag_gallavia_mass_storage_information.Create(Impl, Impl.MassStorage[index]);
        }

        public dcerror EnableMassStorage(int volumeType, bool enable)
        {
            if (!Impl.Attached) return dcerror.DC_RESULT_NOT_CONNECTED;
            if (!Directory.Exists(Impl.VolumeFolder(volumeType))) return dcerror.DC_RESULT_NOT_SUPPORTED;
            Impl.MassStorage.Remove(volumeType);
            if (enable) Impl.MassStorage.Add(volumeType);
            return dcerror.DC_RESULT_OK;
        }

        public bool IsMassStorageEnabled(int volumeType) { return Impl.MassStorage.Contains(volumeType); }
    }

    internal sealed class DeviceImpl
    {
        public readonly DeviceImage Image;
        public volatile bool Attached = true;
        public readonly List<int> MassStorage = new List<int>();
        public bool Unlocked;
        public uint AttemptsRemaining = 10;
        public const uint MaxAttempts = 10;

        /// <summary>A device with a password opens no channel until the password unlocks it.</summary>
        public bool Locked { get { return Image.Get("password", null) != null && !Unlocked; } }
        public volatile bool RadioOn = true, DebugMode;

        /// <summary>The transports device.xml names (transports="USB BLUETOOTH"), USB when it names none.</summary>
        public readonly List<IDevice.device_transport> Transports;

        public DeviceImpl(DeviceImage image)
        {
            Image = image;
            Transports = image.Get("transports", "USB").Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(t => (IDevice.device_transport)Enum.Parse(typeof(IDevice.device_transport), t, true)).ToList();
        }

        /// <summary>Volume type 2 is the media card, every other type the internal store.</summary>
        public string VolumeFolder(int volumeType)
        {
            return Path.Combine(Image.FilesRoot, volumeType == 2 ? "SDCard" : "store");
        }
    }

    /// <summary>Receives desktop-channel calls; vtbl refers to an object implementing Calls.</summary>
    public unsafe struct IDesktopChannelNotify
    {
        public IntPtr vtbl;

        public interface Calls
        {
            void HandleDeviceData();
            void HandleDeviceDisconnected();
        }
    }

    /// <summary>
    /// The raw desktop channel. The device answers each protocol it knows: a data packet sent to it is
    /// echoed back on the same protocol, and the reply code of a SendReply comes back as a reply packet.
    /// </summary>
    public unsafe struct IDesktopChannelConnection
    {
        public IntPtr vtbl;

        private DesktopChannelImpl Impl { get { return (DesktopChannelImpl)GCHandle.FromIntPtr(vtbl).Target; } }

        public bool IsConnected() { return Impl.Device.Attached && !Impl.Closed; }

        public uint GetProtocolId(string protocol, byte* id)
        {
            int index = Impl.Protocols.IndexOf(protocol);
            if (index < 0) { Impl.Protocols.Add(protocol); index = Impl.Protocols.Count - 1; }
            *id = (byte)(index + 1);
            return 0;
        }

        public uint Send(byte protocol, byte[] data)
        {
            if (!IsConnected()) return 1;
            Impl.Enqueue(new DesktopChannelImpl.Packet { Protocol = protocol, Data = (byte[])data.Clone() });
            return 0;
        }

        public uint SendReply(ushort reply)
        {
            if (!IsConnected()) return 1;
            Impl.Enqueue(new DesktopChannelImpl.Packet { IsReply = true, Reply = reply, Data = new byte[0] });
            return 0;
        }

        /// <summary>Returns 0 and a packet when one is waiting, 1 when none is.</summary>
        public uint Receive(IDesktopChannelPacket** packet)
        {
            DesktopChannelImpl.Packet p = Impl.Dequeue();
            if (p == null) return 1;
            *packet = Native.New<IDesktopChannelPacket>(p);
            return 0;
        }

        public ushort GetCoreApplicationVersion() { return (ushort)Impl.Device.Image.GetNumber("coreApp"); }

        public static void Release(IDesktopChannelConnection* connection)
        {
            ((DesktopChannelImpl)Native.Target(connection)).Closed = true;
            Native.Release(connection);
        }
    }

    public unsafe struct IDesktopChannelPacket
    {
        public IntPtr vtbl;

        private DesktopChannelImpl.Packet P { get { return (DesktopChannelImpl.Packet)GCHandle.FromIntPtr(vtbl).Target; } }

        public bool IsReply() { return P.IsReply; }
        public ushort GetReply() { return P.Reply; }
        public uint GetLength() { return (uint)P.Data.Length; }
        public uint GetOffset() { return (uint)P.Offset; }
        public byte[] GetData() { return P.Data; }

        public uint Read(byte[] buffer, uint length)
        {
            int n = (int)Math.Min(length, (uint)(P.Data.Length - P.Offset));
            Array.Copy(P.Data, P.Offset, buffer, 0, n);
            P.Offset += n;
            return (uint)n;
        }

        public uint Seek(uint position, bool fromBeginning)
        {
            int target = fromBeginning ? (int)position : P.Offset + (int)position;
            P.Offset = Math.Max(0, Math.Min(target, P.Data.Length));
            return (uint)P.Offset;
        }

        public static void Release(IDesktopChannelPacket* packet) { Native.Release(packet); }
    }

    internal sealed unsafe class DesktopChannelImpl
    {
        internal sealed class Packet
        {
            public byte Protocol;
            public bool IsReply;
            public ushort Reply;
            public byte[] Data;
            public int Offset;
        }

        public readonly DeviceImpl Device;
        public readonly List<string> Protocols = new List<string>();
        private readonly Queue<Packet> m_queue = new Queue<Packet>();
        private readonly IntPtr m_notify;
        public volatile bool Closed;

        public DesktopChannelImpl(DeviceImpl device, IDesktopChannelNotify* notify)
        {
            Device = device;
            m_notify = (IntPtr)notify;
        }

        public void Enqueue(Packet p)
        {
            lock (m_queue) m_queue.Enqueue(p);
            IDesktopChannelNotify.Calls calls = (IDesktopChannelNotify.Calls)Native.Target((void*)m_notify);
            if (calls != null) calls.HandleDeviceData();
        }

        public Packet Dequeue()
        {
            lock (m_queue) return m_queue.Count == 0 ? null : m_queue.Dequeue();
        }
    }

    /// <summary>The host's volume auto-mounter: filters keep a device's volumes from being mounted.</summary>
    public unsafe struct IVolumeAutoMounterController
    {
        public IntPtr vtbl;

        private static readonly Dictionary<uint, string> s_filters = new Dictionary<uint, string>();
        private static uint s_next;

        public static IVolumeAutoMounterController* Create()
        {
            return Native.New<IVolumeAutoMounterController>(s_filters);
        }

        public uint AddFilter(string deviceId)
        {
            lock (s_filters) { s_filters[++s_next] = deviceId; return s_next; }
        }

        public bool RemoveFilter(uint cookie)
        {
            lock (s_filters) return s_filters.Remove(cookie);
        }

        public bool IsFiltered(string deviceId)
        {
            lock (s_filters) return s_filters.ContainsValue(deviceId);
        }

        public static void Release(IVolumeAutoMounterController* controller) { Native.Release(controller); }
    }

    /// <summary>A network address of a tablet reached over USB networking.</summary>
    public unsafe struct IDeviceNetworkAddress
    {
        public IntPtr vtbl;
    }

    public unsafe struct IDataSyncControlChannel
    {
        public IntPtr vtbl;
    }

    /// <summary>A network (Samba) volume of a tablet.</summary>
    public unsafe struct IDeviceNetworkVolume
    {
        public IntPtr vtbl;
    }
}
