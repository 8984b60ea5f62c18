using System.ServiceModel;
using CalneVio.Services.WindowState;

namespace CalneVioHelper
{
    /// <summary>
    /// The helper's named-pipe service (WcfConstants.DesktopHelperApplicationNamedPipeAddress), served by
    /// DesktopHelperApplication: the desktop program tells the helper about a change of its window state.
    /// </summary>
    [ServiceContract]
    public interface IDesktopHelperChannel
    {
        [OperationContract]
        void NotifyDesktopWindowStateChange(DesktopWindowState windowState);
    }
}
