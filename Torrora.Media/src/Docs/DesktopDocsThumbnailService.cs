namespace Torrora.Media.Docs
{
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Linq;
    using System.Threading;

    using Torrora.Common.Filesystem;
    using Torrora.Common.Utilities;

    using Microsoft.WindowsAPICodePack.Shell;

    using OperatingSystem = Torrora.Common.Utilities.OperatingSystem;

    public class DesktopDocsThumbnailService : IThumbnailService
    {
        private const int ExtractionFailed = unchecked((int)0x8000000A);

        private readonly OperatingSystem _operatingSystem;

        public DesktopDocsThumbnailService(OperatingSystem operatingSystem)
        {
            _operatingSystem = operatingSystem;
        }

        public Stream GetThumbnail(IMediaItem mediaItem)
        {
            return GetThumbnail(mediaItem, true);
        }

        /// <summary>
        /// Tries once more after a short pause when the shell throws; the second try passes false
        /// so there is at most one retry.
        /// </summary>
        private MemoryStream GetThumbnail(IMediaItem mediaItem, bool retryOnShellException)
        {
            var discreteMediaItem = mediaItem as IDiscreteMediaItem;
            Validate.AssertNotNull(discreteMediaItem);

            MemoryStream retVal = null;
            try
            {
                retVal = GetThumbnail(discreteMediaItem);
            }
            catch (ShellException)
            {
                // This rather ugly code path exists for a scenario where we're handling a file copy, such as an iTunes library sync.
                // In such a scenario, it is unreliable to capture the thumbnail at the time we detect a new file.  This is b/c
                // shell will still have a lock on the file as backup activities occur on it.  An error arises when we try to capture
                // the thumbnail, we then simply retry the operation once after a small enough delay to capture one the first time
                // the second attempt is made.  Initial results looked fairly promising.
                // 
                // A different solution path exists here
                // http://social.msdn.microsoft.com/Forums/en/windowsgeneraldevelopmentissues/thread/9f971f24-c1a6-4934-ba7d-a05bb98d5003
                // but even this still involves a try catch scenario as well.
                // It yields similar results.

                if (retryOnShellException)
                {
                    Thread.Sleep(250);
                    retVal = GetThumbnail(discreteMediaItem, false);
                }
            }

            // Null when there is no thumbnail or when the retry also failed.
            return retVal;
        }

        private MemoryStream GetThumbnail(IDiscreteMediaItem document)
        {
            var result = new MemoryStream();
            ShellFile shellFile = null;
            Bitmap thumbnail = null;

            try
            {
                // Before Vista no thumbnail is fetched and null is returned.
                if (_operatingSystem >= OperatingSystem.WindowsVista)
                {
                    //Discussed with Windows API Pack people and it seems the permissions are restricted only to the items
                    //that the logged in user owns. There is no quick help from API pack and we need to make sure that
                    //there is no thumbnail retrieval requested during the remote shutdown.
                    shellFile = ShellFile.FromFilePath(document.Location.FullPath.NativePath);

                    try
                    {
                        // ThumbnailOnly asks for an actual thumbnail; a type with none throws
                        // InvalidOperationException, which gives null.
                        shellFile.Thumbnail.FormatOption = ShellThumbnailFormatOption.ThumbnailOnly;
                        thumbnail = shellFile.Thumbnail.LargeBitmap;
                        thumbnail.Save(result, ImageFormat.Png);
                        result.Position = 0;
                        return result;
                    }
                    catch (InvalidOperationException)
                    {
                        return null;
                    }
                }

                return null;
            }
            catch (ShellException shellException)
            {
                // The stream is disposed on every failure path, since null is returned in its
                // place.
                result.Dispose();

                // since the media does not store the thumbnail in media.db for
                // the file with unsupported type, we will keep trying for the same
                if (shellException.ErrorCode == ExtractionFailed)
                {
                    throw;
                }
            }
            catch (Exception)
            {
                result.Dispose();
            }
            finally
            {
                // The shell file and bitmap are disposed even on success, because the PNG has
                // already been copied into the stream.
                if (shellFile != null)
                {
                    shellFile.Dispose();
                }

                if (thumbnail != null)
                {
                    thumbnail.Dispose();
                }
            }

            return null;
        }

        public MemoryStream GetAlbumArt(IMediaItem mediaItem)
        {
            throw new NotSupportedException();
        }
    }
}
