using CalneVio.Services.Common.Scheduler;
using CalneVio.Services.Device;

namespace CalneVio.BackupRestore.ViewModel
{
    /// <summary>
    /// Represents the BackupRestore application as a device service client.
    /// The service may operate on a device by calling into the BackupRestore
    /// application.
    /// </summary>
    internal class BackupRestoreDeviceClient : IDeviceClient, ISchedulerClient
    {
        public string Name
        {
            get;
            private set;
        }

        public string Status
        {
            get;
            set;
        }

        /// <summary>
        /// Only the mode-switch warning is supplied; every other id returns false and leaves v
        /// unchanged.
        /// </summary>
        bool IDeviceClient.LoadOperationContextString(DeviceClientOperationContextString id, ref string v)
        {
            switch (id)
            {
                case DeviceClientOperationContextString.ModeSwitchWarning:
                    v = @"Warning: If you are not in Mass Storage Mode, your on-board device memory is not backed up or restored.";
                    return true;
            }

            return false;
        }

        public BackupRestoreDeviceClient(string name, string status)
        {
            Name = name;
            Status = status;
        }
    }
}
