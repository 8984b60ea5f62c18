/*
 * Produces video thumbnails as streams, taking the shell thumbnail on Windows 7 or later and
 * running an external helper through DirectShowThumbnailHelper on earlier systems. Failures on the
 * shell path yield null.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using Microsoft.WindowsAPICodePack.Shell;
using Torrora.Common.Utilities;

namespace Torrora.Media.Videos
{
    public class DesktopVideoThumbnailService : IThumbnailService
    {
        private readonly global::Torrora.Common.Utilities.OperatingSystem _operatingSystem;

        public DesktopVideoThumbnailService(global::Torrora.Common.Utilities.OperatingSystem operatingSystem)
        {
            _operatingSystem = operatingSystem;
        }

        /// <summary>
        /// Returns a BMP stream the caller must dispose, or null on failure. The stream is rewound
        /// to its start.
        /// </summary>
        public Stream GetThumbnail(IMediaItem mediaItem)
        {
            // Windows 7 or later uses the shell; older systems run the external helper executable.
            if (_operatingSystem >= global::Torrora.Common.Utilities.OperatingSystem.Win7)
            {
                ShellFile shellFile = null;
                // Allocated only on the shell path; the catch disposes it on failure.
                var memoryStream = new MemoryStream();
                try
                {
                    shellFile = ShellFile.FromFilePath(mediaItem.Location.FullPath.OriginalPath);
                    shellFile.Thumbnail.FormatOption = ShellThumbnailFormatOption.ThumbnailOnly;
                    // Saved as BMP; the helper's output file also has a bmp extension.
                    shellFile.Thumbnail.LargeBitmap.Save(memoryStream, ImageFormat.Bmp);
                    memoryStream.Position = 0;
                    return memoryStream;
                }
                catch (Exception)
                {
                    memoryStream.Dispose();
                }
                finally
                {
                    if (shellFile != null)
                    {
                        // Runs after the return too, so the shell file is always released.
                        shellFile.Dispose();
                    }
                }
            }
            else
            {
                // The helper returns null on its own failures; exceptions it throws are not caught
                // here.
                return DirectShowThumbnailHelper.GetThumbnailForVideo(mediaItem);
            }
            // Reached only when the shell path failed and the catch ran.
            return null;
        }

        public MemoryStream GetAlbumArt(IMediaItem mediaItem)
        {
            throw new NotSupportedException();
        }
    }
}
