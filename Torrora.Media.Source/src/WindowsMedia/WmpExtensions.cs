using System;
using System.Threading;
using static Torrora.Application.Logging.LogManager;
using WMPLib;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Application.Utilities.Constants;

namespace Torrora.Media.Source.WindowsMedia
{
    public static class WmpExtensions
    {
        // Gets a playlist by index, retrying when WMP throws while accessing the item.
        public static bool TryGetItemByIndex(this IWMPPlaylistArray array, int index, int numRetries, out IWMPPlaylist playlist)
        {
            playlist = null;
            // At least one attempt is required; zero or a negative count throws ArgumentException.
            Validate.AssertIsTrue<ArgumentException>(numRetries > 0);
            for (int i = 0; i < numRetries; i++)
            {
                try 
                {
                    // A null item ends the loop at once and is not retried; only exceptions cause
                    // a retry.
                    playlist = array.Item(index);
                    return playlist != null;
                }
                catch (Exception ex)
                {
                    FENRETOLogger.WriteExceptionToLog(ex, LogConstants.LOG_ID_UNHANDLED_EXCEPTION);
                }
                // wait 200 ms between retries
                if (i < numRetries - 1) { Thread.Sleep(200); }
            }
            return false;
        }

        // Looks up a music track by file path; WMP sometimes cannot find a music track with a matching file path
        public static bool TryGetMusicTrackByLocation(this WindowsMediaPlayer windowsMediaPlayer, IFilePath filePath, out IWMPMedia mediaItem)
        {
            mediaItem = null;

            try
            {
                // Matches on the exact original path string, so a path written differently from
                // WMP's stored sourceURL finds nothing and returns false.
                var results = windowsMediaPlayer.mediaCollection.getByAttribute("sourceURL", filePath.OriginalPath);

                // in some case sourceURL=file path is bad, like /folder/folder with no trailing /
                if (results.count > 0)
                {
                    // Only the first match is used when several items share the same sourceURL.
                    mediaItem = results[0];
                    return mediaItem != null;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and returned as false, so callers cannot tell a COM
                // failure from a missing track.
                FENRETOLogger.WriteExceptionToLog(ex, LogConstants.LOG_ID_UNHANDLED_EXCEPTION);
            }

            return false;
        }
    }
}
