using System.Collections.Generic;
using System.Xml.Linq;
using Torrora.Common.Utilities;
using CalneVio.Services.Logging;
using CalneVio.Services.DeviceManager.Characteristics;

namespace CalneVio.Services.DeviceManager
{
    /// <summary>
    /// Default Values for SupportedVideos.
    /// </summary>
    internal static class SupportedVideoSettingDefaults
    {
        /// <summary>
        /// Default values for Mass storage, count and their attributes.
        /// </summary>
        public const int MassStorageVolumeCount = 1;

        /// <summary>
        /// Default value for SupportedVideoSetting.
        /// </summary>
        public const bool IsScreenRotatable = false;

        /// <summary>
        /// Supported Extensions e.g. 3gp, avi, asf and wmv.
        /// </summary>
        public static readonly string[] SupportedVideoExtentions = new string[] 
            { 
                string.Format("{0}{1}", ".", "3gp"), 
                string.Format("{0}{1}", ".", "avi"),
                string.Format("{0}{1}", ".", "asf"),
                string.Format("{0}{1}", ".", "wmv")                
            };

        /// <summary>
        /// Default value for Optimized Settings.
        /// </summary>
        public const int HighVideoQualityBitrate = 2000000;

        /// <summary>
        /// Default value for Optimized Settings of low video quality.
        /// </summary>
        public const int LowVideoQualityBitrate = 384000;

        /// <summary>
        /// Default Max Frame rates.
        /// </summary>
        public const int MaxVideoFramesPerSecond = 30;

        /// <summary>
        /// Default value for width and height of the transcode window.
        /// </summary>
        public const int TranscodeTargetVideoHeight = 0;

        /// <summary>
        /// Default value of transcode target video width.
        /// </summary>
        public const int TranscodeTargetVideoWidth = 0;

        /// <summary>
        /// Default max height in pixels that the Device supports.
        /// </summary>
        public const int MaxSupportedVideoHeight = 0;

        /// <summary>
        /// Default Max supported width in pixels that the device supports.
        /// </summary>
        public const int MaxSupportedVideoWidth = 0;

        /// <summary>
        /// Default supported Encoders.
        /// </summary>
        public static readonly IList<string> SupportedFourCcCodes = new ReadOnlyList<string>(new string[] {"FMP4", "WMV3", "YV12", "YUY2" });

        /// <summary>
        /// Default Preferred FourCc Code for Video Encoding.
        /// </summary>
        public const string PreferredVideoEncoder = "MPEG4";

        /// <summary>
        /// Default Value for IsTrancodingEnabled's value.
        /// </summary>
        public const bool DefaultIsTrancodeEnabled = true;
    }
}
