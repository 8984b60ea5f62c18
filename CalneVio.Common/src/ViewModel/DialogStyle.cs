namespace CalneVio.Common.ViewModel
{
    /// <summary>
    /// A dialog needs to know about how to initialize the banner
    /// </summary>
    public enum DialogStyle
    {
        /// <summary>
        /// The dialog should display a banner when initialized
        /// </summary>
        Banner = 0,

        /// <summary>
        /// The dialog should initialize without a banner
        /// </summary>
        NoBanner,

        Default = Banner,
        Basic,
        Custom,
        Error,
        Warning,
        Success,
        Yellow,
        OkOnly,
        ActionRequired,
        FilesTransfer,
        FixedDialog,
        FixedSize,
        StandaloneErrorMessage,
    }
}
