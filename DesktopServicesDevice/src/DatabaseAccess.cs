/*
 * Database service for one device, declared as a partial class. The native access pointer and
 * notify proxy start out null at construction. Both list properties delegate to
 * getDatabaseInformationList and differ only in the flag that selects multi-source databases.
 * handleSummary is the managed end of a per-summary callback: it wraps the native SUMMARY and
 * hands it to m_delegateSummary. Disposal from either path ends in FinalDispose.
 */
#region Using Directives
using CalneVio.Services.Device;
using CalneVio.Services.Device.DatabaseAPI;

using NativeDevice;
using System.Runtime.InteropServices;

using Torrora.Common.Utilities;
using System;
using CalneVio.Services.Interfaces;


#endregion

unsafe partial class DatabaseAccess : InternalDeviceServiceValidator, IDatabaseService, IDisposable
{
    private IDeviceDatabaseAccess* m_databaseAccess;
    private DeviceDatabaseAccessNotifyProxy* m_proxy;
    /// <summary>
    /// Receivers for wrapped records and summaries; handleSummary calls m_delegateSummary with no
    /// null check, so it has to be set before any summary arrives.
    /// </summary>
    private HandleRecordDelegate m_delegateRecord;
    private HandleSummaryDelegate m_delegateSummary;
    private DeviceInternal m_device;

    #region Constructors

    public DatabaseAccess( IDeviceServiceValidator serviceValidator, DeviceInternal device )
        : base( serviceValidator )
    {
        m_databaseAccess = null;
        m_proxy = null;
        m_device = device;
    }

    private void InternalDispose()
    {
        FinalDispose();
    }

    #endregion

    #region IDatabaseService
    public IDatabaseInformationList DatabaseInformation
    {
        get
        {
            return getDatabaseInformationList(false);
        }
    }

    public IDatabaseInformationList MultiSourceDatabaseInformation
    {
        get
        {
            return getDatabaseInformationList(true);
        }
    }

    #endregion

    #region Internal Methods
    /// <summary>
    /// The result goes back to the native caller as a single byte (U1), and its value is whatever
    /// the delegate returns; param is not used.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal bool handleSummary( SUMMARY* summary, void* param )
    {
        // IDatabaseSummaryImpl copies every value out of the native SUMMARY in its constructor, so
        // the delegate may keep this object after the callback returns.
        IDatabaseSummary tempSumm = new IDatabaseSummaryImpl(summary);
        return this.m_delegateSummary(tempSumm );
    }
    #endregion


    #region IDisposable Members

    /// <summary>
    /// Either branch ends in FinalDispose; true only adds the step through InternalDispose.
    /// </summary>
    protected virtual void Dispose( [MarshalAs( UnmanagedType.U1 )] Boolean finalDispose )
    {
        if ( finalDispose )
        {
            InternalDispose();
        }
        else
        {
            FinalDispose();
        }
    }

    public void Dispose()
    {
        Dispose( true );
        GC.SuppressFinalize( this );
    }

    ~DatabaseAccess()
    {
        Dispose( false );
    }

    #endregion
}
