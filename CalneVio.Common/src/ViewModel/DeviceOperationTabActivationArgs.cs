/*
 * Carries the device PIN when a device operation tab is activated.
 */
using System;

namespace CalneVio.Common.ViewModel
{
    public class DeviceOperationTabActivationArgs : EventArgs
    {
        public uint DevicePin { get; set; }
    }
}
