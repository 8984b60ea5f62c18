/*
 * Minimal device client whose Status and Name are auto-properties, and whose
 * LoadOperationContextString returns true for every id while leaving the ref value as the caller
 * passed it.
 */
using System;
using Microsoft.Practices.Prism.Events;
using CalneVio.Services.Device.Events;
using Torrora.Common.Utilities;
using CalneVio.Services.Common.Scheduler;

namespace CalneVio.Services.Device
{
    public class DefaultDeviceClient : IDeviceClient, ISchedulerClient
    {
        public String Status
        {
            get;
            set;
        }

        public bool LoadOperationContextString(DeviceClientOperationContextString id, ref string v)
        {
            return true;
        }

        public String Name
        {
            get;
            set;
        }
    }
}
