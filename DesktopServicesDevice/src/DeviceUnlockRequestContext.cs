using System;

using CalneVio.Services.Interfaces;

internal partial class DeviceUnlockRequestContext : IDeviceUnlockRequestContext, IDisposable
{
    #region Destruction

    /// <summary>
    /// Unmanaged cleanup runs on both paths. The finally block suppresses finalization even if the
    /// cleanup throws.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            // must be called on the explicit Dispose() call or on a class
            // that has instantiated and doesn't need the Finalizer

        }
        else
        {
            // we can still dispose for cleanup, but the Finalizer has
            // already been executed, and the call is no longer on the
            // Dispose() or Dispose(true) calls so treat it special
        }
        try
        {
            DisposeUnmanagedResources();
        }
        finally
        {
            GC.SuppressFinalize(this);
        }
    }

    public void Dispose()
    {
        // the Dispose call is explicitly done (via interface) so
        // we are interested in flushing the resources
        Dispose(true);
        // call the GC for freeing the resource (as explicit call to Dispose
        // should have been done, this class should not have run the Finalizer
        // to mark it for GC collection on next pass).  This means save the
        // run of Garbage collection and object removal from finalizer queue
        // which is an expensive operation
        GC.SuppressFinalize(this);
    }

    #endregion // Destruction

    /// <summary>
    /// Only sets a flag. Whatever holds the context has to poll IsCancelled; nothing is
    /// interrupted.
    /// </summary>
    public virtual void Cancel()
    {
        m_isCancelled = true;
    }

    internal bool IsCancelled()
    {
        return m_isCancelled;
    }

    private unsafe desktop_device_connection.ITransportInstance* m_transport_instance;
    private bool m_isCancelled;
}
