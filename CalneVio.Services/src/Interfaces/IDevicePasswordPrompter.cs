namespace CalneVio.Services.Interfaces
{
    /// <summary>
    /// The Shell's device password prompt, registered in the container when the main window is
    /// created. The device manager asks it, as an IDevicePasswordProvider, when no cached password
    /// answers a device's request.
    /// </summary>
    public interface IDevicePasswordPrompter
    {
    }
}
