namespace CalneVio.DataSync.Organizer.Model
{
    /// <summary>
    /// The kind of operation performed on the data.
    /// </summary>
    internal enum IlsOperationType
    {
        /// <summary>
        /// Unspecified, at 0, is the default value for this type.
        /// </summary>
        Unspecified = 0,
        Synchronize = 1,
        Import = 2,
        Export = 3,
    }
}
