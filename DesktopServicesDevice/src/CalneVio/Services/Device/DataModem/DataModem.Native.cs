/*
 * Wraps the native modem connection manager and its entries for managed callers.
 * DataModemController holds one process-wide manager: Initialize creates it and Uninitialize
 * releases it. Initialize also sets an event that DataModemProfileManager.Initialize waits on.
 * After that, each profile-manager call reaches the manager through a property that throws while
 * the controller is not valid. Profiles, connections and statistics each wrap a native pointer,
 * forward reads and writes straight to it, and free it in their ReleaseNativeResources. Connection
 * progress comes back from native code through StatusUpdate and ConfirmGlobalRoaming, and profile
 * edits are announced through ProfilesChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using CalneVio.Services.Device;
using CalneVio.Services.Device.DataModem;
using NativeDevice;

namespace CalneVio.Services.Device.DataModem
{
    /// <summary>The host's modem connection manager (native RAS), shared by every device.</summary>
    internal unsafe partial class DataModemController
    {
        /// <summary>
        /// Creating the manager only when none exists makes a repeated Initialize harmless. The
        /// event is set on every call, so waiters are released even when the manager was already
        /// there.
        /// </summary>
        internal static void Initialize()
        {
            if (s_connectionManager == null)
            {
                // The error code is cleared only once a manager exists; Uninitialize puts it back
                // to ConnectionManagerNotInitialized.
                s_connectionManager = IRIMRasConnectionManager.Create();
                s_initializeErrorCode = DataModemErrorCode.None;
            }
            s_eventInitialized.Set();
        }

        /// <summary>
        /// Does nothing when no manager exists, so calling it twice releases the native manager
        /// only once.
        /// </summary>
        internal static void Uninitialize()
        {
            if (s_connectionManager != null)
            {
                IRIMRasConnectionManager.Release(s_connectionManager);
                // The field is nulled right after the release, so later checks see no manager
                // instead of a freed pointer.
                s_connectionManager = null;
                s_initializeErrorCode = DataModemErrorCode.ConnectionManagerNotInitialized;
            }
        }

        internal static DataModemErrorCode InitializeErrorCode { get { return s_initializeErrorCode; } }

        /// <summary>
        /// Returns false when the timeout, in milliseconds, runs out before Initialize has set the
        /// event.
        /// </summary>
        internal static bool WaitInitialized(int timeout) { return s_eventInitialized.WaitOne(timeout); }
    }

    /// <summary>The modem profiles (the connection manager's entries) as the IP modem screens use them.</summary>
    public static unsafe partial class DataModemProfileManager
    {
        /// <summary>
        /// Every use re-checks the controller, so a manager released between two calls raises
        /// DataModemException with ConnectionManagerNotInitialized instead of touching freed
        /// memory.
        /// </summary>
        private static IRIMRasConnectionManager* Manager
        {
            get
            {
                if (!DataModemController.IsValid)
                {
                    throw new DataModemException("DataModem manager not initialized", DataModemErrorCode.ConnectionManagerNotInitialized);
                }
                return DataModemController.ConnectionManager;
            }
        }

        /// <summary>Waits until the device service has set up the connection manager.</summary>
        public static void Initialize()
        {
            // Returns after at most 10000 ms whether or not the event was set; afterwards
            // DataModemInitializeErrorCode and the throwing Manager property show whether the
            // manager can be used.
            DataModemController.WaitInitialized(10000);
        }

        public static DataModemErrorCode DataModemInitializeErrorCode { get { return DataModemController.InitializeErrorCode; } }

        /// <summary>
        /// Each read builds new wrapper objects over the manager's current entries, so two reads
        /// give distinct lists.
        /// </summary>
        public static IDataModemConnectionProfiles Profiles
        {
            get
            {
                List<IDataModemConnectionProfile> profiles = new List<IDataModemConnectionProfile>();
                // The loop condition goes through Manager on every pass, so the entry count and
                // the validity check are both evaluated each iteration.
                for (int i = 0; i < Manager->GetEntryCount(); i++)
                {
                    IRIMRasConnectionEntry* entry = Manager->GetEntry(i);
                    // Entries the manager marks as carrier entries get the carrier wrapper with
                    // its read-only APN and AT commands; all others get the plain profile.
                    profiles.Add(entry->IsCarrier() ? new DataModemCarrierConnectionProfile(entry) : new DataModemConnectionProfile(entry));
                }
                return new DataModemConnectionProfiles(profiles);
            }
        }

        /// <summary>
        /// The native call takes its arguments in the order name, apn, userName, password,
        /// atCommands, which differs from this method's order. The new entry is always wrapped as a
        /// plain, non-carrier profile.
        /// </summary>
        public static IDataModemConnectionProfile AddProfile(string name, string userName, string password, string apn, string atCommands)
        {
            IDataModemConnectionProfile profile = new DataModemConnectionProfile(Manager->AddEntry(name, apn, userName, password, atCommands));
            // Listeners hear of the new profile only after the entry exists and its wrapper is
            // built.
            RaiseProfilesChanged();
            return profile;
        }

        /// <summary>A profile's setters change its entry; saving announces the change.</summary>
        public static void SaveProfile(IDataModemConnectionProfile profile)
        {
            // Listeners receive a null sender and empty arguments.
            RaiseProfilesChanged();
        }

        /// <summary>
        /// Profiles are deleted by their Uid, so two wrappers over the same entry delete the same
        /// thing.
        /// </summary>
        public static void DeleteProfile(IDataModemConnectionProfile profile)
        {
            if (!Manager->DeleteEntry(profile.Uid))
            {
                // When deletion fails the exception carries the profile's name and
                // ProfileUpdateFailed, and no change event is raised.
                throw new DataModemException(string.Format("Profile {0} cannot be deleted", profile.Name), DataModemErrorCode.ProfileUpdateFailed);
            }
            RaiseProfilesChanged();
        }

        /// <summary>
        /// Both blacklist checks go through Manager and so throw when the connection manager is not
        /// initialized.
        /// </summary>
        public static bool IsApnBlacklisted(string apn, uint vendorId)
        {
            return Manager->IsApnBlacklisted(apn, vendorId);
        }

        public static bool IsVendorBlacklisted(uint vendorId)
        {
            return Manager->IsVendorBlacklisted(vendorId);
        }

        private static void RaiseProfilesChanged()
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot leave a null to invoke.
            EventHandler handler = ProfilesChanged;
            if (handler != null)
            {
                handler(null, EventArgs.Empty);
            }
        }
    }

    internal partial class DeviceModemController
    {
        /// <summary>A connection whose device no longer offers a modem is closed.</summary>
        private unsafe void CheckDeviceModemState()
        {
            // Returns without touching the native device when the manager is gone or the device
            // has been invalidated.
            if (!DataModemController.IsValid || m_device.DeviceInvalidated)
            {
                return;
            }

            bool available = DataModemController.ConnectionManager->IsModemAvailable(m_device.RawDevice);
            LogService.Logger.DebugFormat("[Torrora::Desktop::Services::Device::DataModem::DeviceModemController::CheckDeviceModemState|{0}] Modem available: {1}.", m_device.Uid, available);

            // Only a live connection is closed; an unavailable modem with no connection just
            // produces the debug log line above.
            if (!available && Connection != null)
            {
                ModemDisconnectedHandler();
            }
        }
    }
}

/// <summary>A modem connection over the native RAS connection, whose state changes it reports.</summary>
internal unsafe partial class DataModemConnection : IRIMRasConnectionNotify.Calls
{
    private IDataModemConnectionEventNotify m_eventNotify;

    /// <summary>
    /// The profile must be a DataModemConnectionProfile, because the cast gives the native entry to
    /// connect with; any other implementation throws InvalidCastException here.
    /// </summary>
    internal void Connect(IDataModemConnectionProfile profile, IDataModemConnectionEventNotify eventNotify, EventHandler<ConnectionEventArgs> statusHandler)
    {
        DataModemConnectionProfile nativeProfile = (DataModemConnectionProfile)profile;

        m_eventNotify = eventNotify;
        if (statusHandler != null)
        {
            // A null statusHandler is allowed and just adds no subscriber.
            EventConnection += statusHandler;
        }

        lock (m_lock)
        {
            // The notify proxy is created before the native connect, because the connect call
            // receives it as its notification target. The internal state is set to Connected in
            // the same locked step, so Disconnect will act on this connection.
            m_notifyProxy = NativeProxy.Create<TORRORARasConnectionNotifyProxy>(this);
            m_internal_state = ConnectionState.Connected;
        }

        // Until this call returns, m_connection is still null, so Statistics returns null and
        // Disconnect skips the native call.
        m_connection = DataModemController.ConnectionManager->Connect(m_device.RawDevice, nativeProfile.RawEntry, (IRIMRasConnectionNotify*)m_notifyProxy);
    }

    public virtual DataModemConnectionStatus Status { get { return m_connection_status; } }

    public virtual IDataModemConnectionStatistics Statistics
    {
        // Each read asks the native connection for a fresh statistics object and wraps it. It is
        // null while there is no connection.
        get { return m_connection == null ? null : new DataModemConnectionStatistics(m_connection->GetStatistics()); }
    }

    public virtual void Disconnect()
    {
        // The check and the change to Disconnecting happen under one lock, so only one caller goes
        // on to the native disconnect. Later or concurrent calls return at once.
        lock (m_lock)
        {
            if (m_internal_state != ConnectionState.Connected)
            {
                return;
            }
            m_internal_state = ConnectionState.Disconnecting;
        }

        // The native disconnect runs outside the lock. The connection pointer is not freed here;
        // ReleaseNativeResources does that.
        if (m_connection != null)
        {
            m_connection->Disconnect();
        }

        lock (m_lock)
        {
            m_internal_state = ConnectionState.Disconnected;
        }
    }

    private void ReleaseNativeResources()
    {
        // The connection is released before the proxy it was given, so the notification target is
        // still alive while the connection goes away.
        if (m_connection != null)
        {
            IRIMRasConnection.Release(m_connection);
            m_connection = null;
        }

        if (m_notifyProxy != null)
        {
            NativeProxy.Release(m_notifyProxy);
            m_notifyProxy = null;
        }
    }

    /// <summary>
    /// Maps each native status to its managed counterpart, for example FAILED to ConnectionFailed;
    /// any value not listed falls through to Disconnected.
    /// </summary>
    private static DataModemConnectionStatus ToStatus(_connection_status status)
    {
        switch (status)
        {
            case _connection_status.OPENING_PORT: return DataModemConnectionStatus.OpeningPort;
            case _connection_status.PORT_OPENED: return DataModemConnectionStatus.PortOpened;
            case _connection_status.CONNECTING_DEVICE: return DataModemConnectionStatus.ConnectingToDevice;
            case _connection_status.DEVICE_CONNECTED: return DataModemConnectionStatus.ConnectedToDevice;
            case _connection_status.AUTHENTICATING: return DataModemConnectionStatus.Authenticating;
            case _connection_status.AUTHENTICATED: return DataModemConnectionStatus.Authenticated;
            case _connection_status.CONNECTED: return DataModemConnectionStatus.Connected;
            case _connection_status.FAILED: return DataModemConnectionStatus.ConnectionFailed;
        }
        return DataModemConnectionStatus.Disconnected;
    }

    void IRIMRasConnectionNotify.Calls.StatusUpdate(_connection_status status, int error)
    {
        // A nonzero native error becomes an exception passed along with the mapped status, so an
        // error of 5 gives "Modem connection error 5" with ConnectionError; an error of 0 passes
        // null.
        DataModemException dme = error != 0 ? new DataModemException(string.Format("Modem connection error {0}", error), DataModemErrorCode.ConnectionError) : null;
        UpdateConnectionStatus(ToStatus(status), dme);
    }

    bool IRIMRasConnectionNotify.Calls.ConfirmGlobalRoaming()
    {
        // Without a registered event notify, roaming is refused without asking anyone.
        return m_eventNotify != null && m_eventNotify.ConfirmGlobalRoamingConnectionRequest();
    }
}

/// <summary>A modem profile over its native connection entry, which it owns.</summary>
internal unsafe partial class DataModemConnectionProfile
{
    internal DataModemConnectionProfile(IRIMRasConnectionEntry* entry)
    {
        // The wrapper takes the entry over; ReleaseNativeResources releases it once and nulls the
        // field.
        m_entry = entry;
    }

    private void ReleaseNativeResources()
    {
        if (m_entry != null)
        {
            IRIMRasConnectionEntry.Release(m_entry);
            m_entry = null;
        }
    }

    /// <summary>
    /// Getters read the native entry on every access, so they reflect changes made through any
    /// wrapper of the same entry.
    /// </summary>
    public virtual string Name { get { return m_entry->GetName(); } }
    public virtual uint Uid { get { return m_entry->GetUid(); } }
    public virtual bool IsEnabled { get { return m_entry->IsEnabled(); } }
    public virtual bool IsCarrierProfile { get { return m_entry->IsCarrier(); } }

    public virtual string UserName
    {
        get { return m_entry->GetUserName(); }
        // Each setter writes to the native entry at once and then raises PropertyChanged with the
        // property name; the change lives in the entry whether or not SaveProfile is called.
        set { m_entry->SetUserName(value); raise_PropertyChanged(this, new PropertyChangedEventArgs("UserName")); }
    }

    public virtual string Password
    {
        get { return m_entry->GetPassword(); }
        set { m_entry->SetPassword(value); raise_PropertyChanged(this, new PropertyChangedEventArgs("Password")); }
    }

    public virtual string Apn
    {
        get { return m_entry->GetApn(); }
        set { m_entry->SetApn(value); raise_PropertyChanged(this, new PropertyChangedEventArgs("Apn")); }
    }

    public virtual string AtCommands
    {
        get { return m_entry->GetAtCommands(); }
        set { m_entry->SetAtCommands(value); raise_PropertyChanged(this, new PropertyChangedEventArgs("AtCommands")); }
    }
}

/// <summary>A carrier's profile: its APN and AT commands are the carrier's, the credentials the user's.</summary>
internal unsafe partial class DataModemCarrierConnectionProfile
{
    /// <summary>
    /// The user may edit the credentials but not the APN or AT commands.
    /// </summary>
    public virtual bool UserNameReadOnly { get { return false; } }
    public virtual bool PasswordReadOnly { get { return false; } }
    public virtual bool ApnReadOnly { get { return true; } }
    public virtual bool AtCommandsReadOnly { get { return true; } }

    public virtual bool IsVendorSupported(uint vendorid)
    {
        // Vendor support is the inverse of the manager's vendor blacklist, and like it throws when
        // the manager is not initialized.
        return !DataModemProfileManager.IsVendorBlacklisted(vendorid);
    }

    /// <summary>Access-point profiles serve the packet networks that use an APN.</summary>
    public virtual bool IsNetworkSupported(RadioType radioType)
    {
        // Any radio other than GPRS or UMTS, including Unknown, is reported as unsupported.
        return radioType == RadioType.GPRS || radioType == RadioType.UMTS;
    }

    /// <summary>
    /// A carrier profile supplies no user-name or password prompts and no help link.
    /// </summary>
    public virtual string PromptUserName { get { return null; } }
    public virtual string PromptPassword { get { return null; } }
    public virtual string CarrierHelpLink { get { return null; } }
}

internal unsafe partial class DataModemConnectionStatistics
{
    /// <summary>
    /// Wraps one statistics object that the connection handed out; the wrapper owns it and releases
    /// it in ReleaseNativeResources.
    /// </summary>
    internal DataModemConnectionStatistics(IRIMRasConnectionStatistics* statistics)
    {
        m_statistics = statistics;
    }

    private void ReleaseNativeResources()
    {
        if (m_statistics != null)
        {
            IRIMRasConnectionStatistics.Release(m_statistics);
            m_statistics = null;
        }
    }

    /// <summary>
    /// The counters are read from the native object at each access, not copied at construction.
    /// </summary>
    public virtual ulong BytesSent { get { return m_statistics->GetBytesSent(); } }
    public virtual ulong BytesReceived { get { return m_statistics->GetBytesReceived(); } }
    public virtual TimeSpan TimeConnected { get { return m_statistics->GetTimeConnected(); } }
}

internal partial class DataModemConnectionProfiles
{
    internal DataModemConnectionProfiles(List<IDataModemConnectionProfile> profiles)
    {
        m_listProfile = profiles;
        foreach (IDataModemConnectionProfile profile in profiles)
        {
            // Leaves m_nextUid at least one past the largest Uid in the list: with Uids 3 and 7 it
            // ends at 8 or more, so a newly numbered profile cannot reuse a listed Uid.
            m_nextUid = Math.Max(m_nextUid, profile.Uid + 1);
        }
    }
}
