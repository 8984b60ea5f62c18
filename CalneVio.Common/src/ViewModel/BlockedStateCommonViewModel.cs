/*
 * Wraps a device and main content in a wireframe, so a blocked-state screen shows the given
 * content for that device.
 */
using CalneVio.Services.Device;

namespace CalneVio.Common.ViewModel
{
    public class BlockedStateCommonViewModel : ApplicationWireframeContentViewModel
    {
        public IDevice CurrentDevice { get; private set; }

        /// <summary>
        /// The device is exposed read-only and the content goes into the inherited
        /// ApplicationContent region.
        /// </summary>
        public BlockedStateCommonViewModel(IDevice _device,
                                            ApplicationContentViewModel mainContent)
        {
            CurrentDevice = _device;
            ApplicationContent = mainContent;
        }
    }
}
