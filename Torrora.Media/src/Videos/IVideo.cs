/*
 * Adds audio bitrates and a duration to the visual media item.
 */
namespace Torrora.Media.Videos
{
    public interface IVideo : IVisualMediaItem
    {
        int AudioSampleBitrate { get; }

        int AudioBitrate { get; }

        int Duration { get; }
    }
}
