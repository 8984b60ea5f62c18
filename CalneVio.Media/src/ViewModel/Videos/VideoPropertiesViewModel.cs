/*
 * Copies a VideoProperties snapshot into flat, settable display properties, narrowing the numbers
 * to float, uint and ulong. Whether the video plays natively and whether its audio contains AC3
 * come from the caller, not from the properties.
 */
#region Using
using CalneVio.Common.ViewModel;
using Torrora.Media.Videos.Interface;
#endregion

namespace CalneVio.Media.ViewModel.Videos
{
    internal sealed class VideoPropertiesViewModel : ViewModelBase
    {
        /// <summary>
        /// Values are read once here; later changes to videoProperties are not reflected, and
        /// setting these auto-properties raises no change notification.
        /// </summary>
        internal VideoPropertiesViewModel(VideoProperties videoProperties, bool videoIsSupported, bool audioContainsAC3)
        {
            VideoFramerate = (float)videoProperties.FrameRate;
            VideoHeight = (uint)videoProperties.Height;
            VideoWidth = (uint)videoProperties.Width;
            VideoBitrate = (uint)videoProperties.VideoBitRate;
            VideoFourCC = videoProperties.FourCc;
            VideoDuration = (ulong)videoProperties.DurationInSeconds;
            AudioChannelNum = (uint)videoProperties.AudioChannelCount;
            AudioSampleRate = (uint)videoProperties.AudioSampleRate;
            AudioBitrate = (uint)videoProperties.AudioBitRate;
            AudioContainsAC3 = audioContainsAC3;
            NativePlayback = videoIsSupported;
        }

        public float VideoFramerate { get; set; }
        public uint VideoHeight { get; set; }
        public uint VideoWidth { get; set; }
        public uint VideoBitrate { get; set; }
        public string VideoFourCC { get; set; }
        public ulong VideoDuration { get; set; }
        public uint AudioChannelNum { get; set; }
        public uint AudioSampleRate { get; set; }
        public uint AudioBitrate { get; set; }
        public bool AudioContainsAC3 { get; set; }
        public bool NativePlayback { get; set; }
    }
}
