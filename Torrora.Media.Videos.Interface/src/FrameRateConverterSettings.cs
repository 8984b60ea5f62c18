/*
 * Source and target frame rates, plus a flag excluding the frame-rate converter stage.
 */
namespace Torrora.Media.Videos.Interface
{
    public class FrameRateConverterSettings
    {
        public double SourceFrameRate { get; set; }

        public double TargetFrameRate { get; set; }

        public bool ExcludeFrameRateConverter { get; set; }
    }
}
