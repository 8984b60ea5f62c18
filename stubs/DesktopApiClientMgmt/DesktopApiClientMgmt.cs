// Stand-in for the native desktop add-in manager (DesktopApiClientMgmt / DesktopApiClientProgress): the
// add-ins installed on this computer, read from the folder named by the setting "DesktopAddins.Path"
// (appSettings key, or the DESKTOPADDINS_PATH environment variable). Each add-in is a file <name>.addin.xml:
//   <addin name="" vendor="" version="" description="" configurable="true|false" enabled="true|false"
//          contentProtection="true|false"><database>Contacts</database>...</addin>
// Running an add-in for a device syncs its databases one by one, reporting progress and stopping when the
// caller cancels; the databases synced are written to <name>.addin.xml.synced (device PIN, then one per line).
// A native object here is a block of unmanaged memory whose first slot holds a GCHandle of the managed
// object that does its work.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;

namespace DesktopApiClientMgmt
{
    public enum InitOption
    {
        Default = 0
    }

    public static unsafe class DesktopApiClientMgmt
    {
        private static DesktopApiManager* s_manager;

        public static string AddinsPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("DESKTOPADDINS_PATH");
                return string.IsNullOrEmpty(path) ? ConfigurationManager.AppSettings["DesktopAddins.Path"] : path;
            }
        }

        /// <summary>Loads the installed add-ins; false when no add-in folder is set up.</summary>
        public static bool DesktopClientMgmtInitialize(InitOption option)
        {
            string path = AddinsPath;
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
            {
                return false;
            }
            List<Addin> addins = new List<Addin>();
            foreach (string file in Directory.GetFiles(path, "*.addin.xml"))
            {
                addins.Add(new Addin(file));
            }
            addins.Sort((a, b) => string.CompareOrdinal(a.File, b.File));
            DesktopClientMgmtUninitialize();
            s_manager = Handles.New<DesktopApiManager>(new DesktopApiManager.Impl(addins));
            return true;
        }

        /// <summary>The manager of the last initialization (null when it failed).</summary>
        public static DesktopApiManager* DesktopClientMgmtGetManager()
        {
            return s_manager;
        }

        public static void DesktopClientMgmtUninitialize()
        {
            if (s_manager != null)
            {
                Handles.Free(s_manager);
                s_manager = null;
            }
        }
    }

    public unsafe struct DesktopApiManager
    {
        public IntPtr vtbl;

        public int GetClientCount() { return Target().Addins.Count; }

        /// <summary>The add-in at index; each call hands out a new client object (Release frees it).</summary>
        public DesktopApiClient* GetClient(int index) { return Handles.New<DesktopApiClient>(Target().Addins[index]); }

        /// <summary>
        /// Runs the add-in for the device: its databases one by one, each reported as progress; false when
        /// the run was cancelled.
        /// </summary>
        public bool ProcessClient(DesktopApiClient* client, uint devicePin, DesktopApiClientProgress* progress)
        {
            Addin addin = (Addin)Handles.Target(client);
            DesktopApiClientProgress.Calls calls = (DesktopApiClientProgress.Calls)Handles.Target(progress);
            List<string> synced = new List<string> { devicePin.ToString("X8") };
            if (addin.ContentProtection) calls.SetContentProtection(true);
            try
            {
                for (int i = 0; i < addin.Databases.Count; i++)
                {
                    if (!calls.ReportProgress((float)i / addin.Databases.Count, addin.Databases[i]) || calls.IsCancelled())
                        return false;
                    synced.Add(addin.Databases[i]);
                }
                calls.ReportProgress(1f, addin.Name);
            }
            finally
            {
                if (addin.ContentProtection) calls.SetContentProtection(false);
                File.WriteAllLines(addin.File + ".synced", synced.ToArray());
            }
            return true;
        }

        private Impl Target() { return (Impl)GCHandle.FromIntPtr(vtbl).Target; }

        internal sealed class Impl
        {
            public readonly List<Addin> Addins;
            public Impl(List<Addin> addins) { Addins = addins; }
        }
    }

    public unsafe struct DesktopApiClient
    {
        public IntPtr vtbl;

        public string GetName() { return Target().Name; }
        public string GetVendor() { return Target().Vendor; }
        public string GetVersion() { return Target().Version; }
        public string GetDescription() { return Target().Description; }
        public List<string> GetDatabases() { return new List<string>(Target().Databases); }
        public bool IsConfigurable() { return Target().Configurable; }
        public bool IsEnabled() { return Target().Enabled; }
        public void SetEnabled(bool enabled) { Target().SetEnabled(enabled); }

        /// <summary>The add-in's own settings dialog: the stand-in add-ins have none.</summary>
        public void Configure(uint parentWindow) { }

        public static void Release(DesktopApiClient* client) { Handles.Free(client); }

        private Addin Target() { return (Addin)GCHandle.FromIntPtr(vtbl).Target; }
    }

    /// <summary>The progress interface the caller of ProcessClient implements; vtbl refers to an object implementing Calls.</summary>
    public unsafe struct DesktopApiClientProgress
    {
        public IntPtr vtbl;

        public interface Calls
        {
            /// <summary>False stops the run.</summary>
            bool ReportProgress(float value, string message);
            bool IsCancelled();
            void SetContentProtection(bool enable);
            void SetCancelled(bool cancelled);
        }

        /// <summary>Asks the running add-in to stop at its next step.</summary>
        public static void DesktopClientExecutionProgressRequestCancel(void* progress, bool cancel)
        {
            ((Calls)Handles.Target(progress)).SetCancelled(cancel);
        }
    }

    internal sealed class Addin
    {
        public readonly string File;
        public readonly string Name, Vendor, Version, Description;
        public readonly bool Configurable, ContentProtection;
        public readonly List<string> Databases = new List<string>();
        public bool Enabled;

        public Addin(string file)
        {
            File = file;
            XmlDocument document = new XmlDocument();
            document.Load(file);
            XmlElement addin = document.DocumentElement;
            Name = addin.GetAttribute("name");
            Vendor = addin.GetAttribute("vendor");
            Version = addin.GetAttribute("version");
            Description = addin.GetAttribute("description");
            Configurable = addin.GetAttribute("configurable") == "true";
            ContentProtection = addin.GetAttribute("contentProtection") == "true";
            Enabled = addin.GetAttribute("enabled") != "false";
            foreach (XmlElement database in addin.GetElementsByTagName("database"))
            {
                Databases.Add(database.InnerText);
            }
        }

        public void SetEnabled(bool enabled)
        {
            Enabled = enabled;
            XmlDocument document = new XmlDocument();
            document.Load(File);
            document.DocumentElement.SetAttribute("enabled", enabled ? "true" : "false");
            document.Save(File);
        }
    }

    public static unsafe class Handles
    {
        /// <summary>Allocates a native object whose first slot refers to target.</summary>
        public static T* New<T>(object target) where T : unmanaged
        {
            T* p = (T*)Marshal.AllocHGlobal(sizeof(T));
            *(IntPtr*)p = GCHandle.ToIntPtr(GCHandle.Alloc(target));
            return p;
        }

        public static object Target(void* p)
        {
            return GCHandle.FromIntPtr(*(IntPtr*)p).Target;
        }

        public static void Free(void* p)
        {
            GCHandle.FromIntPtr(*(IntPtr*)p).Free();
            Marshal.FreeHGlobal((IntPtr)p);
        }
    }
}
