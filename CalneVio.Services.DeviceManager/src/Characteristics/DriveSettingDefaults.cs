namespace CalneVio.Services.DeviceManager.Characteristics
{
    /// <summary>
    /// Defaults for Drive settings.
    /// </summary>
    internal static class DriveSettingDefaults
    {
        /// <summary>
        /// Zero means no space is held back on the drive by default.
        /// </summary>
        public const long MinimumReservedSpace = 0;

        /// <summary>
        /// The amount of internal capacity when none is supplied.
        /// </summary>
        public const long InternalCapacity = 0;
    }
}
