/*
 * Holds a model's video limits and transcoding targets as plain auto-properties with no checks, so
 * each value is whatever a caller last assigned.
 */
using System;
using System.Collections.Generic;

namespace Torrora.Media.Device.Support
{
    /// <summary>
    /// Type representing video settings for known device models or capability table setting.
    /// </summary>
    public class SupportedVideoSettings
    {
        /// <summary>
        /// Supported device extentions. Represents codec types.
        /// </summary>
        public IList<String> SupportedDeviceExtensions
        {
            // The list is null until assigned, as is SupportedFourCcCodes, so readers must handle
            // null.
            get;
            set;
        }

        public int HighBitrate
        {
            get;
            set;
        }

        public int LowBitrate
        {
            get;
            set;
        }

        public int MaxFps
        {
            get;
            set;
        }

        public int TranscodeTargetVideoHeight
        {
            get;
            set;
        }
        
        public int TranscodeTargetVideoWidth
        {
            get;
            set;
        }

        /// <summary>
        /// Nothing ties these maxima to the transcode target height and width, and the class does
        /// not check that the targets fit within them.
        /// </summary>
        public int MaxSupportedVideoHeight
        {
            get;
            set;
        }

        public int MaxSupportedVideoWidth
        {
            get;
            set;
        }

        public IList<String> SupportedFourCcCodes
        {
            get;
            set;
        }

        public String PreferredEncoder
        {
            get;
            set;
        }

        /// <summary>
        /// Reads as false when never set, just as the int properties read as zero.
        /// </summary>
        public bool DefaultIsTrancodeEnabled
        {
            get;
            set;
        }
    }
}
