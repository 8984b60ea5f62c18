namespace CalneVio.DataSync.Organizer.ViewModel
{
    /// <summary>
    /// Tells the synchronization operation type, if any.
    /// </summary>
    internal enum SyncOperationType
    {
        /// <summary>
        /// None is the default zero value, so an unset field means no operation.
        /// </summary>
        None,
        Synchronize,
        Import,
        Export,
    }
}
