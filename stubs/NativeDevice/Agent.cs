// Stand-in for the native device library: the handheld agent, which reports the device's hardware,
// software, status, capabilities and application modules in the records the DesktopServicesDevice wrappers read. Values
// come from the device image (device.xml attributes and <module> elements); a <servicebook> element may
// carry its cid, serviceId and encryptionType as attributes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using NativeDevice;

/// <summary>A byte buffer record (data at 0, length at 8).</summary>
[StructLayout(LayoutKind.Explicit, Size = 12)]
public unsafe struct DataBuffer
{
    [FieldOffset(0)] public byte* data;
    [FieldOffset(8)] public int length;
}

/// <summary>An optional integer (value at 4, present flag at 8).</summary>
[StructLayout(LayoutKind.Explicit, Size = 12)]
public struct FlaggedInt
{
    [FieldOffset(4)] public int value;
    [FieldOffset(8)] public byte present;
}

[StructLayout(LayoutKind.Explicit, Size = 224)]
public struct tagHandheldHardware
{
    [FieldOffset(8)] public int hardwareId;
    [FieldOffset(12)] public int vendorId;
    [FieldOffset(16)] public int flashSize;
    public const int Pin = 56, BootromVersion = 84, ModelName = 112, NetworkType = 140, Imei = 168, NetworksSupported = 196;
}

[StructLayout(LayoutKind.Explicit, Size = 264)]
public struct tagHandheldSoftware
{
    [FieldOffset(8)] public int applicationFlashSize;
    [FieldOffset(12)] public int dataFlashSize;
    [FieldOffset(20)] public byte hasPassword;
    [FieldOffset(248)] public FlaggedInt bundleNumber;
    public const int PlatformVersion = 24, AppsVersion = 52, PhoneNumber = 80, HomeNetwork = 108, Dcid = 136, JavaVersion = 164, DisplayLocale = 192, CurrentNetwork = 220;
}

[StructLayout(LayoutKind.Explicit, Size = 40)]
public struct tagHandheldStatus
{
    [FieldOffset(8)] public int signal;
    [FieldOffset(16)] public long freeApplicationSpace;
    [FieldOffset(24)] public int batteryLevel;
    [FieldOffset(32)] public long upTime;
}

[StructLayout(LayoutKind.Explicit, Size = 24)]
public struct tagHandheldCaps
{
    [FieldOffset(8)] public int version;
    [FieldOffset(12)] public DataBuffer data;
}

[StructLayout(LayoutKind.Explicit, Size = 8)]
public struct DeviceCapabilityInfo
{
    [FieldOffset(0)] public int webSLEnabled;
}

/// <summary>An application module: name at 0, version at 28, vendor at 56, size at 92, flags at 96 and 100.</summary>
[StructLayout(LayoutKind.Explicit, Size = 104)]
public struct HandheldModule
{
    [FieldOffset(92)] public int size;
    [FieldOffset(96)] public int flags;
    [FieldOffset(100)] public int attributes;
}

[StructLayout(LayoutKind.Explicit, Size = 240)]
public struct HandheldALXGroup
{
    [FieldOffset(0)] public int id;
}

/// <summary>A service book: name at 8, uid at 36, cid at 64, data at 92; the mask at 144 marks which optional fields are set (1 encryption type, 8 service id).</summary>
[StructLayout(LayoutKind.Explicit, Size = 176)]
public struct HandheldServiceBook
{
    [FieldOffset(0)] public int id;
    [FieldOffset(104)] public int encryptionType;
    [FieldOffset(140)] public int serviceId;
    [FieldOffset(144)] public int mask;
}

/// <summary>The IT policy: its name at 0, the time it was applied (FILETIME, UTC) at 32.</summary>
[StructLayout(LayoutKind.Explicit, Size = 40)]
public struct tagITPolicyStatus
{
    [FieldOffset(32)] public long timeStamp;
}

/// <summary>The device's handheld agent.</summary>
public unsafe struct DeviceAgent
{
    public IntPtr vtbl;

    private DeviceImage Image { get { return (DeviceImage)GCHandle.FromIntPtr(vtbl).Target; } }

    private static void Text(void* record, int offset, string value)
    {
        std.StdWString.Assign((std.StdWString*)((byte*)record + offset), value);
    }

    public tagHandheldHardware* LoadHardware()
    {
        tagHandheldHardware* h = Native.Alloc<tagHandheldHardware>();
        h->hardwareId = (int)Image.GetNumber("hardwareId");
        h->vendorId = (int)Image.GetNumber("vendor");
        h->flashSize = (int)Image.GetNumber("flash");
        Text(h, tagHandheldHardware.Pin, Image.Get("pin", "0").ToUpperInvariant());
        Text(h, tagHandheldHardware.BootromVersion, Image.Get("bootrom", ""));
        Text(h, tagHandheldHardware.ModelName, Image.Get("model", ""));
        Text(h, tagHandheldHardware.NetworkType, Image.Get("radio", ""));
        Text(h, tagHandheldHardware.Imei, Image.Get("imei", ""));
        Text(h, tagHandheldHardware.NetworksSupported, Image.Get("radio", ""));
        return h;
    }

    public tagHandheldSoftware* LoadSoftware()
    {
        tagHandheldSoftware* s = Native.Alloc<tagHandheldSoftware>();
        s->applicationFlashSize = (int)Image.GetNumber("flash");
        s->hasPassword = Image.Get("password", null) != null ? (byte)1 : (byte)0;
        Text(s, tagHandheldSoftware.PlatformVersion, Image.Get("platform", ""));
        Text(s, tagHandheldSoftware.AppsVersion, Image.Get("os", ""));
        Text(s, tagHandheldSoftware.PhoneNumber, Image.Get("phone", ""));
        Text(s, tagHandheldSoftware.HomeNetwork, Image.Get("network", ""));
        Text(s, tagHandheldSoftware.Dcid, Image.Get("dcid", ""));
        Text(s, tagHandheldSoftware.JavaVersion, Image.Get("os", ""));
        Text(s, tagHandheldSoftware.DisplayLocale, Image.Get("locale", "en_US"));
        Text(s, tagHandheldSoftware.CurrentNetwork, Image.Get("network", ""));
        string bundle = Image.Get("bundle", null);
        if (bundle != null)
        {
            s->bundleNumber.value = int.Parse(bundle);
            s->bundleNumber.present = 1;
        }
        return s;
    }

    public tagHandheldStatus* LoadStatus()
    {
        tagHandheldStatus* s = Native.Alloc<tagHandheldStatus>();
        s->signal = (int)Image.GetNumber("signal");
        s->batteryLevel = (int)Image.GetNumber("battery");
        s->freeApplicationSpace = (long)Image.GetNumber("flash") - Image.Databases.Sum(d => (long)d.Size);
        s->upTime = Environment.TickCount / 1000;
        return s;
    }

    public tagHandheldCaps* LoadCapabilities()
    {
        tagHandheldCaps* c = Native.Alloc<tagHandheldCaps>();
        c->version = 1;
        return c;
    }

    public DeviceCapabilityInfo* LoadCapabilityInfo()
    {
        DeviceCapabilityInfo* info = Native.Alloc<DeviceCapabilityInfo>();
        info->webSLEnabled = (int)Image.GetNumber("webSLEnabled");
        return info;
    }

    /// <summary>The application modules (one &lt;module name version vendor size/&gt; each).</summary>
    public int GetModuleCount() { return Image.Modules.Count(); }

    public HandheldModule* LoadModule(int index)
    {
        XElement e = Image.Modules.ElementAt(index);
        HandheldModule* m = Native.Alloc<HandheldModule>();
        Text(m, 0, (string)e.Attribute("name") ?? "");
        Text(m, 28, (string)e.Attribute("version") ?? "");
        Text(m, 56, (string)e.Attribute("vendor") ?? "");
        m->size = (int?)e.Attribute("size") ?? 0;
        return m;
    }

    /// <summary>The injected service books (uid order): name "ServiceBook" + uid, the data injected, and the cid, serviceId and encryptionType the element carries.</summary>
    public int GetServiceBookCount() { return Image.Injected("servicebook").Count(); }

    public HandheldServiceBook* LoadServiceBook(int index)
    {
        XElement e = Image.Injected("servicebook").ElementAt(index);
        HandheldServiceBook* b = Native.Alloc<HandheldServiceBook>();
        Text(b, 8, "ServiceBook" + (string)e.Attribute("uid"));
        Text(b, 36, (string)e.Attribute("uid"));
        Text(b, 64, (string)e.Attribute("cid") ?? "");
        uint? encryptionType = (uint?)e.Attribute("encryptionType"), serviceId = (uint?)e.Attribute("serviceId");
        b->encryptionType = (int)encryptionType.GetValueOrDefault();
        b->serviceId = (int)serviceId.GetValueOrDefault();
        b->mask = (encryptionType.HasValue ? 1 : 0) | (serviceId.HasValue ? 8 : 0);
        byte[] data = Convert.FromBase64String(e.Value);
        DataBuffer* buffer = (DataBuffer*)((byte*)b + 92);
        buffer->data = (byte*)Native.Alloc(Math.Max(1, data.Length));
        Marshal.Copy(data, 0, (IntPtr)buffer->data, data.Length);
        buffer->length = data.Length;
        return b;
    }

    /// <summary>Stores a service book or IT policy the host sends; an empty one is refused.</summary>
    public bool Inject(string kind, byte[] data)
    {
        if (data == null || data.Length == 0) return false;
        Image.Inject(kind, data);
        return true;
    }

    public tagITPolicyStatus* LoadITPolicy()
    {
        tagITPolicyStatus* p = Native.Alloc<tagITPolicyStatus>();
        Text(p, 0, Image.Get("itPolicy", ""));
        string applied = Image.Get("itPolicyTime", null);
        if (applied != null) p->timeStamp = DateTime.Parse(applied, System.Globalization.CultureInfo.InvariantCulture).ToUniversalTime().ToFileTimeUtc();
        return p;
    }

    public static void Release(DeviceAgent* agent) { Native.Release(agent); }
}
