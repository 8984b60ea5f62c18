namespace CalneVio.Services.Device
{
    /// <summary>
    /// This is an enum for different device OS types.
    /// Some device OS will have the name, some will not. The can only have value.
    /// </summary>
    public enum DeviceOsType
    {
        /// <summary>
        /// Indicate the device has not returned a type yet.
        /// This is only used for handheld context
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Indicate the device is using QNX OS.
        /// For handheld context, it can happen when the device is not paired with desktop yet.
        /// </summary>
        Qnx = 1,

        /// <summary>
        /// Indicate the device is using Nessus OS.
        /// For handheld context, it can happen when the device is not paired with desktop yet.
        /// </summary>
        Nessus = 2,
        // Names the callers use.
        Playbook,
        Windhawk,
        Hebrew,
        OtherOS,
        QNX = Qnx,
        GallaVia_OS = Qnx,
        DataMigration = Nessus,
        Gallavia = Nessus,
        GallaviaTablet = Playbook
    }
}
