/*
 * Contracts for a channel with parameterless Send and Receive, and for the devices before and
 * after a transition.
 */
using System;
using System.Collections.Generic;
using CalneVio.Services.Device;

namespace CalneVio.Services.DeviceManager
{
    public interface IDeviceChannel
    {
        void Send();
    
        void Receive();
    }

    public interface IDeviceTransitionEventData
    {
        IDevice OriginalDevice { get; }
        IDevice NewDevice { get; }
    }
}
