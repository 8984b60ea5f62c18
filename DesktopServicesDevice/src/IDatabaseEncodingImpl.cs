/*
 * Managed owner of a native encoding_tag. Values are added through AddEncoding, two encodings are
 * compared natively, and the tag is released on Dispose or finalization. releaseEncoding nulls the
 * pointer after Shutdown, so a second Dispose, or a finalizer run after Dispose, finds null and
 * does nothing.
 */
#region Using Directives
using System;
using System.Runtime.InteropServices;
using CalneVio.Services.Device.DatabaseAPI;
using NativeDevice;
using CalneVio.Services.Logging;
#endregion

public unsafe class IDatabaseEncodingImpl : IDatabaseEncoding, IDisposable
{
    private encoding_tag* m_encoding;

    /// <summary>
    /// Takes ownership of the native encoding tag.
    /// </summary>
    internal IDatabaseEncodingImpl( encoding_tag* encoding )
    {
        this.m_encoding = encoding;
    }

    /// <summary>
    /// The enum is narrowed to a byte, so only its low eight bits reach the native tag.
    /// </summary>
    public void AddEncoding( DatabaseEncodingType encoding )
    {
        encoding_tag.Add( this.m_encoding, (byte)encoding );
    }
    
    #region Privates
    private void releaseEncoding()
    {
        if ( this.m_encoding != null )
        {
            Utilities.Shutdown( this.m_encoding );

            this.m_encoding = null;
        }
    }
    #endregion

    #region Public
    #region IDatabaseEncoding Members
    [return: MarshalAs( UnmanagedType.U1 )]
    public bool IsCompatible( IDatabaseEncoding encoding )
    {
        // The direct cast throws InvalidCastException for any other IDatabaseEncoding
        // implementation, and a null argument throws when rawEncoding is called on it. The
        // comparison uses EncodingBytesEqual, not the EncodingTagEquals that Equals uses.
        IDatabaseEncodingImpl tempEncoding = null;

		tempEncoding = ( IDatabaseEncodingImpl )encoding;

        return Module1.EncodingBytesEqual( this.m_encoding, tempEncoding.rawEncoding() );
    }
    #endregion
	
    [return: MarshalAs( UnmanagedType.U1 )]
    public override bool Equals(object obj)
    {
		if ( obj == null )
		{
			return false; 
		}
		
        IDatabaseEncodingImpl tempEncoding = null;
		// The as cast turns any other type into null, so Equals returns false instead of throwing.
		tempEncoding = obj as IDatabaseEncodingImpl;
        
        if ( tempEncoding == null )
		{
			return false;
		}
		
        #region Native Implementation
        return Module1.EncodingTagEquals( this.m_encoding, tempEncoding.rawEncoding() );
        #endregion
        
    }
    #endregion

    /// <summary>
    /// Hands out the owned pointer without giving up ownership; it is null once the encoding has
    /// been released.
    /// </summary>
    public encoding_tag* rawEncoding()
    {
        return this.m_encoding;
    }

    #region IDisposable Members

    /// <summary>
    /// Both branches do the same thing, so explicit disposal and finalization release the tag
    /// identically.
    /// </summary>
    protected virtual void Dispose( [MarshalAs( UnmanagedType.U1 )] Boolean finalDispose )
    {
        if ( finalDispose )
        {
            releaseEncoding();
        }
        else
        {
            releaseEncoding();
        }
    }

    public void Dispose()
    {
        Dispose( true );
        GC.SuppressFinalize( this );
    }

    ~IDatabaseEncodingImpl()
    {
        Dispose( false );
    }
    #endregion
}
