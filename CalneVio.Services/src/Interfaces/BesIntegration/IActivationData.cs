namespace CalneVio.Services.Interfaces.BesIntegration
{
    /// <summary>
    /// Data a mail server session returns to begin an activation (040 ActivationData); 039
    /// injects it into the device.
    /// </summary>
    public interface IActivationData
    {
        byte[] ServiceBookData { get; }

        byte[] PolicyData { get; }
    }
}
