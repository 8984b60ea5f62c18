using System.Collections.Generic;
using System.Xml;
using System.Windows.Media.Imaging;

using Microsoft.Win32;
using CalneVio.Services.Device.DeviceCharacteristics;
using Torrora.Common.Utilities;

namespace CalneVio.Services.DeviceManager.Characteristics
{
    /// <summary>
    /// Capabilities of one device model. The constructor supplies fallbacks and values read from
    /// the XML replace them.
    /// </summary>
    public class ModelCharacteristics : IDeviceCharacteristics
    {
        #region Non-Xml Attributes

        /// <summary>
        /// Indicates if any of the attributes for this model's characteristics were found in supported_devices.xml or detected from devices with unknown hardware ids.
        /// </summary>
        public bool IsKnownDevice { get; internal set; }

        /// <summary>
        /// Hardware id of this model.
        /// </summary>
        public uint HardwareId { get; internal set; }

        /// <summary>
        /// Hardware variant of this model.
        /// </summary>
        public uint? HardwareVariant { get; internal set; }

        /// <summary>
        /// Internal model number of this model. Ex: 9xxxx.
        /// </summary>
        public string ModelNumber { get; internal set; }

        /// <summary>
        /// Model name of this model. Ex: GallaVia Storm 2.
        /// </summary>
        public string ModelName { get; set; }

        /// <summary>
        /// Minimum desktop software version required to connect to this model.
        /// </summary>
        public VersionInfo MinimumDesktopVersion { get; internal set; }

        #endregion


        #region Constructors

        /// <summary>
        /// IsKnownDevice starts false and HardwareVariant starts null until set internally.
        /// </summary>
        public ModelCharacteristics()
        {
            // Only set those which do not have default in the xml (or the default is not valid and we can provide more appropriate value)
            MinimumDesktopVersion = new VersionInfo("6.0");
            // One volume by default; per the property comment this does not count the CDMA
            // external user drive.
            MassStorageVolumeCount = SupportedVideoSettingDefaults.MassStorageVolumeCount;
            IsScreenRotatable = false;
            // Default high bitrate is 2,000,000, about 5.2 times the low default of 384,000.
            HighVideoQualityBitrate = SupportedVideoSettingDefaults.HighVideoQualityBitrate;
            LowVideoQualityBitrate = SupportedVideoSettingDefaults.LowVideoQualityBitrate;
            MaxVideoFps = SupportedVideoSettingDefaults.MaxVideoFramesPerSecond;
            SupportedVideoExtensions = SupportedVideoSettingDefaults.SupportedVideoExtentions;
            TranscodeTargetVideoHeight = 0;
            TranscodeTargetVideoWidth = 0;
            MaxSupportedVideoHeight = 0;
            MaxSupportedVideoWidth = 0;
            SupportedFourCcCodes = SupportedVideoSettingDefaults.SupportedFourCcCodes;
            PreferredEncoder = "MPEG4";
            // Two audio channels by default, used for backup.
            NumberOfAudioChannels = SupportedAudioSettingDefaults.AudioChannelSupport;
            // Backup transcodes by default unless the XML says otherwise.
            DefaultIsTrancodeEnabled = true;
            IsPictureOptimizationSupported = true;

            // Initialize the drive characteristics to use no reserved space (which is Meru Behavior, if the device does not specify values in the xml)
            InternalDrive = new DriveCharacteristics() { MinimumReservedSpace = 0, InternalCapacity = 0 };
            // A separate instance per drive, so a change to one drive's reserved space or capacity
            // does not affect the other.
            SdCard = new DriveCharacteristics() { MinimumReservedSpace = 0, InternalCapacity = 0 };
            // FeatureSupport can be replaced internally, including with null, so
            // IsImageReloadOnlyPeripheral guards against null.
            FeatureSupport = FeatureSupportCharacteristics.Default;
        }

        #endregion


        /// <summary>
        /// Number of mass storage interface not counting CDMA external userdrive.
        /// </summary>
        public int MassStorageVolumeCount { get; set; }
        
        /// <summary>
        /// Flag indicating if this device has dynamic sensor to rotate screen to users convenience.
        /// </summary>
        public bool IsScreenRotatable { get; set; }
        
        /// <summary>
        /// Low quality video bitrate
        /// </summary>
        public int LowVideoQualityBitrate { get; set; }
        
        /// <summary>
        /// High quality video bitrate
        /// </summary>
        public int HighVideoQualityBitrate { get; set; }

        /// <summary>
        /// Device image.
        /// </summary>
        public BitmapImage DeviceImage { get; set; }
        
        /// <summary>
        /// Flag indicating if this device must genenerate thumbnail database.
        /// </summary>
        public bool BbThumbDbRequired { get; set; }

        /// <summary>
        /// Flag indicating if this device requires time offset in thumbnail db for internal drive.
        /// </summary>
        public bool BbThumbTimeOffsetRequiredInternal { get; set; }

        /// <summary>
        /// Flag indicating if this device requires time offset in thumbnail db for SD card.
        /// </summary>
        public bool BbThumbTimeOffsetRequiredExternal { get; set; }

        /// <summary>
        /// File types of video files supported by this model.
        /// </summary>
        public IList<string> SupportedVideoExtensions { get; set; }

        /// <summary>
        /// Target height of a transcoded video to fit into this device's screen dimentions.
        /// </summary>
        public int TranscodeTargetVideoHeight { get; set; }

        /// <summary>
        /// Target width of a transcoded video to fit into this device's screen dimentions.
        /// </summary>
        public int TranscodeTargetVideoWidth { get; set; }

        /// <summary>
        /// Maximum supported video height within SupportedFourCcCodes.
        /// </summary>
        public int MaxSupportedVideoHeight { get; set; }

        /// <summary>
        /// Maximum supported video width within SupportedFourCcCodes.
        /// </summary>
        public int MaxSupportedVideoWidth { get; set; }

        /// <summary>
        /// Video codecs supported by this device.
        /// </summary>
        public IList<string> SupportedFourCcCodes { get; set; }

        /// <summary>
        /// Maximum frames per second in supported videos.
        /// </summary>
        public int MaxVideoFps { get; set; }

        /// <summary>
        /// Backup only. Preferred encoder.
        /// </summary>
        public string PreferredEncoder { get; set; }

        /// <summary>
        /// Backup only. Should the media files be transcoded by default.
        /// </summary>
        public bool DefaultIsTrancodeEnabled { get; set; }

        /// <summary>
        /// Backup only. Number of audio channels allowed /supported by the device
        /// </summary>
        public int NumberOfAudioChannels { get; set; }

        /// <summary>
        /// Backup only. Determines if backup of images can be optimized.
        /// </summary>
        public bool IsPictureOptimizationSupported { get; set; }

        /// <summary>
        /// Drive characteristics of the device's internal drive.
        /// </summary>
        public IDriveCharacteristics InternalDrive { get; set; }

        /// <summary>
        /// Drive characteristics of the device's sd card
        /// </summary>
        public IDriveCharacteristics SdCard { get; set; }

        /// <summary>
        /// A device that supports only image reload could indicate an expired warranty
        /// </summary>
        public bool IsImageReloadOnlyPeripheral
        {
            get
            {
                // With no feature information the device is not treated as reload-only.
                if (FeatureSupport == null)
                {
                    return false;
                }

                // True only when login is unsupported and image reload is supported, e.g. Login
                // false and ImageReload true.
                return !FeatureSupport.Login && FeatureSupport.ImageReload;
            }
        }

        /// <summary>
        /// Feature support.
        /// </summary>
        public FeatureSupportCharacteristics FeatureSupport { get; internal set; }
    }
}
