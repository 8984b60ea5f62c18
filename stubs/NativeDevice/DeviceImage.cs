// Stand-in for the native device library: the one device it serves. The device lives in a folder named
// by the setting "NativeDevice.Path" (appSettings key, or the NATIVEDEVICE_PATH environment variable):
//   device.xml  identity (pin, model, os, ...), transports, switch capability, app modules and the PIM databases
//               with their records
//   rasphone.pbk  the computer's dial-up entries (see Ras.cs)
//   files/      the device file system (files/store, files/SDCard)
// The device is attached while device.xml exists. Every change to a database is written back at once.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace NativeDevice
{
    public static class DeviceSettings
    {
        public static string Path
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("NATIVEDEVICE_PATH");
                if (string.IsNullOrEmpty(path))
                {
                    path = ConfigurationManager.AppSettings["NativeDevice.Path"];
                }
                return path;
            }
        }
    }

    public sealed class DeviceRecord
    {
        public uint Uid;
        public ushort Handle;
        public byte Version;
        public bool Dirty;
        public bool NonCP1252;
        public List<KeyValuePair<byte, byte[]>> Fields = new List<KeyValuePair<byte, byte[]>>();
    }

    public sealed class DeviceDatabase
    {
        public string Name;
        public ushort Handle;
        public byte Version;
        public bool ReadOnly;
        public List<DeviceRecord> Records = new List<DeviceRecord>();

        public int Size
        {
            get { return Records.Sum(r => 8 + r.Fields.Sum(f => 3 + f.Value.Length)); }
        }

        public DeviceRecord Find(ushort handle)
        {
            return Records.FirstOrDefault(r => r.Handle == handle);
        }

        public ushort NextHandle()
        {
            return (ushort)(Records.Count == 0 ? 1 : Records.Max(r => r.Handle) + 1);
        }

        public uint NextUid()
        {
            return Records.Count == 0 ? 1u : Records.Max(r => r.Uid) + 1;
        }

        internal XElement ToXml()
        {
            return new XElement("database",
                new XAttribute("name", Name), new XAttribute("handle", Handle), new XAttribute("version", Version),
                new XAttribute("readOnly", ReadOnly),
                Records.Select(r => new XElement("record",
                    new XAttribute("uid", r.Uid), new XAttribute("handle", r.Handle), new XAttribute("version", r.Version),
                    new XAttribute("dirty", r.Dirty),
                    r.Fields.Select(f => new XElement("field", new XAttribute("tag", f.Key), Convert.ToBase64String(f.Value))))));
        }

        internal static DeviceDatabase FromXml(XElement e)
        {
            DeviceDatabase db = new DeviceDatabase();
            db.Name = (string)e.Attribute("name");
            db.Handle = (ushort)(uint)e.Attribute("handle");
            db.Version = (byte)((uint?)e.Attribute("version") ?? 0);
            db.ReadOnly = (bool?)e.Attribute("readOnly") ?? false;
            foreach (XElement r in e.Elements("record"))
            {
                DeviceRecord rec = new DeviceRecord();
                rec.Uid = (uint)r.Attribute("uid");
                rec.Handle = (ushort)((uint?)r.Attribute("handle") ?? db.NextHandle());
                rec.Version = (byte)((uint?)r.Attribute("version") ?? 0);
                rec.Dirty = (bool?)r.Attribute("dirty") ?? false;
                foreach (XElement f in r.Elements("field"))
                {
                    rec.Fields.Add(new KeyValuePair<byte, byte[]>((byte)(uint)f.Attribute("tag"), Convert.FromBase64String(f.Value)));
                }
                db.Records.Add(rec);
            }
            return db;
        }
    }

    /// <summary>The attached device: its identity, modules, databases and file-system folder.</summary>
    public sealed class DeviceImage
    {
        private readonly XElement m_xml;

        public string Root { get; private set; }
        public List<DeviceDatabase> Databases { get; private set; }

        private DeviceImage(string root)
        {
            Root = root;
            m_xml = XElement.Load(System.IO.Path.Combine(root, "device.xml"));
            Databases = m_xml.Elements("database").Select(DeviceDatabase.FromXml).ToList();
        }

        public static DeviceImage Load(string root)
        {
            return new DeviceImage(root);
        }

        public static bool Present(string root)
        {
            return !string.IsNullOrEmpty(root) && File.Exists(System.IO.Path.Combine(root, "device.xml"));
        }

        public string Get(string name, string fallback)
        {
            return (string)m_xml.Attribute(name) ?? fallback;
        }

        public void Set(string name, string value)
        {
            lock (this) m_xml.SetAttributeValue(name, value);
            Save();
        }

        public uint GetNumber(string name)
        {
            string text = Get(name, "0");
            return text.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                ? uint.Parse(text.Substring(2), NumberStyles.HexNumber)
                : uint.Parse(text, CultureInfo.InvariantCulture);
        }

        /// <summary>The PIN is written in hexadecimal, as devices show it.</summary>
        public uint Pin
        {
            get { return uint.Parse(Get("pin", "0"), NumberStyles.HexNumber); }
        }

        public IEnumerable<XElement> Modules
        {
            get { return m_xml.Elements("module"); }
        }

        public string FilesRoot
        {
            get { return System.IO.Path.Combine(Root, "files"); }
        }

        public DeviceDatabase Database(string name)
        {
            return Databases.FirstOrDefault(d => d.Name == name);
        }

        public DeviceDatabase Database(ushort handle)
        {
            return Databases.FirstOrDefault(d => d.Handle == handle);
        }

        public DeviceDatabase AddDatabase(string name)
        {
            DeviceDatabase db = new DeviceDatabase();
            db.Name = name;
            db.Handle = (ushort)(Databases.Count == 0 ? 1 : Databases.Max(d => d.Handle) + 1);
            Databases.Add(db);
            return db;
        }

        public IEnumerable<XElement> Injected(string kind)
        {
            return m_xml.Elements(kind);
        }

        /// <summary>An IT policy replaces the one before and is stamped with the time it arrived.</summary>
        public void Inject(string kind, byte[] data)
        {
            lock (this)
            {
                if (kind == "itpolicy")
                {
                    m_xml.Elements(kind).Remove();
                    m_xml.SetAttributeValue("itPolicyTime", DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture));
                }
                m_xml.Add(new XElement(kind, new XAttribute("uid", m_xml.Elements(kind).Count() + 1), Convert.ToBase64String(data)));
            }
            Save();
        }

        public void AddModule(string name, string version, string vendor, uint size)
        {
            lock (this) m_xml.Add(new XElement("module", new XAttribute("name", name), new XAttribute("version", version), new XAttribute("vendor", vendor), new XAttribute("size", size)));
            Save();
        }

        public void RemoveModules(IEnumerable<string> names)
        {
            lock (this) m_xml.Elements("module").Where(m => names.Contains((string)m.Attribute("name"))).Remove();
            Save();
        }

        public void Save()
        {
            lock (this)
            {
                m_xml.Elements("database").Remove();
                m_xml.Add(Databases.Select(d => d.ToXml()));
                m_xml.Save(System.IO.Path.Combine(Root, "device.xml"));
            }
        }
    }
}
