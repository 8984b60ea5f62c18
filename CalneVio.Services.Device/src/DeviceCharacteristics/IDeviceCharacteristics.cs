using System.Collections.Generic;
using System.Windows.Media.Imaging;
using Torrora.Common.Utilities;

namespace CalneVio.Services.Device.DeviceCharacteristics
{
    /// <summary>
    /// The interface for IDeviceCharacteristics. A set of characteristics of the device.
    /// </summary>
    public interface IDeviceCharacteristics
    {
        #region Device Agent

        /// <summary>
        /// Gets a value indicating whether the Device is a known device.
        /// </summary>
        bool IsKnownDevice { get; }

        /// <summary>
        /// Gets the device's hardware id.
        /// </summary>
        uint HardwareId { get; }

        /// <summary>
        /// Gets the device's hardware model id.
        /// </summary>
        uint? HardwareVariant { get; }

        /// <summary>
        /// Gets the device's model number.
        /// </summary>
        string ModelNumber { get; }

        /// <summary>
        /// Gets the device's model name.
        /// </summary>
        string ModelName { get; }

        /// <summary>
        /// Gets the minimum required desktop version.
        /// </summary>
        VersionInfo MinimumDesktopVersion { get; }

        /// <summary>
        /// Gets the number of mass storage volumes the device has.
        /// </summary>
        int MassStorageVolumeCount { get; }

        /// <summary>
        /// Gets a value indicating whether the screen can be rotated on the device.
        /// </summary>
        bool IsScreenRotatable { get; }

        /// <summary>
        /// Gets the low quality video bitrate.
        /// </summary>
        int LowVideoQualityBitrate { get; }

        /// <summary>
        /// Gets the high quality video bitrate.
        /// </summary>
        int HighVideoQualityBitrate { get; }

        /// <summary>
        /// Gets the devices back cover image.
        /// </summary>
        BitmapImage DeviceImage { get; }

        /// <summary>
        /// Gets a value indicating whether the device requires the usage of a thumbnail database.
        /// </summary>
        bool BbThumbDbRequired { get; }

        /// <summary>
        /// Gets a value indicating whether the internal drive requires the bb-thumb timestamp offset.
        /// </summary>
        bool BbThumbTimeOffsetRequiredInternal { get; }

        /// <summary>
        /// Gets a value indicating whether the external drive requires the bb-thumb timestamp offset.
        /// </summary>
        bool BbThumbTimeOffsetRequiredExternal { get; }

        /// <summary>
        /// Gets the list of supported video extensions.
        /// </summary>
        IList<string> SupportedVideoExtensions { get; }

        /// <summary>
        /// Gets the target video height for transcode.
        /// </summary>
        int TranscodeTargetVideoHeight { get; }

        /// <summary>
        /// Gets the target video width for transcode.
        /// </summary>
        int TranscodeTargetVideoWidth { get; }

        /// <summary>
        /// Gets the maximum supported video height (when no transcode is performed).
        /// </summary>
        int MaxSupportedVideoHeight { get; }

        /// <summary>
        /// Gets the maximum supported video width (when no transcode is performed).
        /// </summary>
        int MaxSupportedVideoWidth { get; }

        /// <summary>
        /// Gets the list of supported four cc codes.
        /// </summary>
        IList<string> SupportedFourCcCodes { get; }

        /// <summary>
        /// Gets the maximum supported frame rate (per second).
        /// </summary>
        int MaxVideoFps { get; }

        /// <summary>
        /// Gets the preferred encoder.
        /// </summary>
        string PreferredEncoder { get; }

        /// <summary>
        /// Gets a value indicating whether transcode is enabled by default.
        /// </summary>
        bool DefaultIsTrancodeEnabled { get; }

        /// <summary>
        /// Gets the number of audio channels supported.
        /// </summary>
        int NumberOfAudioChannels { get; }

        /// <summary>
        /// Gets a value indicating whether image optimization is supported.
        /// </summary>
        bool IsPictureOptimizationSupported { get; }

        /// <summary>
        /// Gets the internal drive characteristics.
        /// </summary>
        IDriveCharacteristics InternalDrive { get; }

        /// <summary>
        /// Gets the sd card drive characteristics.
        /// </summary>
        IDriveCharacteristics SdCard { get; }

        /// <summary>
        /// Gets a value indicating whether the device requires an image reload if only transfered peripherals.
        /// </summary>
        bool IsImageReloadOnlyPeripheral { get; }

        #endregion
    }

    /// <summary>
    /// The interface for IDriveCharacteristics.
    /// </summary>
    public interface IDriveCharacteristics
    {
        /// <summary>
        /// Gets the minimum reserved space.
        /// </summary>
        long MinimumReservedSpace { get; }

        /// <summary>
        /// Gets the drive capacity.
        /// </summary>
        long InternalCapacity { get; }
    }
}
