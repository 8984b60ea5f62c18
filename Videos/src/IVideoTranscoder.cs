/*
 * Declares what a video transcoder offers: thumbnails, video info read from a file item or from a
 * media reference plus path, a profile-driven transcode with progress events, and stopping.
 */
using System;
using System.Drawing;
using Torrora.Common.Filesystem;
using Torrora.Media;
using Torrora.Media.DataAccess.Accessors;
using Torrora.Media.Videos.Interface;

namespace Videos
{
    public interface IVideoTranscoder
    {
        // Events
        event EventHandler<TranscodeProgressEventArgs> TranscodeProgressUpdated;

        // Methods
        Bitmap GetVideoThumbnail(IFilePath videoFilePath, int width, int height, int offSetInSeconds, int requestedHeight);
        VideoInfo GetVideoInfo(IFsdsFileItem video);
        VideoInfo GetVideoInfo(IMediaRef videoId, IFilePath videoFilePath);
        TranscodeResult Transcode(TranscodeProfile transcodeProfile);
        void StopTranscoding();
    }
}
