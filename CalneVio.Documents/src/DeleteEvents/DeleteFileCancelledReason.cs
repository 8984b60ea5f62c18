namespace CalneVio.Documents.DeleteEvents
{
    /// <summary>
    /// Reasons that delete can be cancelled.
    /// </summary>
    public enum DeleteFileCancelledReason
    {
        /// <summary>
        /// A user pressed the cancel button.
        /// </summary>
        CancelClicked
    }
}
