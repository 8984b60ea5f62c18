/*
 * Wraps one native DatabaseInfo block that describes a device database. The constructor passes the
 * same block to IDatabaseFieldContainerImpl as a field container, so the base class lists its
 * fields, and it copies the name, handle, version, size and record count out of fixed byte
 * offsets. Those five values are a snapshot taken once. ReadOnly and IsDefault instead query the
 * block on every access, and the ReadOnly and Flags setters write back to it. ServiceName and
 * ServiceMCID look up fields by tag through getProperty, and each chooses how the bytes are turned
 * into text.
 */
#region Using Directives
using System;
using CalneVio.Services.Device.DatabaseAPI;
using NativeDevice;
using System.Runtime.InteropServices;
using CalneVio.Services.Logging;
#endregion

unsafe partial class DatabaseInformation : IDatabaseFieldContainerImpl, IDatabaseInformation, IDisposable
{
    /// <summary>
    /// The block has to stay valid for as long as this object is used, because ReadOnly, IsDefault
    /// and Flags reach through it on every call.
    /// </summary>
    private DatabaseInfo* m_information;
    private String m_name;
    private DatabaseHandle m_handle;
    private DatabaseVersion m_version;
    private Int32 m_size;
    private Int32 m_numberOfRecords;

    #region Constructors 
    public DatabaseInformation(DatabaseInfo* information)
        : base((DatabaseRecordFieldContainer*)information)
    {
        this.m_information = information;
        // The name is a zero-terminated 8-bit string starting at byte 32; String(sbyte*) reads up
        // to the first zero byte and decodes it with the system default code page.
        this.m_name = new string( (SByte*) this.m_information + 32 );
        // Layout read here and below: a UInt16 handle at byte 20, a one-byte version at 22, an
        // Int32 size at 24 and an Int32 record count at 28.
        this.m_handle = new DatabaseHandle( *( (UInt16*) ( (Byte*) this.m_information + 20 ) ) );
        this.m_version = new DatabaseVersion( *( (Byte*) ( (Byte*) this.m_information + 22 ) ) );
        this.m_size = *( (Int32*) ( (Byte*) this.m_information + 24 ) );
        this.m_numberOfRecords = *( (Int32*) ( (Byte*) this.m_information + 28 ) );
    }
    #endregion

    private void InternalDispose()
    {
        FinalDispose();
    }

    #region IDatabaseInformation Members

    public String Name
    {
        get
        {
            return this.m_name;
        }
    }

    public DatabaseHandle Handle
    {
        get
        {
            return this.m_handle;
        }
    }

    public DatabaseVersion Version
    {
        get
        {
            return this.m_version;
        }
    }

    public Int32 Size
    {
        get
        {
            return this.m_size;
        }
    }

    public Int32 NumberOfRecords
    {
        get
        {
            return this.m_numberOfRecords;
        }
    }

    public Boolean ReadOnly
    {
        [return: MarshalAs( UnmanagedType.U1 )]
        get
        {
            return Utilities.GetReadOnlyProp( this.m_information );
        }

        [param: MarshalAs( UnmanagedType.U1 )]
        set
        {
            Utilities.SetReadOnlyProp( this.m_information, value );
        }
    }

    public Boolean IsDefault
    {
        [return: MarshalAs( UnmanagedType.U1 )]
        get
        {
            return Utilities.GetIsDefaultProp( this.m_information );
        }
    }

    /// <summary>
    /// Write-only: there is no getter, and each value goes straight into the native block.
    /// </summary>
    public UInt16 Flags
    {
        set
        {
            Utilities.SetFlagsProp( this.m_information, value );
        }
    }

    public String ServiceName
    {
        get
        {
            String value = null;
            // Tag 2 is read as Latin-1 text through the two-argument getProperty; the property
            // returns null when getProperty reports false.
            FieldTag tag = new FieldTag( (Byte)2 );

            if (getProperty(tag, ref value))
            {
                return value;
            }

            return null;
        }
    }

    public String ServiceMCID
    {
        get
        {
            String value = null;
            FieldTag tag = new FieldTag( (Byte)3 );

            // Unlike ServiceName, tag 3 is read with the Binary value type.
            if (getProperty(tag, ref value, ePropertyValueType.Binary ))
            {
                return value;
            }

            return null;
        }
    }
    #endregion

    #region Private
    /// <summary>
    /// Supplies Latin1 as the default value type for the overload that takes the type explicitly.
    /// </summary>
    [return: MarshalAs( UnmanagedType.U1 )]
    private bool getProperty(FieldTag tag, ref string value)
    {
        return getProperty(tag, ref value, ePropertyValueType.Latin1);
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

    ~DatabaseInformation()
    {
        Dispose( false );
    }
    #endregion

    private enum ePropertyValueType : int
    {
        Binary = 0,
        Latin1 = 1,
        Utf8 = 2
    }
}
