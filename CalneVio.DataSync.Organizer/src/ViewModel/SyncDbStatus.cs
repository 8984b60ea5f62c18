namespace CalneVio.DataSync.Organizer.ViewModel
{
    /// <summary>
    /// Tells what do the PIM options stand for with respect
    /// to their capacity to hold any data.
    /// </summary>
    internal enum SyncDbStatus
    {
        /// <summary>
        /// Present is the default zero value, so an unset status reads as an existing database.
        /// </summary>
        Present,
        ReadOnly,
        NonExistent,
        // Names other organizer classes use.
        ReadWrite = Present, Normal = Present,
    }
}
