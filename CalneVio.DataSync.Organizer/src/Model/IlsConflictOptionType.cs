namespace CalneVio.DataSync.Organizer.Model
{
    /// <summary>
    /// How conflicting items are resolved during a sync.
    /// </summary>
    internal enum IlsConflictOptionType
    {
        /// <summary>
        /// The values are explicit and may be stored or exchanged, so existing numbers must not
        /// change.
        /// </summary>
        Prompt = 0,
        DuplicateItem = 1,
        IgnoreNewItem = 2,
        UseDeviceItem = 3,
        UseOrganizerItem = 4,
        UseMostRecentItem = 5,
    }
}
