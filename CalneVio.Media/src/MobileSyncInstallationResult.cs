namespace CalneVio.Media
{
    /// <summary>
    /// Filled by MobileSyncInstaller.TryInstall and returned through its out parameter.
    /// </summary>
    public class MobileSyncInstallationResult
    {
        /// <summary>
        /// Determines whether installation succeded.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if installation succeeded; otherwise, <c>false</c>.
        /// </value>
        public bool InstallationSucceeded { get; set; }

        /// <summary>
        /// Gets or sets the installed version e.g non-null only when installed.
        /// </summary>
        /// <value>
        /// The installed version
        /// </value>
        public string InstalledVersion { get; set; }
    }
}
