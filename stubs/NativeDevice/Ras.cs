// Stand-in for the native device library: the RAS group behind the tethered data modem. The connection
// manager keeps the host's modem profiles (connection entries, written back to rasphone.pbk as they are added or
// deleted and their APN or user name changed; a password or AT commands are kept in memory only) and dials the
// attached device's modem; a connection counts the bytes and time of the session it carries.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using desktop_device_connection;
using NativeDevice;

public enum _connection_status { OPENING_PORT, PORT_OPENED, CONNECTING_DEVICE, DEVICE_CONNECTED, AUTHENTICATING, AUTHENTICATED, CONNECTED, DISCONNECTED, FAILED }

/// <summary>Receives connection state changes; vtbl refers to an object implementing Calls.</summary>
public unsafe struct IRIMRasConnectionNotify
{
    public IntPtr vtbl;

    public interface Calls
    {
        void StatusUpdate(_connection_status status, int error);
        bool ConfirmGlobalRoaming();
    }
}

/// <summary>A modem profile: name, APN, user, password and AT commands.</summary>
public unsafe struct IRIMRasConnectionEntry
{
    public IntPtr vtbl;

    internal sealed class Entry
    {
        public uint Uid;
        public string Name, Apn, UserName, Password, AtCommands;
        public bool Carrier, Enabled = true;
        public List<Entry> Book;
    }

    internal Entry E { get { return (Entry)GCHandle.FromIntPtr(vtbl).Target; } }

    public uint GetUid() { return E.Uid; }
    public string GetName() { return E.Name; }
    public bool IsCarrier() { return E.Carrier; }
    public bool IsEnabled() { return E.Enabled; }
    public string GetApn() { return E.Apn; }
    public void SetApn(string value) { E.Apn = value; IRIMRasConnectionManager.Save(E.Book); }
    public string GetUserName() { return E.UserName; }
    public void SetUserName(string value) { E.UserName = value; IRIMRasConnectionManager.Save(E.Book); }
    public string GetPassword() { return E.Password; }
    public void SetPassword(string value) { E.Password = value; }
    public string GetAtCommands() { return E.AtCommands; }
    public void SetAtCommands(string value) { E.AtCommands = value; }

    public static void Release(IRIMRasConnectionEntry* entry) { Native.Release(entry); }
}

public unsafe struct IRIMRasConnectionStatistics
{
    public IntPtr vtbl;

    private RasConnection C { get { return (RasConnection)GCHandle.FromIntPtr(vtbl).Target; } }

    public ulong GetBytesSent() { return C.BytesSent; }
    public ulong GetBytesReceived() { return C.BytesReceived; }
    public TimeSpan GetTimeConnected() { return C.Connected == DateTime.MinValue ? TimeSpan.Zero : (C.Ended ?? DateTime.Now) - C.Connected; }

    public static void Release(IRIMRasConnectionStatistics* statistics) { Native.Release(statistics); }
}

public unsafe struct IRIMRasConnection
{
    public IntPtr vtbl;

    private RasConnection C { get { return (RasConnection)GCHandle.FromIntPtr(vtbl).Target; } }

    public _connection_status GetStatus() { return C.Status; }
    public IRIMRasConnectionStatistics* GetStatistics() { return Native.New<IRIMRasConnectionStatistics>(C); }

    /// <summary>Data carried over the connection (counts towards its statistics).</summary>
    public void Transfer(ulong sent, ulong received)
    {
        C.BytesSent += sent;
        C.BytesReceived += received;
    }

    public void Disconnect() { C.Update(_connection_status.DISCONNECTED, 0); }

    public static void Release(IRIMRasConnection* connection) { Native.Release(connection); }
}

internal sealed unsafe class RasConnection
{
    public _connection_status Status = _connection_status.OPENING_PORT;
    public ulong BytesSent, BytesReceived;
    public DateTime Connected = DateTime.MinValue;
    public DateTime? Ended;
    private readonly IntPtr m_notify;

    public RasConnection(IRIMRasConnectionNotify* notify) { m_notify = (IntPtr)notify; }

    public void Update(_connection_status status, int error)
    {
        if (Status == _connection_status.DISCONNECTED) return;
        Status = status;
        if (status == _connection_status.CONNECTED) Connected = DateTime.Now;
        if (status == _connection_status.DISCONNECTED || status == _connection_status.FAILED) Ended = DateTime.Now;
        IRIMRasConnectionNotify.Calls calls = (IRIMRasConnectionNotify.Calls)Native.Target((void*)m_notify);
        if (calls != null) calls.StatusUpdate(status, error);
    }
}

/// <summary>The host's modem connection manager (one per process).</summary>
public unsafe struct IRIMRasConnectionManager
{
    public IntPtr vtbl;

    private List<IRIMRasConnectionEntry.Entry> Entries { get { return (List<IRIMRasConnectionEntry.Entry>)GCHandle.FromIntPtr(vtbl).Target; } }

    private static string s_book;

    /// <summary>
    /// Starts with the computer's dial-up entries, as the system phone book holds them: the file rasphone.pbk in the
    /// device folder, one "[name]" section per entry with "Apn=" and "User=" lines.
    /// </summary>
    public static IRIMRasConnectionManager* Create()
    {
        List<IRIMRasConnectionEntry.Entry> entries = new List<IRIMRasConnectionEntry.Entry>();
        string book = s_book = string.IsNullOrEmpty(DeviceSettings.Path) ? null : Path.Combine(DeviceSettings.Path, "rasphone.pbk");
        foreach (string line in book != null && File.Exists(book) ? File.ReadAllLines(book) : new string[0])
        {
            string text = line.Trim();
            int eq = text.IndexOf('=');
            if (text.StartsWith("[") && text.EndsWith("]")) entries.Add(new IRIMRasConnectionEntry.Entry { Uid = (uint)entries.Count + 1, Name = text.Substring(1, text.Length - 2), Book = entries });
            else if (entries.Count > 0 && eq > 0 && text.Substring(0, eq).Trim() == "Apn") entries[entries.Count - 1].Apn = text.Substring(eq + 1).Trim();
            else if (entries.Count > 0 && eq > 0 && text.Substring(0, eq).Trim() == "User") entries[entries.Count - 1].UserName = text.Substring(eq + 1).Trim();
        }
        return Native.New<IRIMRasConnectionManager>(entries);
    }

    /// <summary>Writes the entries back to the rasphone.pbk they came from (while its folder is there), in the form Create reads.</summary>
    internal static void Save(List<IRIMRasConnectionEntry.Entry> entries)
    {
        if (s_book != null && Directory.Exists(Path.GetDirectoryName(s_book))) File.WriteAllLines(s_book, entries.SelectMany(e => new[] { "[" + e.Name + "]", "Apn=" + e.Apn, "User=" + e.UserName }));
    }

    public int GetEntryCount() { return Entries.Count; }
    public IRIMRasConnectionEntry* GetEntry(int index) { return Native.New<IRIMRasConnectionEntry>(Entries[index]); }

    public IRIMRasConnectionEntry* AddEntry(string name, string apn, string userName, string password, string atCommands)
    {
        IRIMRasConnectionEntry.Entry e = new IRIMRasConnectionEntry.Entry
        {
            Uid = Entries.Count == 0 ? 1 : Entries.Max(x => x.Uid) + 1, Name = name, Apn = apn, UserName = userName, Password = password, AtCommands = atCommands, Book = Entries
        };
        Entries.Add(e);
        Save(Entries);
        return Native.New<IRIMRasConnectionEntry>(e);
    }

    public bool DeleteEntry(uint uid)
    {
        if (Entries.RemoveAll(e => e.Uid == uid && !e.Carrier) == 0) return false;
        Save(Entries);
        return true;
    }

    /// <summary>APNs refused for a vendor's devices, and vendors whose devices offer no modem (none by default).</summary>
    public static readonly List<KeyValuePair<uint, string>> BlacklistedApns = new List<KeyValuePair<uint, string>>();
    public static readonly List<uint> BlacklistedVendors = new List<uint>();

    public bool IsApnBlacklisted(string apn, uint vendor)
    {
        return BlacklistedApns.Any(b => b.Key == vendor && string.Equals(b.Value, apn, StringComparison.OrdinalIgnoreCase));
    }

    public bool IsVendorBlacklisted(uint vendor) { return BlacklistedVendors.Contains(vendor); }

    /// <summary>Whether the device offers a modem: it must be attached over USB or Bluetooth and report a radio.</summary>
    public bool IsModemAvailable(IDevice* device)
    {
        return device != null && (device->IsTransportAvailable(IDevice.device_transport.USB) || device->IsTransportAvailable(IDevice.device_transport.BLUETOOTH)) && device->GetRadio() != "None";
    }

    /// <summary>Dials the device's modem with the entry; the notify receives each state.</summary>
    public IRIMRasConnection* Connect(IDevice* device, IRIMRasConnectionEntry* entry, IRIMRasConnectionNotify* notify)
    {
        RasConnection c = new RasConnection(notify);
        IRIMRasConnection* connection = Native.New<IRIMRasConnection>(c);
        c.Update(_connection_status.OPENING_PORT, 0);
        if (!IsModemAvailable(device) || string.IsNullOrEmpty(entry->GetApn()))
        {
            c.Update(_connection_status.FAILED, 1);
            return connection;
        }
        c.Update(_connection_status.PORT_OPENED, 0);
        c.Update(_connection_status.CONNECTING_DEVICE, 0);
        c.Update(_connection_status.DEVICE_CONNECTED, 0);
        c.Update(_connection_status.AUTHENTICATING, 0);
        c.Update(_connection_status.AUTHENTICATED, 0);
        c.Update(_connection_status.CONNECTED, 0);
        return connection;
    }

    public static void Release(IRIMRasConnectionManager* manager) { Native.Release(manager); }
}
