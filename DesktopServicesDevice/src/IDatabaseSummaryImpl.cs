/*
 * Plain holder for one database record summary. The pointer constructor copies each value out of a
 * native SUMMARY at fixed offsets, so the object stays usable after that memory goes away. The
 * parameterless constructor leaves every property at its default for callers to fill.
 */
#region Using Directives
using System;
using System.Runtime.InteropServices;
using CalneVio.Services.Logging;
using CalneVio.Services.Device.DatabaseAPI;
using NativeDevice;
#endregion

unsafe class IDatabaseSummaryImpl : IDatabaseSummary
{
    private RecordHandle m_handle;
    private DatabaseVersion m_version;
    private UniqueId m_uid;
    private Boolean m_dirty;
    private UInt32 m_state;

    #region Constructors
    public unsafe IDatabaseSummaryImpl(SUMMARY* summary)
    {
        // Layout read: a version byte at offset 0, a UInt16 handle at 2, a UInt32 id at 4, a dirty
        // byte at 8 and an Int32 state at 12.
        this.Handle = new RecordHandle(*(UInt16*)((Byte*)summary + 2));
        this.Version = new DatabaseVersion(*((Byte*)(summary + 0)));
        this.Uid = new UniqueId(*(((UInt32*)((Byte*)summary + 4))));
        // Any nonzero byte counts as dirty, so 0x01 and 0xFF both give true.
        this.Dirty = *(Byte*)((Byte*)summary + 8) == 0 ? false : true;
        // Read as Int32 and reinterpreted as unsigned; in the default unchecked context -1 becomes
        // 4294967295.
        this.State = (UInt32)(*(Int32*)((Byte*)summary + 12));
    }

    public IDatabaseSummaryImpl() { }
    #endregion

    #region IDatabaseSummary Members

    public RecordHandle Handle
    {
        get
        {
            return this.m_handle;
        }
        set
        {
            this.m_handle = value;
        }
    }

    public DatabaseVersion Version
    {
        get
        {
            return this.m_version;
        }
        set
        {
            this.m_version = value;
        }
    }

    public UniqueId Uid
    {
        get
        {
            return this.m_uid;
        }
        set
        {
            this.m_uid = value;
        }
    }

    public Boolean Dirty
    {
        [return: MarshalAs( UnmanagedType.U1 )]
        get
        {
            return this.m_dirty;
        }

        [param: MarshalAs( UnmanagedType.U1 )]
        set
        {
            this.m_dirty = value;
        }
    }

    public UInt32 State
    {
        get
        {
            return this.m_state;
        }
        set
        {
            this.m_state = value;
        }
    }
    #endregion
}
