namespace CalneVio.Services.Device.HandheldAgent
{
    /// <summary>
    /// The device security perimeter types.
    /// </summary>
    public enum PerimeterType
    {
        /// <summary>
        /// Personal is zero, so an unset PerimeterType reads as Personal. Only a perimeter of this
        /// type is expected to implement IDevicePersonalPerimeter.
        /// </summary>
        Personal,
        /// <summary>
        /// No interface for the enterprise perimeter is shown, so consumers should cast on Type
        /// before reading any personal-only members.
        /// </summary>
        Enterprise,
        // Names the callers use.
        Handheld = Personal
    }

    /// <summary>
    /// The interface for a device security perimeter.
    /// </summary>
    public interface IDevicePerimeter
    {
        /// <summary>
        /// Gets the perimeter type that is attached to the device.
        /// </summary>
        PerimeterType Type { get; }
    }

    /// <summary>
    /// The interface for a personal perimeter.
    /// </summary>
    public interface IDevicePersonalPerimeter : IDevicePerimeter
    {
        /// <summary>
        /// Gets the GallaVia User Id.
        /// </summary>
        string GallaViaId { get; }

        /// <summary>
        /// Gets the Eco User Id.
        /// </summary>
        string EcoId { get; }
    }
}
