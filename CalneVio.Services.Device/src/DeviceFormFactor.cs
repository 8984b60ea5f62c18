namespace CalneVio.Services.Device
{
    /// <summary>
    /// This is an enum for different device form factors.
    /// At this point only two form factors are supported - tablet and SmartPhone.
    /// </summary>
    public enum DeviceFormFactor
    {
        /// <summary>
        /// Indicate the device has a Tablet form factor.
        /// </summary>
        Tablet = 0,

        /// <summary>
        /// Indicate the device has a SmartPhone form factor.
        /// </summary>
        SmartPhone,
        // Names the callers use.
        GallaVia10,
        Hebrew,
        StandaloneGamesDevice,
        GallaVia = SmartPhone,
        Playbook = Tablet
    }
}
