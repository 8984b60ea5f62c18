/*
 * Thin wrapper over one native record field. Every property reads the field anew through Module1
 * or Utilities, and SetData and Clear write straight to it. Nothing is cached, so a change made
 * through another wrapper of the same field shows at once. Tag is rebuilt from the field's flags
 * byte on each read, and HighBitSet reports the native mark separately.
 */
#region Using Directives
using System;
using NativeDevice;
using CalneVio.Services.Device.DatabaseAPI;
using System.Runtime.InteropServices;
using CalneVio.Services.Logging;
using CalneVio.Services.Tasks;

#endregion

unsafe class IDatabaseRecordFieldImpl : IDatabaseRecordField
{
    private DatabaseRecordField* m_field;

    #region Constructors
    internal IDatabaseRecordFieldImpl( DatabaseRecordField* field )
    {
        this.m_field = field;
    }
    #endregion

    #region IDatabaseRecordField Members
    public Int32 Length
    {
        get
        {
            return Module1.GetRecordFieldLength( this.m_field );
        }
    }

    public FieldTag Tag
    {
        get
        {
            return new FieldTag( Module1.GetRecordFieldFlags( this.m_field ) );
        }
    }

    public Boolean HighBitSet
    {
        [return: MarshalAs( UnmanagedType.U1 )]
        get
        {
            return Module1.IsRecordFieldMarked( this.m_field );
        }
    }

    public Byte[] Data
    {
        get
        {
            return Utilities.GetFieldData( this.m_field );
        }
    }

    public void SetData( FieldTag tag, Byte[] data )
    {
        Utilities.SetField( this.m_field, tag.GetValueAsByte(), data );
    }

    public void Clear()
    {
        Utilities.ClearField( this.m_field );
    }
    #endregion

    /// <summary>
    /// Gives the container the raw pointer for native calls and for matching wrappers to fields.
    /// </summary>
    internal DatabaseRecordField* rawField()
    {
        return this.m_field;
    }
}
