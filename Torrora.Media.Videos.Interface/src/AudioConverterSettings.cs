/*
 * Plain settings holder: target audio channel count and a flag excluding the audio converter.
 */
namespace Torrora.Media.Videos.Interface
{
    public class AudioConverterSettings
    {
        public int TargetAudioChannels { get; set; }

        public bool ExcludeAudioConverter { get; set; }
    }
}
