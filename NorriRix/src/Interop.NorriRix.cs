namespace NorriRix
{

    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    ///  This interface can retrieve the number of errors, warnings, record id 
    ///  that caused the warning or error and the string message in a transaction.
    /// </summary>
    [TypeLibTypeAttribute(((short)(4160)))]
    [GuidAttribute("C0FD93A1-36D6-4EB9-A619-E7D2FB8E8913")]
    [ComImport()]
    public interface IRErrorInformation
    {
        /// <summary>
        ///  Allows you to get the error count during the replication.
        /// </summary>
        [DispIdAttribute(3)]
        int get_ErrorCount([In()] int nAppId);
        /// <summary>
        ///  Allows you to get the number of warning count among the records.
        /// </summary>
        [DispIdAttribute(4)]
        int get_WarningCount([In()] int nAppId);
        /// <summary>
        ///  Allows you to retrieve the record id that caused the error. The record
        ///  id is an unique identification number and synchronizer constructs using this id.
        ///  All the changes for the same record are identified using this id. 
        ///  This id is used while comparing the records in the slave system to identify each record
        /// </summary>
        [DispIdAttribute(5)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string get_RecordId([In()] int nAppId, [In()] int nIndex);
        /// <summary>
        /// Index-based lookup limited to records that raised an error. nIndex is expected to lie
        /// below get_ErrorCount for the same nAppId.
        /// </summary>
        [DispIdAttribute(6)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string get_ErrorRecordId([In()] int nAppId, [In()] int nIndex);
        /// <summary>
        /// Counterpart of get_ErrorRecordId for warnings; nIndex is bounded by get_WarningCount for
        /// the same nAppId.
        /// </summary>
        [DispIdAttribute(7)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string get_WarningRecordId([In()] int nAppId, [In()] int nIndex);
        /// <summary>
        /// Keyed by record id rather than index, so the id usually comes from one of the RecordId
        /// getters above.
        /// </summary>
        [DispIdAttribute(8)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string get_ErrorString([In()] int nAppId, [In(), MarshalAs(UnmanagedType.BStr)] string bstrRecId);
        /// <summary>
        /// Same DispId as get_ErrorString because the two methods form the get/put pair of one COM
        /// property, keyed by app id and record id. Keep both ids equal, or late-bound callers will
        /// reach only one side.
        /// </summary>
        [DispIdAttribute(8)]
        void set_ErrorString([In()] int nAppId, [In(), MarshalAs(UnmanagedType.BStr)] string bstrRecId, [In(), MarshalAs(UnmanagedType.BStr)] string pVal);
        /// <summary>
        /// The action is an int code stored per app id and record id.
        /// </summary>
        [DispIdAttribute(9)]
        int get_ErrorAction([In()] int nAppId, [In(), MarshalAs(UnmanagedType.BStr)] string bstrRecId);
        /// <summary>
        /// Put half of the ErrorAction property; it shares DispId 9 with get_ErrorAction for the
        /// same reason as the ErrorString pair.
        /// </summary>
        [DispIdAttribute(9)]
        void set_ErrorAction([In()] int nAppId, [In(), MarshalAs(UnmanagedType.BStr)] string bstrRecId, [In()] int pVal);
        /// <summary>
        /// Read-only: there is no put member for this DispId, and the type is set when an entry is
        /// created through Add.
        /// </summary>
        [DispIdAttribute(10)]
        int get_ErrorType([In()] int nAppId, [In(), MarshalAs(UnmanagedType.BStr)] string bstrRecId);
        /// <summary>
        /// pVal is passed by ref, so the BSTR moves in both directions: the caller hands in a
        /// string and reads the formatted record back from the same variable. Pass an initialized
        /// string, since a ref argument must be definitely assigned before the call.
        /// </summary>
        [DispIdAttribute(11)]
        void GetRecordAsString([In()] int nAppId, [In()] int nContractId, [In(), MarshalAs(UnmanagedType.BStr)] string bstrRecId, [In()] int nRecStatus, [In(), MarshalAs(UnmanagedType.BStr)] string bstrLinePrefix, [MarshalAs(UnmanagedType.BStr)] ref string pVal);
        /// <summary>
        /// Reports the most recent failure of this object itself rather than a per-record entry.
        /// </summary>
        [DispIdAttribute(12)]
        int GetLastErrorCode();
        /// <summary>
        /// Message text that goes with GetLastErrorCode.
        /// </summary>
        [DispIdAttribute(13)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetLastErrorMsg();
        /// <summary>
        /// Adds one error or warning entry for a record. nErrType and nErrAction are the int codes
        /// later returned by get_ErrorType and get_ErrorAction.
        /// </summary>
        [DispIdAttribute(14)]
        void Add([In()] int nAppId, [In()] int nErrType, [In()] int nErrAction, [In(), MarshalAs(UnmanagedType.BStr)] string bstrRecId, [In(), MarshalAs(UnmanagedType.BStr)] string bstrDescription);
        /// <summary>
        /// Clears the entries for one app id only; Clear below takes no app id.
        /// </summary>
        [DispIdAttribute(15)]
        void ClearErrors([In()] int nAppId);
        /// <summary>
        /// Takes no app id, unlike ClearErrors.
        /// </summary>
        [DispIdAttribute(16)]
        void Clear();
        /// <summary>
        /// Resets the flags read by IsNew for one app id; ClearAllNewFlags does the same without an
        /// app id.
        /// </summary>
        [DispIdAttribute(17)]
        void ClearNewFlags([In()] int nAppId);
        /// <summary>
        /// Takes no app id, unlike ClearNewFlags.
        /// </summary>
        [DispIdAttribute(18)]
        void ClearAllNewFlags();
        /// <summary>
        /// Returns an int flag rather than a bool.
        /// </summary>
        [DispIdAttribute(19)]
        int IsNew([In()] int nAppId, [In(), MarshalAs(UnmanagedType.BStr)] string bstrRecId);
        /// <summary>
        /// Takes both an app id and a record id and returns an app id as an int.
        /// </summary>
        [DispIdAttribute(20)]
        int GetRecordAppId([In()] int nAppId, [In(), MarshalAs(UnmanagedType.BStr)] string bstrRecId);
    }

    /// <summary>
    /// Flag 4160 marks this as a dual, dispatchable interface. Callers bound through the vtable
    /// rely on the declaration order of the members. Late-bound callers rely on the DispIds. Keep
    /// both the order and the ids as they are.
    /// </summary>
    [TypeLibTypeAttribute(((short)(4160)))]
    [GuidAttribute("33BDFB42-B037-49E1-B8BB-2B20756FE5EC")]
    [ComImport()]
    public partial interface IRField
    {
        /// <summary>
        /// ReloadFields is an int flag, not a bool, so the native side receives a plain 32-bit
        /// value.
        /// </summary>
        [DispIdAttribute(6)]
        void Save([In()] int ReloadFields);
    }

    /// <summary>
    /// This object contains information about linked and unlinked fields.
    /// </summary>
    [TypeLibTypeAttribute(((short)(4160)))]
    [GuidAttribute("C91A07A1-A8A1-4D8E-BF4F-8465133C7743")]
    [ComImport()]
    public interface IRFieldMapping
    {

        /// <summary>
        /// Returns an int flag for the given source and destination field ids. LinkIsValid below
        /// takes the same pair of ids.
        /// </summary>
        [DispIdAttribute(1)]
        int FieldsAreLinked([In(), MarshalAs(UnmanagedType.BStr)] string bsSrcFieldId, [In(), MarshalAs(UnmanagedType.BStr)] string bsDstFieldId);

        /// <summary>
        /// Allows you to find whether a particular fields can be linked to the 
        /// transaction.
        /// </summary>
        [DispIdAttribute(2)]
        int LinkIsValid([In(), MarshalAs(UnmanagedType.BStr)] string bsSrcFieldId, [In(), MarshalAs(UnmanagedType.BStr)] string bsDstFieldId);

        /// <summary>
        ///  Gets the number of fields that can be used as the source for 
        ///  a transaction.
        /// </summary>
        [DispIdAttribute(3)]
        int GetSrcFieldCount();

        /// <summary>
        ///  Gets the number of fields that can be used to build the transaction.
        /// </summary>
        [DispIdAttribute(4)]
        int GetDstFieldCount();

        /// <summary>
        ///  Gets the source fields of the mapping object.
        /// </summary>
        [DispIdAttribute(5)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Fields GetSrcFields();

        /// <summary>
        /// Gets the set of materialized fields that could be emitted in the 
        /// transaction
        /// </summary>
        [DispIdAttribute(6)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Fields GetDstFields();

        /// <summary>
        /// Allows you to retrieve the order of the linked fields in this collection. 
        /// This gives the information about the actual physical position of the 
        /// field in the source back-end system.
        /// </summary>
        [DispIdAttribute(7)]
        int GetSrcFieldPosition([In()] int nIndex);

        /// <summary>
        /// Allows you to retrieve the order of the linked fields in this collection. 
        /// This gives the information about the actual physical position of the field 
        /// in the transaction element.
        /// </summary>
        [DispIdAttribute(8)]
        int GetDstFieldPosition([In()] int nIndex);

        /// <summary>
        /// Allows you to get the number of destination fields that are linked with 
        /// the source field. Source field could be link to multiple destination
        /// field.
        /// </summary>
        [DispIdAttribute(9)]
        int GetSrcLinkCount([In(), MarshalAs(UnmanagedType.BStr)] string bsSrcFieldId);

        /// <summary>
        /// Allows you to get the number of source fields that are linked with 
        /// the destination field. Destination field could be link to multiple source
        /// field.
        /// </summary>
        [DispIdAttribute(10)]
        int GetDstLinkCount([In(), MarshalAs(UnmanagedType.BStr)] string bsDstFieldId);

        /// <summary>
        /// Allows you to retrieve all the destination fields that are linked to the given source
        /// field.
        /// </summary>
        [DispIdAttribute(11)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Fields GetSrcLinkedFields([In(), MarshalAs(UnmanagedType.BStr)] string bsSrcFieldId);

        /// <summary>
        /// Allows you to retrieve all the source fields that are linked to the given destination
        /// field.
        /// </summary>
        [DispIdAttribute(12)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Fields GetDstLinkedFields([In(), MarshalAs(UnmanagedType.BStr)] string bsDstFieldId);

        /// <summary>
        /// Allows you to retrieve the position of the field in the collection.
        /// NOTE - This is will allow you to relate this information with the fetched 
        /// row returned by the get data function on this obeject.
        /// </summary>
        [DispIdAttribute(13)]
        int GetSrcFieldIdxForFieldId([In(), MarshalAs(UnmanagedType.BStr)] string bsSrcFieldId);

        /// <summary>
        /// Allows you to retrieve the position of the field in the collection.
        /// NOTE - This is will allow you to relate this information with the fetched 
        /// row returned by the get data function on this obeject.
        /// </summary>
        [DispIdAttribute(14)]
        int GetDstFieldIdxForFieldId([In(), MarshalAs(UnmanagedType.BStr)] string bsDstFieldId);

        /// <summary>
        /// Allows you to retrieve the ordinal position of this 
        /// field in the transaction. This could be used to reorder the fields
        /// in the transaction.
        /// </summary>
        [DispIdAttribute(15)]
        int GetLinkOrder([In(), MarshalAs(UnmanagedType.BStr)] string bsSrcFieldId, [In(), MarshalAs(UnmanagedType.BStr)] string bsDstFieldId);

        /// <summary>
        /// Allows you to set the ordinal position of this 
        /// field in the transaction. This could be used to reorder the fields
        /// in the transaction.
        /// </summary>
        [DispIdAttribute(16)]
        void SetLinkOrder([In(), MarshalAs(UnmanagedType.BStr)] string bsSrcFieldId, [In(), MarshalAs(UnmanagedType.BStr)] string bsDstFieldId, [In()] int nVal);

        /// <summary>
        /// Allows you to retrieve the separator character that will be used when
        /// concatenating the string representation of more than one source value
        /// to be inserted in the transaction.
        /// </summary>
        [DispIdAttribute(17)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetSeparator([In(), MarshalAs(UnmanagedType.BStr)] string bsSrcFieldId, [In(), MarshalAs(UnmanagedType.BStr)] string bsDstFieldId);

        /// <summary>
        ///  Allows you to set the character that will be used to separate the string
        ///  interpretations of the numerous source value in the destination system.
        /// </summary>
        [DispIdAttribute(18)]
        void SetSeparator([In(), MarshalAs(UnmanagedType.BStr)] string bsSrcFieldId, [In(), MarshalAs(UnmanagedType.BStr)] string bsDstFieldId, [In(), MarshalAs(UnmanagedType.BStr)] string bsVal);

        /// <summary>
        ///  Allows you to linke the source and destination field.
        /// </summary>
        [DispIdAttribute(19)]
        void CreateLink([In(), MarshalAs(UnmanagedType.BStr)] string bsSrcFieldId, [In(), MarshalAs(UnmanagedType.BStr)] string bsDstFieldId);

        /// <summary>
        ///  Allows you to unlink the source and destination field.
        /// </summary>
        [DispIdAttribute(20)]
        void RemoveLink([In(), MarshalAs(UnmanagedType.BStr)] string bsSrcFieldId, [In(), MarshalAs(UnmanagedType.BStr)] string bsDstFieldId);

        /// <summary>
        ///  Removes all the linked fields.
        /// </summary>
        [DispIdAttribute(21)]
        void RemoveAllLinks();

        /// <summary>
        /// Allows you to load the default field mapping.
        /// </summary>
        [DispIdAttribute(22)]
        void LoadDefaultMapping();

        /// <summary>
        /// Allows you to restore the current mapping, dropping changes made since.
        /// </summary>
        [DispIdAttribute(23)]
        void RestoreCurrentMapping();

        /// <summary>
        /// Allows you to arrange the order of fields beeb linked in the destination system.
        /// </summary>
        [DispIdAttribute(24)]
        void ArrangeLinks();

        /// <summary>
        /// Allows you to load the field data from the source and destination.
        /// NOTE - This is mandatory to walk through the source series of records 
        /// or destination series of records using the nav methids.
        /// </summary>
        [DispIdAttribute(25)]
        void LoadFieldData();

        /// <summary>
        /// Allows you to go the first record in the source.
        /// </summary>
        [DispIdAttribute(26)]
        int MoveFirstSrcRecord();

        /// <summary>
        /// Allows you to go the first record in the destination.
        /// </summary>
        [DispIdAttribute(27)]
        int MoveFirstDstRecord();


        /// <summary>
        /// Moves to the next source record. Returns MappingResultsMoveNext if there is one else 
        /// returns MappingResultsEof if the movement is beyond the records bound.
        /// </summary>
        [DispIdAttribute(28)]
        int MoveNextSrcRecord();

        /// <summary>
        ///  Moves to the next destination record. Returns MappingResultsMoveNext if there is one else 
        ///  returns MappingResultsEof if the movement is beyond the records bound.
        /// </summary>
        [DispIdAttribute(29)]
        int MoveNextDstRecord();

        /// <summary>
        ///  Allows you to get the source field value  for the ID.
        /// </summary>
        [DispIdAttribute(30)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetSrcFieldValue([In(), MarshalAs(UnmanagedType.BStr)] string bsSrcFieldId);

        /// <summary>
        /// Allows you to get the destination field value for the ID.
        /// </summary>
        [DispIdAttribute(31)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetDstFieldValue([In(), MarshalAs(UnmanagedType.BStr)] string bsDstFieldId);

        /// <summary>
        /// Allows you to get the source transformation design display name.
        /// </summary>
        [DispIdAttribute(32)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetSrcTransAppDisplayName();

        /// <summary>
        /// Allows you to get the destination transformation design display name.
        /// </summary>
        [DispIdAttribute(33)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetDstTransAppDisplayName();

        /// <summary>
        /// Allows you to get the source transformation id.
        /// </summary>
        [DispIdAttribute(34)]
        int GetSrcTransAppId();

        /// <summary>
        /// Allows you to get the destination transformation id.
        /// </summary>
        [DispIdAttribute(35)]
        int GetDstTransAppId();

        /// <summary>
        /// Allows you to save the field mapping.
        /// </summary>
        [DispIdAttribute(36)]
        int SaveMapping();
    }

    /// <summary>
    ///  This object gives access to the fields of a collection.
    /// </summary>
    [TypeLibTypeAttribute(((short)(4160)))]
    [GuidAttribute("B144FF21-0F15-4D38-B09A-27058D76723A")]
    [ComImport()]
    public partial interface IRFields
    {

        /// <summary>
        /// Allows you to retrieve a field corresponding to the field id.
        /// </summary>
        [DispIdAttribute(3)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Field get_Field([In(), MarshalAs(UnmanagedType.BStr)] string FieldId);
    }

    /// <summary>
    ///  Fields in the transaction could be filtered using this object. The object
    ///  also allows you to retrieve extended and custom fields.
    /// </summary>
    [TypeLibTypeAttribute(((short)(4160)))]
    [GuidAttribute("2A058258-B462-485A-A2DF-C7562BAB3567")]
    [ComImport()]
    public partial interface IRFilter
    {

        /// <summary>
        /// This will remove the filter.
        /// </summary>
        [DispIdAttribute(11)]
        void Delete();

        /// <summary>
        /// Retrieves all the custom filter fields supported by this transaction
        /// filter seperated by the specified separator that you provide.  The 
        /// record types in custom filters are separated by | ( pipe characters ) and the properties 
        /// of the record types themselves are separated by which every special seperator you specify
        /// once you have this string, you must split it by | characters to know the set of record 
        /// types supported by this custom field, and then split each of the specific items by the 
        /// special seperator you specify to know which properties can be filtered for each record type.
        /// </summary>
        [DispIdAttribute(18)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetCustomFilterPropertyNames([In(), MarshalAs(UnmanagedType.BStr)] string separator);


        /// <summary>
        /// Name is one of the property names returned by GetCustomFilterPropertyNames. That string
        /// must first be split on pipe characters and then on the chosen separator to get
        /// individual names.
        /// </summary>
        [DispIdAttribute(19)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetCustomFilterPropertyValue([In(), MarshalAs(UnmanagedType.BStr)] string Name);

        /// <summary>
        /// Values cross the boundary as BSTR text whatever the property's kind, so the caller
        /// converts numbers or dates to strings first.
        /// </summary>
        [DispIdAttribute(20)]
        void SetCustomFilterPropertyValue([In(), MarshalAs(UnmanagedType.BStr)] string Name, [In(), MarshalAs(UnmanagedType.BStr)] string newval);

        /// <summary>
        /// Clears the values set through SetCustomFilterPropertyValue on this filter; the filter
        /// itself stays until Delete is called.
        /// </summary>
        [DispIdAttribute(21)]
        void ClearCustomFilterProperties();
    }

    /// <summary>
    /// The application strores a collection of extended and custom fields that are remembered
    /// from the previous synchronizations. This object gives you access to them.
    /// </summary>
    [TypeLibTypeAttribute(((short)(4160)))]
    [GuidAttribute("2414E147-D7A8-40B0-8B75-B1A77219EE0E")]
    [ComImport()]
    public interface IRFilters
    {

        /// <summary>
        /// Looks up the existing filter for a field id; the Add methods below create new ones.
        /// Every Add method returns the created filter as an interface.
        /// </summary>
        [DispIdAttribute(3)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Filter get_Filter([In(), MarshalAs(UnmanagedType.BStr)] string FieldId);
        /// <summary>
        /// From and To are .NET DateTime values. Default COM interop turns them into OLE Automation
        /// DATE values, so values outside that type's range cannot cross the call.
        /// ApplyToRecurAlone is an int flag.
        /// </summary>
        [DispIdAttribute(4)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Filter AddDate([In(), MarshalAs(UnmanagedType.BStr)] string FieldId, [In()] DateTime From, [In()] DateTime To, [In()] int ApplyToRecurAlone);
        /// <summary>
        /// Contains is an int flag choosing how Text is matched against the field.
        /// </summary>
        [DispIdAttribute(5)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Filter AddText([In(), MarshalAs(UnmanagedType.BStr)] string FieldId, [In(), MarshalAs(UnmanagedType.BStr)] string Text, [In()] int Contains);
        /// <summary>
        /// Data carries the flag value as an int rather than a bool.
        /// </summary>
        [DispIdAttribute(6)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Filter AddBoolean([In(), MarshalAs(UnmanagedType.BStr)] string FieldId, [In()] int Data);
        /// <summary>
        /// Unlike the other Add methods, this one takes no field id; the size is passed as a 32-bit
        /// int.
        /// </summary>
        [DispIdAttribute(7)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Filter AddFileSize([In()] int FileSize);
        /// <summary>
        /// FileType is an int code and takes no field id, the same as AddFileSize.
        /// </summary>
        [DispIdAttribute(8)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Filter AddFileType([In()] int FileType);
    }
}
