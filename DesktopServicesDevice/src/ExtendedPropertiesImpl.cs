/*
 * Holds two encryption states passed at construction, one named for the device and one for the
 * media. Disposal releases nothing: InternalDispose is empty, so Dispose amounts to suppressing
 * finalization.
 */
using System;
using CalneVio.Services.Interfaces;
using CalneVio.Services.Device;
using CalneVio.Services.Device.FileSystem;
using System.Runtime.InteropServices;
using CalneVio.Services.Logging;

using NativeDevice;

partial class ExtendedPropertiesImpl : IExtendedProperties, IDisposable
{
    EncryptionState m_encryptionMode;
    EncryptionState m_mediaEncryptionMode;

    public ExtendedPropertiesImpl(EncryptionState encryptionMode, EncryptionState mediaEncryptionMode)
    {
        m_encryptionMode = encryptionMode;
        m_mediaEncryptionMode = mediaEncryptionMode;
    }

    #region IDisposable Members
    protected virtual void Dispose( [MarshalAs( UnmanagedType.U1 )] Boolean finalDispose )
    {
        if ( finalDispose )
        {
            InternalDispose();
        }
    }

    public void Dispose()
    {
        Dispose( true );
        GC.SuppressFinalize( this );
    }

    private void InternalDispose()
    {
        
    }
    #endregion
}
