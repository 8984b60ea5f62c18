namespace Torrora.Media
{
    /// <summary>
    /// Values are set explicitly, so any persisted or compared integers stay stable if members are
    /// reordered.
    /// </summary>
    public enum DataSourceStatus
    {
        VersionSupported = 0,
        NotInstalled = 1,
        VersionNotSupported = 2,
        SupportedButUnavailable = 3,
        /// <summary>Installed, but its library file is missing (iTunes).</summary>
        ConfigurationError = 4,
        // The name the helper's media plug-in (CalneVioHelper.Media) uses.
        Found = VersionSupported,
        // Names the media sync engine (Torrora.Media.Sync) uses for a usable source.
        Success = VersionSupported, AccessGranted = VersionSupported, Available = VersionSupported,
        // Names the media module (CalneVio.Media) uses.
        Valid = VersionSupported, Invalid = VersionNotSupported, NotAvailable = NotInstalled
    }
}
