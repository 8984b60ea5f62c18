namespace CalneVio.Documents.Configuration
{
    using Torrora.Application.Utilities;
    using Torrora.Media.Transport;

    /// <summary>
    /// Contains names of configuration variables
    /// </summary>
    public static class DocumentsConfiguration
    {
        /// <summary>
        /// Section for Documents specific variables and settings
        /// </summary>
        public static readonly string DocumentsSection = "Documents";

        /// <summary>
        /// Indicates whether a warning dialog should be displayed when a user attempts to delete files from a drive
        /// </summary>
        public static readonly string DontShowConfirmFileDeleteWarning = "DontShowConfirmFileDeleteWarning";

        /// <summary>
        /// Indicates whether a user has dismissed the sync splash warning screen
        /// </summary>
        public static readonly string DontShowDocumentSplash = "DontShowDocumentSplash";

        /// <summary>
        /// Indicates whether documents should be shown in the UI or not.
        /// </summary>
        public static readonly string IsDocumentsFeatureEnabled = "IsDocumentsFeatureEnabled";

        /// <summary>
        /// Stores the last drive viewed in Documents feature so that it can be restored when users re-visit the feature
        /// </summary>
        public static readonly string LastViewedDrive = "LastViewedDrive";

        /// <summary>
        /// Stores the last folder path viewed in Documents feature so that it can be restored when users re-visit the feature
        /// <remarks>
        /// This configuration item is keyed by the drive's ID
        /// </remarks>
        /// </summary>
        public static readonly string LastViewedFolder = "LastViewedFolder";

        /// <summary>
        /// If we need to show the File Transfer Complete Dialog
        /// </summary>
        public static readonly string DontShowFileTransferCompleteDialog = "DontShowFileTransferCompleteDialog";
    }
}
