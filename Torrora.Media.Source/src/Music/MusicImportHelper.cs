using System;
using System.Collections.Generic;
using System.Linq;
using static Torrora.Application.Logging.LogManager;
using Torrora.Application.Utilities.Constants;
using CalneVio.Common.Utils;
using Torrora.Media.Music;

namespace Torrora.Media.Source.Music
{
  /// <summary>
  /// Contains helper methods for importing music through the hardware interface
  /// </summary>
  public static class MusicImportHelper
  {
    /// <summary>
    /// Imports music to the device
    /// </summary>
    /// <param name="mediaSource">The source of the music data to import</param>
    /// <param name="musicTracks">The music tracks to import</param>
    /// <param name="playlistsToImport">The playlists to import</param>
    /// <returns>The import result</returns>
    public static MusicImportResult ImportMusic(MediaSource mediaSource, IEnumerable<SerializableMusicTrack> musicTracks, List<DeviceImportedPlaylist> playlistsToImport)
    {
      // Can throw CommunicationException after the last failed retry; only a null channel maps to
      // FailureDest.
      IMusicImportServer importServer = GetMusicImportServer();
      if (importServer != null)
      {
        // Import
        return importServer.ImportMusic(mediaSource, musicTracks.ToArray(), playlistsToImport.ToArray());
      }

      return MusicImportResult.FailureDest; // server is not available, device probably not synced
    }


    /// <summary>
    /// Attempts to fetch album art from the network.  This is generally triggered after a music import, in case we don't have cached art for a track/album.
    /// </summary>
    public static void TryFetchAlbumArt()
    {
      try
      {
        // All exceptions, including channel failures, are logged and swallowed so a failed art
        // fetch never reaches the caller.
        var importServer = GetMusicImportServer();
        if (importServer != null)
        {
          // Attempt to fetch album art.  This will block until the server is done attempting to fetch album art for anything it can.
          importServer.FetchAlbumArt();
        }
      }
      catch (Exception ex)
      {
        FENRETOLogger.WriteExceptionToLog(ex, LogConstants.LOG_ID_ALBUM_ART_CACHE);
      }
    }


    /// <summary>
    /// Up to 5 attempts with 500 ms between them, about 2.5 s worst case; returns null if no
    /// channel was obtained and rethrows only on the final communication failure.
    /// </summary>
    private static IMusicImportServer GetMusicImportServer()
    {
      IMusicImportServer importServer = null;
      //retrying helps in some cases
      const int MAX_RETRIES = 5;
      for (int i = 0; i < MAX_RETRIES; i++)
      {
        try
        {
          // The factory is disposed when the block exits even though the channel it produced is
          // returned.
          using (ChannelFactoryClient<IMusicImportServer> serverFactory = new ChannelFactoryClient<IMusicImportServer>(WcfUriBuilder.GenerateUri("Torrora.MusicImportManager").ToString()))
          {
            if (serverFactory.TryGetChannel(out importServer))
            {
              return importServer;
            }
          }
        }
        catch (System.ServiceModel.CommunicationException)
        {
          if (i == MAX_RETRIES - 1)
            throw;
        }

        System.Threading.Thread.Sleep(500);
      }

      return importServer;
    }


  }
}
