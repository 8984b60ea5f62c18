namespace CalneVio.Common.TrayIcon
{
    /// <summary>
    /// Defines the icon to bes shown with the balloon.
    /// </summary>
    public enum BalloonIcon
    {
        /// <summary>
        /// None is zero and so is the default, which shows no icon.
        /// </summary>
        None = 0,
        Info,
        Warning,
        Error,
    }
}
