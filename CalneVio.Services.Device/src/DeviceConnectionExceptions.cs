/*
 * Defines the reason codes for connection failures and the exception that carries one. The
 * exception is built with a message and a code, and ErrorCode returns that code unchanged. Many
 * later members are aliases that share an earlier member's value, so two aliases of one value
 * cannot both appear as case labels in one switch.
 */
namespace CalneVio.Services.Device 
{
    /// <summary>
    /// Reason codes for DeviceConnectionException. None is the default.
    /// </summary>
    public enum DeviceConnectionErrorCode
    {
        None,
        CommunicationError,
        DeviceBooting,
        DeviceSetupRequired,
        PasswordPromptCancelled,
        UnlockOnDevice,
        ProtocolNotSupported,
        DeviceUnknown,
        RequestedTransportNotAvailable,
        DeviceInUse,
        DeviceDetached,
        DesktopUpgradeRequired,
        NewDesktopSoftwareRequired,
        LibraryError,
        BadState,
        GeneralError,
        // Names the callers use.
        ErrorDeviceTransport,
        DeviceSoftwareUpgradeRequired,
        WissControlConnectionsExceeded,
        DeviceManagerError,
        VolumeFeatureNotAvailable,
        VirtualPortReleaseFailed,
        MountedVolumeFailed,
        NoUsableVolume,
        DevicePlatformNotSupported,
        /// <summary>
        /// Each alias compares equal to its target, so ToString on such a value may print either
        /// name.
        /// </summary>
        Cancelled = PasswordPromptCancelled,
        LoginCancelled = PasswordPromptCancelled,
        DesktopSoftwareUpdateRequired = DesktopUpgradeRequired,
        ErrorDeviceDesktopUpdateRequired = DesktopUpgradeRequired,
        ErrorDeviceDesktopUpdateAvailable = NewDesktopSoftwareRequired,
        ErrorDeviceDisconnected = DeviceDetached,
        DeviceConnectionErrorCode_DeviceConnectionLost = DeviceDetached,
        DeviceNotConnected = DeviceDetached,
        NotConnected = DeviceDetached,
        ErrorDeviceState = BadState,
        ErrorDeviceRequestDenied = DeviceInUse,
        DeviceLocked = UnlockOnDevice,
        ErrorDeviceUnknown = GeneralError,
        UnknownError = GeneralError,
        /// <summary>
        /// This member shares the value of ErrorDeviceTransport, so the two cannot be told apart at
        /// run time.
        /// </summary>
        GallaViaDeviceCharacteristicsUpdated = ErrorDeviceTransport
    }

    /// <summary>
    /// Exceptions relating to connecting and disconnecting, and periodic checking to see if still connected
    /// </summary>
    public class DeviceConnectionException : DeviceServiceException
    {
        /// <summary>
        /// Only the constructor assigns this field, and no setter exists, so the code stays the
        /// same for the exception's lifetime.
        /// </summary>
        private DeviceConnectionErrorCode _errorCode;

        /// <summary>
        /// Both values are required, so every instance carries a reason code.
        /// </summary>
        public DeviceConnectionException(string errorMessage, DeviceConnectionErrorCode errorCode)
            : base(errorMessage)
        {
            _errorCode = errorCode;
        }

        public DeviceConnectionErrorCode ErrorCode { get { return _errorCode; } }
    }
}
