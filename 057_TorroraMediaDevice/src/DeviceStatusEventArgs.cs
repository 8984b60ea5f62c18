using System; 

namespace Torrora.Media.Device
{  

    /// <summary>
    /// Carries the device whose status changed.
    /// </summary>
    public class DeviceStatusEventArgs : EventArgs
    {
        public IGallaViaInfo Device { get; set; }
    }
} 
