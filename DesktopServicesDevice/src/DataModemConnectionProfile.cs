/*
 * Managed wrappers around native modem profile and statistics objects, each holding one native
 * pointer and ending both Dispose(true) and its finalizer in ReleaseNativeResources.
 * DataModemConnectionProfile exposes its entry pointer through RawEntry and raises
 * PropertyChanged. DataModemCarrierConnectionProfile passes its entry to the base constructor and
 * chains its own, empty cleanup ahead of the base Dispose. DataModemConnectionStatistics wraps a
 * statistics pointer in the same way, and each public Dispose suppresses finalization afterwards.
 */
using Microsoft.VisualC;
using CalneVio.Services.Device.DataModem;
using System;
using System.ComponentModel;

internal unsafe partial class DataModemConnectionProfile : IDataModemConnectionProfile, IDisposable
{
    protected IRIMRasConnectionEntry* m_entry;

    ~DataModemConnectionProfile()
    {
        Dispose(false);
    }

    private void DisposeManagedResources()
    {
        ReleaseNativeResources();
    }

    /// <summary>
    /// Returns the stored pointer itself, so callers share the native entry with this object
    /// instead of receiving a copy.
    /// </summary>
    internal IRIMRasConnectionEntry* RawEntry
    {
        get
        {
            return m_entry;
        }
    }

    public virtual event PropertyChangedEventHandler PropertyChanged;

    protected virtual void raise_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        PropertyChangedEventHandler handler = PropertyChanged;
        if (handler != null)
        {
            handler(sender, e);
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
        GC.SuppressFinalize(this);
    }
}

internal unsafe partial class DataModemCarrierConnectionProfile : DataModemConnectionProfile, IDataModemCarrierConnectionProfile
{
    public DataModemCarrierConnectionProfile(IRIMRasConnectionEntry* entry) : base(entry)
    {
    }

    /// <summary>
    /// Empty, so disposing this subclass depends entirely on the base class.
    /// </summary>
    private void DisposeManagedResources()
    {
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            try
            {
                DisposeManagedResources();
            }
            finally
            {
                // Runs in finally, so the base still calls ReleaseNativeResources even if this
                // class's own cleanup throws.
                base.Dispose(true);
            }
        }
        else
        {
            base.Dispose(false);
        }
    }
}

internal unsafe partial class DataModemConnectionStatistics : IDataModemConnectionStatistics, IDisposable
{
    private IRIMRasConnectionStatistics* m_statistics;

    ~DataModemConnectionStatistics()
    {
        Dispose(false);
    }

    private void DisposeManagedResources()
    {
        ReleaseNativeResources();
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
        GC.SuppressFinalize(this);
    }
}
