/*
 * Builds the path of a folder.jpg file beside a track's file, or returns null when the track has
 * no full path.
 */
using Torrora.Common.Filesystem;


namespace Torrora.Media.Music
{
    public static class MusicTrackExtension
    {
        public static IFilePath FolderJpgFilePath(this IMusicTrack track)
        {
            IFullPath fullPath = track.FullPathOrNull();
            return fullPath == null ? null : fullPath.Parent.Combine<IFilePath>("folder.jpg");
        }
    }
}
