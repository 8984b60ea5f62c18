namespace CalneVio.Common.ViewModel
{
    /// <summary>
    /// Image to show next to a sync menu item
    /// </summary>
    public enum SyncMenuItemImageType
    {
        /// <summary>
        /// None is zero and so is the default, which shows no image.
        /// </summary>
        None = 0,
        Sync,
        Import,
        ExecuteSync = Sync,
        ImportFile = Import,
        Device,
        File,
        Organizer,
        AddinSyncImage
    }
}
