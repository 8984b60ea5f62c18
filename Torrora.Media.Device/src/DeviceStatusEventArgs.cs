using System; 
using Torrora.Common.Utilities.Events;

namespace Torrora.Media.Device
{  

    /// <summary>
    /// Carries the device whose status changed.
    /// </summary>
    public class DeviceStatusEventArgs : EventArgs
    {
        public IGallaViaInfo Device { get; set; }

        /// <summary>Why acquiring the device's storage failed; set on DeviceAcquireFailed only.</summary>
        public FailureEventArgs<UsbFailureInfo> UsbFailureInfo { get; set; }
    }
} 
