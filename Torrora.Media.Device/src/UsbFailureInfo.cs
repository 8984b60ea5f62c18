using CalneVio.Common.Exceptions;
using CalneVio.Services.Device;
using CalneVio.Services.Device.FileSystem;

namespace Torrora.Media.Device
{
    /// <summary>
    /// Holds the reason of a USB connection failure.
    /// </summary>
    public sealed class UsbFailureInfo
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UsbFailureInfo"/> class.
        /// </summary>
        public UsbFailureInfo()
            : this(DeviceClassType.GallaVia)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UsbFailureInfo"/> class.
        /// </summary>
        /// <param name="classType">Type of the class.</param>
        public UsbFailureInfo(DeviceClassType classType)
        {
            DeviceClass = classType;
        }

        /// <summary>
        /// Gets the type of the device class.
        /// </summary>
        /// <value>The type of the device class.</value>
        public DeviceClassType DeviceClass { get; private set; }

        /// <summary>
        /// Gets or sets the reason.
        /// </summary>
        /// <value>The reason.</value>
        public UsbFailureReason Reason { get; set; }

        /// <summary>
        /// Sets the failure reason from file system error code.
        /// </summary>
        /// <param name="enableErrorCode">File System enablement error code of target device.</param>
        public void SetFailureReasonFromErrorCode(FileSystemDetailedErrorCode enableErrorCode)
        {
            // Each overload overwrites Reason completely, so the last call made decides what the
            // user sees.
            switch (enableErrorCode)
            {
                // An unmounted or empty media card is reported as a card problem, not as a
                // connection failure.
                case FileSystemDetailedErrorCode.MassStorageException_MediaNotMountedOrEmpty:
                    Reason = UsbFailureReason.MissingOrDisabledMediaCard;
                    break;

                // Both ways of learning that MTP is not enabled end up with the same connect
                // failure.
                case FileSystemDetailedErrorCode.MtpStart_MtpInterfaceNotEnabled_Exception:
                case FileSystemDetailedErrorCode.MtpFeatureSupported_MtpNotEnabled_Exception:
                    Reason = UsbFailureReason.MtpConnectFailed;
                    break;

                case FileSystemDetailedErrorCode.MtpExit_Failed_Exception:
                    Reason = UsbFailureReason.MtpNotCancelled;
                    break;

                // Having no exportable capacity is treated the same as mass storage being turned
                // off.
                case FileSystemDetailedErrorCode.MassStorageStart_NoExportableCapacity_Exception:
                case FileSystemDetailedErrorCode.MassStorageFeatureSupported_MassStorageNotEnabled_Exception:
                    Reason = UsbFailureReason.MassStorageDisabled;
                    break;

                case FileSystemDetailedErrorCode.MassStorageFeatureSupported_MediaCardSupportNotEnabled_Exception:
                    Reason = UsbFailureReason.MediaCardSupportDisabled;
                    break;

                // A user cancelling mass storage exit is reported as a plain connection error
                // along with the transport faults.
                case FileSystemDetailedErrorCode.ReleaseManager_Instance_Exception:
                case FileSystemDetailedErrorCode.ConnectionFileSystemException:
                case FileSystemDetailedErrorCode.MassStorageDataConnectionException:
                case FileSystemDetailedErrorCode.MtpDataConnectionException:
                case FileSystemDetailedErrorCode.MassStorageExit_MassStorageUserCancelledException:
                    Reason = UsbFailureReason.ConnectionError;
                    break;

                // Any code not listed here, including new ones added to the enum, clears the
                // reason to None.
                default:
                    Reason = UsbFailureReason.None;
                    break;
            }
        }

        /// <summary>
        /// Sets the failure reason from acquire device result.
        /// </summary>
        /// <param name="acquireResult">Acquire device result.</param>
        public void SetFailureReasonFromErrorCode(DeviceAcquireResult acquireResult)
        {
            // Only these four results count as failures; any other result, success included,
            // leaves Reason as None.
            switch (acquireResult)
            {
                case DeviceAcquireResult.SoftwareError:
                case DeviceAcquireResult.InvalidConnectionState:
                case DeviceAcquireResult.DataTransferTimeout:
                case DeviceAcquireResult.Failure:
                    Reason = UsbFailureReason.ConnectionError;
                    break;

                default:
                    Reason = UsbFailureReason.None;
                    break;
            }
        }

        /// <summary>
        /// Sets the failure reason from device enablement error code.
        /// </summary>
        /// <param name="enableErrorCode">Device enablement error code of target device.</param>
        public void SetFailureReasonFromErrorCode(DeviceConnectionErrorCode enableErrorCode)
        {
            // A locked device and a lack of usable volumes are all shown as the same generic
            // connection error.
            switch (enableErrorCode)
            {
                case DeviceConnectionErrorCode.UnknownError:
                case DeviceConnectionErrorCode.VolumeFeatureNotAvailable:
                case DeviceConnectionErrorCode.DeviceLocked:
                case DeviceConnectionErrorCode.DeviceManagerError:
                case DeviceConnectionErrorCode.VirtualPortReleaseFailed:
                case DeviceConnectionErrorCode.MountedVolumeFailed:
                case DeviceConnectionErrorCode.NoUsableVolume:
                    Reason = UsbFailureReason.ConnectionError;
                    break;

                // Only an unsupported platform gets its own reason here.
                case DeviceConnectionErrorCode.DevicePlatformNotSupported:
                    Reason = UsbFailureReason.DeviceNotSupported;
                    break;

                default:
                    Reason = UsbFailureReason.None;
                    break;
            }
        }

        /// <summary>
        /// Sets the reason when no drives found on the device.
        /// </summary>
        /// <param name="deviceClass">The device class.</param>
        public void SetReasonForNoDrivesFound(DeviceClassType deviceClass)
        {
            // The argument is used, not the DeviceClass property, so the two can differ.
            if (deviceClass == DeviceClassType.PlayBook)
            {
                // For this class an empty drive list is reported as a connection error rather than
                // as no drives found.
                Reason = UsbFailureReason.ConnectionError;
            }
            else
            {
                Reason = UsbFailureReason.NoDrivesFound;
            }
        }
    }
}
