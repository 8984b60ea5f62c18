using System.ServiceModel;

namespace CalneVio.Services.WindowState
{
    /// <summary>
    /// The helper's named-pipe service (WcfConstants.DesktopHelperApplicationNamedPipeAddress), served by
    /// the helper's DesktopHelperApplication (CalneVioHelper): the desktop program tells the helper about a change of its window state.
    /// </summary>
    [ServiceContract]
    public interface IDesktopHelperChannel
    {
        [OperationContract]
        void NotifyDesktopWindowStateChange(DesktopWindowState windowState);
    }
}
