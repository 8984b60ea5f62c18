using System;

namespace CalneVio.Common.ViewModel
{
    /// <summary>
    /// Disposing the session gives control of the device content back.
    /// </summary>
    public interface IDeviceViewControlSession : IDisposable
    {
        /// <summary>
        /// Oveeride the normal behaviour of DeviceContentViewModel and display a view over the the entire device content.
        /// </summary>
        /// <param name="blockingWireFrameContentViewModel"></param>
        bool BlockView(ApplicationWireframeContentViewModel blockingWireFrameContentViewModel);
        
        /// <summary>
        /// Oveeride the normal behaviour of DeviceContentViewModel and display a view over the the entire device content.
        /// </summary>
        /// <param name="blockingContentViewModel"></param>
        bool BlockView(ApplicationContentViewModel blockingContentViewModel);

        /// <summary>
        /// Requests to show content as a global splat; generally client should leave this false. Client must set to true for "forced restore" scenarios.
        /// </summary>
        bool GlobalSplat { get; set; }
    }
}
