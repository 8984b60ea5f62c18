namespace CalneVio.Common.Configuration
{
    /// <summary>
    /// Configuration commit section for user configuration.
    /// </summary>
    public static class DocumentsSection
    {
        #region Constants

        /// <summary>
        /// Bool well-known name of configuration data entry that tells whether the document splash should not be shown.
        /// </summary>
        public const string DontShowDocumentSplash = "DontShowDocumentSplash";

        #endregion
    }
}
