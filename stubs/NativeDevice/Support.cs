// Stand-in for the native device library: the support group (device report, file-system dump, factory
// reset, radio and debug mode) and the application loader model, both working on the device image.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using desktop_device_connection;
using NativeDevice;

/// <summary>Receives support-task progress; vtbl refers to an object implementing Calls.</summary>
public unsafe struct IGallaViaDeviceSupportNotify
{
    public IntPtr vtbl;

    public enum task { DEVICE_REPORT, DUMP_FILE_SYSTEM, RESET_TO_FACTORY }

    public interface Calls
    {
        void Progress(task task, float progress);
    }

    internal static void Report(IGallaViaDeviceSupportNotify* notify, task t, float progress)
    {
        Calls calls = (Calls)Native.Target(notify);
        if (calls != null) calls.Progress(t, progress);
    }
}

public unsafe struct IGallaViaDeviceSupport
{
    public IntPtr vtbl;

    public static IGallaViaDeviceSupport* Create() { return Native.New<IGallaViaDeviceSupport>(new object()); }

    private static DeviceImpl D(IDevice* device) { return (DeviceImpl)Native.Target(device); }

    /// <summary>Writes the device report (identity, modules, databases) into directory; returns its path.</summary>
    public string DeviceReport(IDevice* device, string directory, IGallaViaDeviceSupportNotify* notify)
    {
        DeviceImpl d = D(device);
        if (!d.Attached) return null;
        XElement report = new XElement("deviceReport",
            new XAttribute("pin", d.Image.Get("pin", "")), new XAttribute("model", d.Image.Get("model", "")),
            new XAttribute("os", d.Image.Get("os", "")),
            d.Image.Modules.Select(m => new XElement(m)),
            d.Image.Databases.Select(db => new XElement("database", new XAttribute("name", db.Name), new XAttribute("records", db.Records.Count))));
        string file = Path.Combine(directory, "DeviceReport-" + d.Image.Get("pin", "0") + ".xml");
        report.Save(file);
        IGallaViaDeviceSupportNotify.Report(notify, IGallaViaDeviceSupportNotify.task.DEVICE_REPORT, 1f);
        return file;
    }

    /// <summary>Writes one line per file of the device file system (path and size).</summary>
    public bool DumpFileSystem(IDevice* device, string filename, IGallaViaDeviceSupportNotify* notify)
    {
        DeviceImpl d = D(device);
        if (!d.Attached) return false;
        string root = d.Image.FilesRoot;
        string[] files = Directory.Exists(root) ? Directory.GetFiles(root, "*", SearchOption.AllDirectories) : new string[0];
        File.WriteAllLines(filename, files.Select(f => "/" + f.Substring(root.Length + 1).Replace(Path.DirectorySeparatorChar, '/') + "\t" + new FileInfo(f).Length));
        IGallaViaDeviceSupportNotify.Report(notify, IGallaViaDeviceSupportNotify.task.DUMP_FILE_SYSTEM, 1f);
        return true;
    }

    /// <summary>Empties every writable database and the device file system.</summary>
    public bool ResetToFactory(IDevice* device, IGallaViaDeviceSupportNotify* notify)
    {
        DeviceImpl d = D(device);
        if (!d.Attached) return false;
        foreach (DeviceDatabase db in d.Image.Databases.Where(x => !x.ReadOnly)) db.Records.Clear();
        d.Image.Save();
        string root = d.Image.FilesRoot;
        if (Directory.Exists(root))
        {
            foreach (string dir in Directory.GetDirectories(root))
            {
                foreach (string entry in Directory.GetFileSystemEntries(dir))
                {
                    if (Directory.Exists(entry)) Directory.Delete(entry, true); else File.Delete(entry);
                }
            }
        }
        IGallaViaDeviceSupportNotify.Report(notify, IGallaViaDeviceSupportNotify.task.RESET_TO_FACTORY, 1f);
        return true;
    }

    public bool EnableRadio(IDevice* device, bool enable)
    {
        DeviceImpl d = D(device);
        d.RadioOn = enable;
        return d.Attached;
    }

    public bool EnableDebugMode(IDevice* device, bool enable)
    {
        DeviceImpl d = D(device);
        d.DebugMode = enable;
        return d.Attached;
    }

    public static void Release(IGallaViaDeviceSupport* support) { Native.Release(support); }
}

/// <summary>Options of a loader connection.</summary>
[StructLayout(LayoutKind.Sequential)]
public struct LoaderConnectOptions
{
    public uint pin;
    public byte bricked;
}

/// <summary>
/// The application loader's model of one loading session: the device's applications (its modules),
/// the selection the user makes and the update that applies it.
/// </summary>
public unsafe struct LoaderClientModel
{
    public IntPtr vtbl;

    public sealed class App
    {
        public string Id, Name, Version, Vendor;
        public uint Size;
        public bool Selected = true, OnDevice = true;
    }

    internal sealed class Session
    {
        public DeviceImpl Device;
        public bool Connected, Cancelled;
        public List<App> Apps = new List<App>();
    }

    private Session S { get { return (Session)GCHandle.FromIntPtr(vtbl).Target; } }

    public static LoaderClientModel* Create(IDevice* device)
    {
        return Native.New<LoaderClientModel>(new Session { Device = (DeviceImpl)Native.Target(device) });
    }

    /// <summary>Binds the session to the device its data services now name (the new device of a switch).</summary>
    public void SetDevice(IDevice* device) { S.Device = (DeviceImpl)Native.Target(device); }

    public bool Connect(LoaderConnectOptions* options)
    {
        Session s = S;
        if (!s.Device.Attached || (options != null && options->pin != 0 && options->pin != s.Device.Image.Pin)) return false;
        s.Connected = true;
        s.Cancelled = false;
        s.Apps = s.Device.Image.Modules.Select(m => new App
        {
            Id = (string)m.Attribute("name"), Name = (string)m.Attribute("name"), Version = (string)m.Attribute("version") ?? "",
            Vendor = (string)m.Attribute("vendor") ?? "", Size = (uint?)m.Attribute("size") ?? 0
        }).ToList();
        return true;
    }

    public bool IsConnected() { return S.Connected && S.Device.Attached; }
    public void Disconnect() { S.Connected = false; }
    public void Cancel() { S.Cancelled = true; }
    public string GetPlatformVersion() { return S.Device.Image.Get("platform", ""); }
    public string GetAppsVersion() { return S.Device.Image.Get("os", ""); }
    public string GetBundle() { return S.Device.Image.Get("bundle", null); }
    public List<App> GetApps() { return S.Apps; }

    /// <summary>Marks applications to keep (select) or to remove (deselect).</summary>
    public void Select(string[] ids, bool selected)
    {
        foreach (App a in S.Apps.Where(x => ids.Contains(x.Id))) a.Selected = selected;
    }

    /// <summary>The device-update e-mail notice is kept on the device image: whether it is on, and its address.</summary>
    public bool GetSubscribed() { return S.Device.Image.Get("subscribed", "false") == "true"; }
    public void SetSubscribed(bool subscribed, string emailAddress)
    {
        S.Device.Image.Set("subscribed", subscribed ? "true" : "false");
        S.Device.Image.Set("subscriptionEmail", emailAddress);
    }

    /// <summary>
    /// Adds the applications an .alx file describes (&lt;application id&gt; with name, version and
    /// vendor elements) as selected for loading; returns how many it added.
    /// </summary>
    public int AddSource(string alxFile)
    {
        int added = 0;
        foreach (XElement e in XElement.Load(alxFile).Descendants("application"))
        {
            string id = (string)e.Attribute("id");
            if (id == null || S.Apps.Any(a => a.Id == id && !a.OnDevice)) continue;
            S.Apps.Add(new App
            {
                Id = id, Name = (string)e.Element("name") ?? id, Version = (string)e.Element("version") ?? (string)e.Attribute("version") ?? "",
                Vendor = (string)e.Element("vendor") ?? "", Size = (uint?)e.Attribute("size") ?? 0, OnDevice = false
            });
            added++;
        }
        return added;
    }

    /// <summary>
    /// Applies the selection: deselected device applications are removed, selected new ones are
    /// loaded (as device modules). False when cancelled or disconnected.
    /// </summary>
    public bool Update()
    {
        Session s = S;
        if (!IsConnected() || s.Cancelled) return false;
        List<string> removed = s.Apps.Where(a => a.OnDevice && !a.Selected).Select(a => a.Id).ToList();
        s.Device.Image.RemoveModules(removed);
        foreach (App a in s.Apps.Where(x => !x.OnDevice && x.Selected))
        {
            s.Device.Image.AddModule(a.Id, a.Version, a.Vendor, a.Size);
            a.OnDevice = true;
        }
        s.Apps.RemoveAll(a => removed.Contains(a.Id) || !a.Selected);
        return true;
    }

    /// <summary>The security wipe: every database emptied, the file system cleared, the applications kept.</summary>
    public bool Wipe()
    {
        if (!IsConnected()) return false;
        IGallaViaDeviceSupport* support = IGallaViaDeviceSupport.Create();
        IDevice* device = Native.New<IDevice>(S.Device);
        try
        {
            return support->ResetToFactory(device, null);
        }
        finally
        {
            Native.Release(device);
            IGallaViaDeviceSupport.Release(support);
        }
    }

    public static void Release(LoaderClientModel* model) { Native.Release(model); }
}
