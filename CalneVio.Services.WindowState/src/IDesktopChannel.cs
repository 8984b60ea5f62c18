using System.ServiceModel;

namespace CalneVio.Services.WindowState
{
    /// <summary>
    /// The desktop program's named-pipe service (WcfConstants.DesktopApplicationNamedPipeAddress): the helper's tray
    /// icon asks the running desktop program to show itself or to exit.
    /// </summary>
    [ServiceContract]
    public interface IDesktopChannel
    {
        [OperationContract]
        void RequestWindowStateChange(DesktopWindowState requestedState);
    }
}
