/*
 * Wraps a native dial-up modem connection and tears it down away from the calling thread.
 * ModemTask holds one DataModemConnection, and CreateTaskModemDisconnect gives it one operation
 * that disconnects the connection, disposes it and drops the reference, then starts the task on
 * the thread pool. DataModemConnection holds the native connection pointers, the disconnect
 * callback and two states. The internal ConnectionState is read under m_lock, while the public
 * status is set by UpdateConnectionStatus, which raises EventConnection and calls the callback on
 * Disconnected. Dispose(true) and the finalizer both end in ReleaseNativeResources.
 */
using CalneVio.Services.Device;
using CalneVio.Services.Device.DataModem;
using CalneVio.Services.Tasks;
using System;

internal class ModemTask : Task
{
    private DataModemConnection m_connection;

    public ModemTask(string name, DataModemConnection connection) : base(name)
    {
        m_connection = connection;
    }

    public void OperationModemDisconnected()
    {
        // Needs a non-null connection, because Disconnect is called before the null check below;
        // the field is cleared at the end, so running this operation a second time would throw.
        m_connection.Disconnect();
        IDisposable disposable = m_connection;
        if (disposable != null)
        {
            disposable.Dispose();
        }
        m_connection = null;
    }

    public static Task CreateTaskModemDisconnect(DataModemConnection connection)
    {
        ModemTask task = new ModemTask("ModemDisconnect", connection);
        task.AddOperation(new Operation(task.OperationModemDisconnected));
        // The task is already queued on the thread pool when it is returned.
        task.RunOnThreadPool();
        return task;
    }
}

internal unsafe partial class DataModemConnection : IDataModemConnection, IDisposable
{
    private IRIMRasConnection* m_connection;
    private TORRORARasConnectionNotifyProxy* m_notifyProxy;
    private ModemDisconnectedDelegate m_disconnectedDelegate;
    private DeviceInternal m_device;
    private object m_lock;
    private ConnectionState m_internal_state;
    private DataModemConnectionStatus m_connection_status;

    public DataModemConnection(DeviceInternal device, ModemDisconnectedDelegate modemDisconnectedDelegate)
    {
        m_connection = null;
        m_notifyProxy = null;
        m_device = device;
        m_lock = new object();
        m_disconnectedDelegate = modemDisconnectedDelegate;
        m_internal_state = ConnectionState.Disconnected;
        m_connection_status = DataModemConnectionStatus.Disconnected;
    }

    ~DataModemConnection()
    {
        Dispose(false);
    }

    private void DisposeManagedResources()
    {
        ReleaseNativeResources();
    }

    public virtual event EventHandler<ConnectionEventArgs> EventConnection;

    protected virtual void raise_EventConnection(object sender, ConnectionEventArgs e)
    {
        // Copying the delegate to a local means a subscriber removed on another thread between the
        // check and the call cannot make the invocation hit null.
        EventHandler<ConnectionEventArgs> handler = EventConnection;
        if (handler != null)
        {
            handler(sender, e);
        }
    }

    internal void UpdateConnectionStatus(DataModemConnectionStatus status, DataModemException dme)
    {
        m_connection_status = status;
        raise_EventConnection(this, new ConnectionEventArgs(status, dme));
        if (status == DataModemConnectionStatus.Disconnected)
        {
            // Event subscribers see the Disconnected status before the owner's callback runs.
            m_disconnectedDelegate();
        }
    }

    internal ConnectionState State
    {
        get
        {
            lock (m_lock)
            {
                return m_internal_state;
            }
        }
    }

    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            DisposeManagedResources();
        }
        else
        {
            ReleaseNativeResources();
        }
    }

    public void Dispose()
    {
        Dispose(true);
        // With finalization suppressed after a full dispose, the finalizer does not call
        // ReleaseNativeResources a second time.
        GC.SuppressFinalize(this);
    }

    public enum ConnectionState
    {
        Connected = 0,
        Disconnecting = 1,
        Disconnected = 2
    }
}
