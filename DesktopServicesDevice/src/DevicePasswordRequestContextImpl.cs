/*
 * Partial password-request context that holds a native transport instance pointer; this code
 * covers only its disposal. Dispose and the finalizer both reach FinalDispose, Dispose by way of
 * InternalDispose, and Dispose suppresses finalization so the release does not run a second time.
 */
#region Using Directives
using System;
using System.Runtime.InteropServices;
using Torrora.Common.Utilities;
#endregion

unsafe partial class DevicePasswordRequestContext : CalneVio.Services.Interfaces.IDevicePasswordRequestContext, IDisposable
{
    desktop_device_connection.ITransportInstance* m_transport_instance;

    #region IDisposable Members

    private void InternalDispose()
    {
        FinalDispose();
    }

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

    ~DevicePasswordRequestContext()
    {
        Dispose( false );
    }
    #endregion
}
