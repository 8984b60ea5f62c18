/*
 * Describes one device's media limits through three static properties, each of which builds and
 * returns a new settings object on every read, so callers share no state and need no call order.
 * The video settings pair file extensions and FourCC codec tags with bitrate, frame-rate and
 * frame-size limits and a transcode target size.
 */
using Torrora.Common.Utilities;
using Torrora.Media.Device;
using Torrora.Media.Device.Support;
using Torrora.Media;

namespace Videos
{
    public static class BB10VideoProfile
    {
        #region Public Static Properties

        public static SupportedVideoSettings VideoSettings
        {
            get
            {
                var settings = new SupportedVideoSettings();

                // Extensions are stored without a leading dot and exactly as written, including
                // the mixed-case m4A entry.
                var extensions = new ReadOnlyList<string>(new[]
                    {
                        "3gp",
                        "3gpp",
                        "3g2",
                        "3gp2",
                        "mov",
                        "avi",
                        "asf",
                        "wmv",
                        "mp4",
                        "m4A",
                        "mpeg4",
                        "m4v",
                        "f4v"
                    });

                var fourCCCodes = new ReadOnlyList<string>(new[]
                    {
                        "AVC1",
                        "DAVC",
                        "DIVX",
                        "XVID",
                        "FMP4",
                        "MP4V",
                        "MP4S",
                        "H264",
                        "WMV3",
                        "WVC1",
                        "YV12",
                        "YUY2",
                        "DX50",
                    });

                // The high bitrate is twice the low one: 80,000,000 against 40,000,000.
                settings.HighBitrate = 80000000;
                settings.LowBitrate = 40000000;
                settings.MaxFps = 30;
                settings.MaxSupportedVideoHeight = 1200;
                settings.MaxSupportedVideoWidth = 1920;
                settings.PreferredEncoder = "H264";
                settings.SupportedDeviceExtensions = extensions;
                settings.SupportedFourCcCodes = fourCCCodes;
                // The 1920 by 1080 transcode target fits inside the 1920 by 1200 maximum supported
                // size.
                settings.TranscodeTargetVideoHeight = 1080;
                settings.TranscodeTargetVideoWidth = 1920;

                return settings;
            }
        }

        public static SupportedAudioSettings AudioSettings
        {
            get
            {
                // Only the channel count is set; every other audio setting keeps the type's
                // default.
                return new SupportedAudioSettings
                    {
                        NumberOfAudioChannels = 6
                    };
            }
        }

        public static DeviceScreenDimensions ScreenDimensions
        {
            get
            {
                return new DeviceScreenDimensions(1080, 1920);
            }
        }

        #endregion
    }
}
