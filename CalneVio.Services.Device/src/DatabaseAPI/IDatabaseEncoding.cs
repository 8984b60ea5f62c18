namespace CalneVio.Services.Device.DatabaseAPI
{
    /// <summary>
    /// The encoding to use when exchanging data, such as with the DBDP database.
    /// </summary>
    public enum DatabaseEncodingType
    {
        /// <summary>
        /// Utf8 must stay at zero because default(DatabaseEncodingType), which is the value of any
        /// unset field, array slot or new instance, then reads as Utf8. Moving it off zero would
        /// silently change what an unset encoding means.
        /// </summary>
        Utf8 = 0, // this need to be zero to act as a default
        /// <summary>
        /// This member takes the value one. New encodings should be appended after it so that the
        /// existing numbers stay the same.
        /// </summary>
        Usc2BE,
        // Names the callers use.
        Binary,
        Xml,
        UTF16LE,
        RecordedString
    };

    /// <summary>
    /// A DatabaseEncoding item. 
    /// </summary>
    public interface IDatabaseEncoding
    {
        /// <summary>
        /// Determines whether the input database encoding has the minimum number of available encodings. This object is the target
        /// minimum format encoder. The formatter must at least have these encodings available.
        /// </summary>
        /// <param name="encoding">the item to be tested for compatibility</param>
        /// <returns>true if the coders are compatible, false otherwise</returns>
        bool IsCompatible(IDatabaseEncoding encoding);

        /// <summary>
        /// Adds an encoding to the list of encodings supported by the database formatter.
        /// </summary>
        /// <param name="encoding">the encoding to be added</param>
        void AddEncoding(DatabaseEncodingType encoding);
    }
}
