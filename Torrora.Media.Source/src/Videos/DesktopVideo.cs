/*
 * Represents a video found by the filesystem data source, as a file item that also implements
 * IVideo with duration and audio rate properties.
 */
using Torrora.Common.Filesystem;
using Torrora.Media.FileSystem;
using Torrora.Media.Videos;
using Torrora.Media;

namespace Torrora.Media.Source.Videos
{
    public class DesktopVideo : Torrora.Media.FileSystem.FsdsFileItem, IVideo
    {
        /// <summary>
        /// Internal, so only this assembly creates these items.
        /// </summary>
        internal DesktopVideo(IMediaItemProvider owner, IFilePath filePath, ILibraryFolder parentFolder, IntegerFsdsFileItemId id)
            : base(owner, filePath, parentFolder, id)
        {
            UnsupportedTransformReason = "None";
        }

        public int AudioSampleBitrate { get; private set; }

        public int AudioBitrate { get; private set; }

        public int Duration { get; private set; }
    }
}
