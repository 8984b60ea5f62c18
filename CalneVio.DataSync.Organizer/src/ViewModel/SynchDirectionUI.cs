namespace CalneVio.DataSync.Organizer.ViewModel
{
    /// <summary>
    /// Tells how do we wish to synchronize the Organizer data.
    /// </summary>
    internal enum SynchDirectionUI
    {
        /// <summary>
        /// TwoWay is the default zero value, so an unset direction means two-way sync.
        /// </summary>
        TwoWay,
        Import,
        Export,
    }
}
