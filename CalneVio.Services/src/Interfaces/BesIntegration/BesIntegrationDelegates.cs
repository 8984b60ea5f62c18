namespace CalneVio.Services.Interfaces.BesIntegration
{
    /// <summary>
    /// Supplies random data for key generation; null when the user cancelled.
    /// </summary>
    public delegate byte[] GetRandomDataDelegate(uint bytesRequired);

    /// <summary>
    /// Activates the device (an IDevice) acquired with the given token.
    /// </summary>
    public delegate void ActivateDeviceDelegate(object device, object token);

    /// <summary>
    /// Reports whether a requested activation went ahead.
    /// </summary>
    public delegate void ActivationCompleted(bool succeeded);
}
