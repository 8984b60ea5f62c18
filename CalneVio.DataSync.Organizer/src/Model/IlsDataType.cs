namespace CalneVio.DataSync.Organizer.Model
{
    /// <summary>
    /// The kind of organizer data being handled.
    /// </summary>
    internal enum IlsDataType
    {
        /// <summary>
        /// Unspecified, at 0, is the default for an uninitialised field.
        /// </summary>
        Unspecified = 0,
        Calendar = 1,
        Memos = 2,
        Contacts = 3,
        Tasks = 4,
    }
}
