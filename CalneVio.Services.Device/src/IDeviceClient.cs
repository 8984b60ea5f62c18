using CalneVio.Services.Common.Scheduler;

namespace CalneVio.Services.Device 
{
    /// <summary>
    /// Keys for LoadOperationContextString.
    /// </summary>
    public enum DeviceClientOperationContextString
    {
        /// <summary>
        /// Context requested when the device is being moved from MTP to USB mass storage.
        /// </summary>
        ForceMtpToUsbMassStorage,
        // Names the callers use.
        ModeSwitchWarning = ForceMtpToUsbMassStorage,
        AcquireFail = ForceMtpToUsbMassStorage,
        BackupRestoreWarning = ForceMtpToUsbMassStorage,
        OperationContext_Update = ForceMtpToUsbMassStorage
    }

    /// <summary>
    /// A caller of AcquireDeviceRequest. Its Name and Status let others see who holds the device.
    /// </summary>
    public interface IDeviceClient : ISchedulerClient
	{
		/// <summary>
		/// Name of this device client
		/// </summary>
		string Name { get; }

		/// <summary>
		/// Returns a tring that can be inspected to check the progress status of any activity instantiated with this device.
		/// </summary>
		string Status { get; }


        /// <summary>
        /// Retrievs a context string.
        /// @param id Identifier for which context string is requested
        /// @param v Reference to string, which will be set to the context string value
        /// </summary>
        bool LoadOperationContextString(DeviceClientOperationContextString id, ref string v);
    }
}
