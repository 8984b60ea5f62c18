/*
 * Lists the four kinds of change to a video list: new, existing, renamed, removed.
 */
namespace Torrora.Media.Source.Videos
{
    public enum VideoListChangeType
    {
        NewVideoList,
        ExistingVideoList,
        RenamedVideoList,
        RemovedVideoList
    }
}
