/*
 * Keeps a managed list of field wrappers in step with the fields of a native record container. The
 * constructor walks the native fields once and wraps each one. After that, every change goes to
 * both sides, native call first, so the list holds the native order followed by any fields
 * appended later. Lookups such as FindFields read only the managed list, and each wrapper holds a
 * raw pointer to its native field.
 */
#region Using Directives

using System.Collections;
using System.Collections.Generic;

using System.Runtime.InteropServices;
using NativeDevice;
using CalneVio.Services.Device.DatabaseAPI;
using CalneVio.Services.Logging;

#endregion

public unsafe class IDatabaseFieldContainerImpl : IDatabaseFieldContainer
{
    private DatabaseRecordFieldContainer* m_container;
    private List<IDatabaseRecordField> m_fields;

    #region Constructors
    public IDatabaseFieldContainerImpl( DatabaseRecordFieldContainer* container )
    {
        this.m_container = container;
        this.m_fields = new List<IDatabaseRecordField>();
        
        // 0xFF is passed as the filter to both FirstField and NextField, and NextField is given
        // the container rather than the previous field.
        DatabaseRecordField* field = Utilities.FirstField( container, 0xFF );

        while ( field != null )
        {
            addField( field );
            field = Utilities.NextField( container, 0xFF );
        }
    }

    /// <summary>
    /// With this constructor both members are null: Fields returns null, and FindFields, FindField
    /// and GetEnumerator throw on the null list.
    /// </summary>
    public IDatabaseFieldContainerImpl()
    {
        this.m_container = null;
        this.m_fields = null;
    }
    #endregion

    #region IDatabaseFieldContainer
    public List<IDatabaseRecordField> Fields
    {
        get
        {
            return this.m_fields;
        }
    }

    [return: MarshalAs( UnmanagedType.U1 )]
    public bool RemoveField(IDatabaseRecordField input)
    {
        // The cast throws for fields not created by this class. The managed list changes only when
        // the native removal reports success, so after a failed removal the list is as it was.
        IDatabaseRecordFieldImpl iField = null;
        iField = (IDatabaseRecordFieldImpl)input;

        bool result = Utilities.RemoveField( this.m_container, iField.rawField() );
        if ( !result )
        {
            return false;
        }

        this.m_fields.Remove( input );
        return true;
    }

    /// <summary>
    /// Matches the tag without its high (mirror) bit; mirrored fields are included only on request.
    /// </summary>
    public List<IDatabaseRecordField> FindFields( FieldTag filter, bool includeMirroredFields )
    {
        List<IDatabaseRecordField> found = new List<IDatabaseRecordField>();

        foreach ( IDatabaseRecordField field in this.m_fields )
        {
            // Only the low seven bits are compared. Example with filter 0x05: a field tagged 0x05
            // always matches, while 0x85 matches only when includeMirroredFields is true.
            byte tag = field.Tag.GetValueAsByte();
            if ( ( tag & 0x7F ) == ( filter.GetValueAsByte() & 0x7F ) && ( includeMirroredFields || ( tag & 0x80 ) == 0 ) )
            {
                found.Add( field );
            }
        }
        return found;
    }

    public IDatabaseRecordField FindField( FieldTag tag, bool includeMirroredField )
    {
        List<IDatabaseRecordField> found = FindFields( tag, includeMirroredField );
        // Returns the first match in list order, or null when nothing matches.
        return found.Count > 0 ? found[0] : null;
    }

    public IDatabaseRecordField AddField( FieldTag tag, byte[] data )
    {
        // Wraps the native field that Utilities.AddField returns and appends the wrapper to the
        // list.
        return addField( Utilities.AddField( this.m_container, tag.GetValueAsByte(), data ) );
    }

    public IDatabaseRecordField AddFieldCopy( IDatabaseRecordField input )
    {
        // Copies the tag and the bytes, so the source field may belong to a different container.
        return AddField( input.Tag, input.Data );
    }

    /// <summary>
    /// Clears the native fields first and then drops every wrapper.
    /// </summary>
    public void Clear()
    {
        Utilities.ClearFields( this.m_container );
        this.m_fields.Clear();
    }

    #region IEnumerable<T> Members

    public IEnumerator<IDatabaseRecordField> GetEnumerator()
    {
         return this.m_fields.GetEnumerator();
    }

    #endregion

    #region IEnumerable Members
    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
    #endregion
    #endregion

    #region Private
    private IDatabaseRecordField addField( DatabaseRecordField* field )
    {
        IDatabaseRecordFieldImpl tempField = null;

        tempField = new IDatabaseRecordFieldImpl( field );
        this.m_fields.Add( tempField );

        return tempField;
    }

    /// <summary>
    /// Linear search that maps a native pointer back to its wrapper by identity; returns null when
    /// no wrapper holds that pointer.
    /// </summary>
    private IDatabaseRecordField findField( DatabaseRecordField* field )
    {
        IDatabaseRecordFieldImpl currentField = null;

        foreach ( IDatabaseRecordField Item in this.m_fields )
        {
            currentField = (IDatabaseRecordFieldImpl)Item;
            if ( currentField.rawField() == field )
            {
                return currentField;
            }
        }
        return null;
    }
    #endregion
}
