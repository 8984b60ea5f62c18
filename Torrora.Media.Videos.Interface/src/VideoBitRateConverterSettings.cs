/*
 * Source and target video bitrates, a variable-bitrate switch, and a flag excluding the bitrate
 * converter stage.
 */
namespace Torrora.Media.Videos.Interface
{
    public class VideoBitrateConverterSettings
    {
        public uint SourceVideoBitrate { get; set; }

        public uint TargetVideoBitrate { get; set; }

        public bool UseVariableBitrate { get; set; }

        public bool ExcludeVideoBitrateConverter { get; set; }
    }
}
