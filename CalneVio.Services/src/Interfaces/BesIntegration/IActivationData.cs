namespace CalneVio.Services.Interfaces.BesIntegration
{
    /// <summary>
    /// Data a mail server session returns to begin an activation (CalneVio.Services.BesMailServer ActivationData); CalneVio.Services.BesIntegration
    /// injects it into the device.
    /// </summary>
    public interface IActivationData
    {
        byte[] ServiceBookData { get; }

        byte[] PolicyData { get; }
    }
}
