/*
 * Target output height and width, plus a flag excluding the image scaler stage.
 */
namespace Torrora.Media.Videos.Interface
{
    public class ImageScalerSettings
    {
        public uint TargetHeight { get; set; }

        public uint TargetWidth { get; set; }

        public bool ExcludeImageScaler { get; set; }
    }
}
