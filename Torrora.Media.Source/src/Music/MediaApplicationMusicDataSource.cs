using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;
using CalneVio.Common.Extensions;
using Torrora.Media.Music;
using Torrora.Media.Source.TLE;

namespace Torrora.Media.Source.Music
{
 /// <summary>
  /// Base class for music data sources in the media application. Allows new tracks and playlists to be merge with the 
  /// original library, without modifying the original library (no stateful changes to the device).
  /// </summary>
  public abstract class MediaApplicationMusicDataSource : MusicDataSource
  {
    /// <summary>
    /// Holds imported tracks and playlists that have not yet shown up in the device library,
    /// persisted per media source.
    /// </summary>
    private readonly DataSourceSnapshot _pendingAdditionsSnapshot;
    private MusicLibrary _pendingAdditionsLibrary;
    private readonly Object _pendingAdditionsLock = new Object();

    protected MediaApplicationMusicDataSource(MediaSource mediaSource)
    {

      //Snapshot file that stores imported tracks and playlists that have not yet synced
      _pendingAdditionsSnapshot = new DataSourceSnapshot(mediaSource,
                          MediaSyncConstantFolders.ApplicationData.ChildFileWithExtension("PendingLibrary" + mediaSource, "tle"));
      //initialize and load the pending library
      LoadPendingAdditionsLibrary(CancellationToken.None);

    }

    private void LoadPendingAdditionsLibrary(CancellationToken token)
    {
      lock (_pendingAdditionsLock)
      {
        // A null load result means no snapshot was read, so an empty library is used and later
        // merges return the full library unchanged.
        var tleResult = _pendingAdditionsSnapshot.Load(token);
        _pendingAdditionsLibrary = (tleResult != null) ? tleResult.MusicLibrary : new MusicLibrary();
      }
    }

    /// <summary>
    /// Merges pending imports into the library passed in and returns that same instance, mutated;
    /// pending entries that already appear there are dropped from the snapshot.
    /// </summary>
    protected IMusicLibrary GetLibraryWithPendingImports(MusicLibrary fullLibrary)
    {
      lock (_pendingAdditionsLock)
      {
        //if there are no tracks or playlists in the pending library, return the library straight away
        if (_pendingAdditionsLibrary == null || (_pendingAdditionsLibrary.TrackCount == 0 && _pendingAdditionsLibrary.Playlists.Count() == 0))
          return fullLibrary;

        //flag that gets raised if any of the tracks from the pending library have been added to the main library
        var librarySaveRequired = false;

        //this is a playlist of *all* the tracks in the library, and if it exists in this setup, we add the new tracks to it (as we only just successfully loaded the library)
        var libraryPlaylist = fullLibrary.GetAllMediaItemList() as MusicPlaylist;
        // Out targets for TryGetMediaItemByPath; only the playlist lookup uses the found item.
        IMediaItem foundPendingTrack;
        IMediaItem foundLibraryTrackForPlaylist;

        //copy the tracks from the holding library into the main library, but only if they don't already exist
        var tracksInPendingLibrary = new List<IMusicTrack>(_pendingAdditionsLibrary.Tracks);
        // Iterates a copy because matched tracks are removed from the pending library inside the
        // loop.
        foreach (var pendingTrack in tracksInPendingLibrary)
        {
          //check that the track doesnt already exist in the main library
          //its location is both the only pointer and the more accurate test
          if (fullLibrary.TryGetMediaItemByPath(pendingTrack.FilePath, out foundPendingTrack))
          {
            //This track already exists, so presumably it got synced to the device
            //REMOVE it from the holding library
            _pendingAdditionsLibrary.RemoveTrack((MusicTrack)pendingTrack);
            // Only removals change the pending library, so only they force a save or delete of the
            // snapshot.
            librarySaveRequired = true;
          }
          else
          {
            //add it to the main library
            MusicTrack newTrack = (MusicTrack)pendingTrack;
            // The pending track instance itself is added, so the same object ends up in both
            // libraries.
            fullLibrary.AddTrack(newTrack);


            //and add it to the 'all songs' playlist, if one exists
            if (libraryPlaylist != null)
            {
                // The false argument is passed the same way everywhere tracks are added to
                // playlists here.
                libraryPlaylist.AddTrack(pendingTrack, false);
            }
          }
        }


        // From all the playlists, add newly imported tracks
        var playlistsInPendingLibrary = new List<IMusicPlaylist>(_pendingAdditionsLibrary.Playlists);
        // Iterates a copy because matched playlists are removed from the pending library inside
        // the loop.
        foreach (var playlist in playlistsInPendingLibrary)
        {
          var pendingPlaylistName = playlist.Name;
          // Playlists match by name only, so a pending playlist whose name equals any library
          // playlist is dropped even if its tracks differ.
          if (fullLibrary.Playlists.Any(p => p.Name == pendingPlaylistName))
          {
            //Playlist already exists, so assume it has been synced to device
            _pendingAdditionsLibrary.RemovePlaylist(playlist);
            librarySaveRequired = true;
          }
          else
          {
            //copy the playlist into the library, it is a *new* playlist , not a modification
            var newPlaylist = new MusicPlaylist(playlist.Id, playlist.Name, playlist.IsEditable);
            // Tracks are resolved by file path against the merged library, so the playlist points
            // at library instances and silently skips tracks not present there.
            foreach (var track in playlist.Tracks)
            {
              //add the track, but only if it exists in the main library
              if (fullLibrary.TryGetMediaItemByPath(track.FilePath, out foundLibraryTrackForPlaylist))
              {
                newPlaylist.AddTrack(foundLibraryTrackForPlaylist as IMusicTrack, false);
              }
            }
            fullLibrary.AddPlaylist(newPlaylist);
          }
        }

        //if anything has changed, save the pending library
        if (librarySaveRequired)
        {
          //If there are no tracks or playlists saved in pending library, delete the snapshot file
          if (_pendingAdditionsLibrary.TrackCount == 0 && (_pendingAdditionsLibrary.Playlists.Count() == 0))
          {
            // With nothing left pending, the file is removed instead of saving an empty snapshot.
            _pendingAdditionsSnapshot.SnapshotFile.TryDelete();
          }
          else
          {
            _pendingAdditionsSnapshot.Save(_pendingAdditionsLibrary);
          }
        }
        return fullLibrary;
      }
    }


    /// <summary>
    /// Adds pending tracks to the library
    /// </summary>
    /// <param name="tracks"></param>
    /// <param name="playlists"></param>
    public void AddPendingTracks(IEnumerable<MusicTrack> tracks, DeviceImportedPlaylist[] playlists)
    {
      lock (_pendingAdditionsLock)
      {
        // Keyed by track id so a track that is both imported directly and listed in a playlist is
        // added to the pending library once; a duplicate id among the direct tracks throws here.
        var allTracks = new Dictionary<IntegerTrackId, MusicTrack>();

        foreach (MusicTrack track in tracks)
        {
          _pendingAdditionsLibrary.AddTrack(track);
          allTracks.Add(track.Id, track);
        }
        foreach (DeviceImportedPlaylist playlist in playlists)
        {
          // Prefers the device's native playlist id when the device supplied one.
          var playlistId = playlist.NativePlaylistId.HasValue ? playlist.NativePlaylistId.Value : playlist.Id;
          var musicPlaylist = new MusicPlaylist(new IntegerPlaylistId(playlistId), playlist.Name, true);

          //copy the tracks
          foreach (SerializableMusicTrack deviceTrack in playlist.Tracks)
          {
            var track = SerializationHelper.ToMusicTrack(deviceTrack);
            if (!allTracks.ContainsKey(track.Id))
            {
              allTracks.Add(track.Id, track);
              _pendingAdditionsLibrary.AddTrack(track);
            }
            // Playlist entries use the deserialized track even when an equal id was already added,
            // so the playlist may hold a different instance than the pending library.
            musicPlaylist.AddTrack(track, false);
          }
          _pendingAdditionsLibrary.AddPlaylist(musicPlaylist);
        }

        // Save the library to disk
        _pendingAdditionsSnapshot.Save(_pendingAdditionsLibrary);
      }
      // Parent class need to know that library has changed
      TaskWithLogging.StartNew(() => OnLibraryChanged(this, EventArgs.Empty), "Pending Tracks Added", TaskCreationOptions.None);
    } /////////////End of AddPendingTracks

    #region "Loading databases" 

    /// <summary>
    /// Start a task that builds the 'real' library (the one the hardware is currently synced to, which could be itunes), and loads it into memory,
    /// then raises the appropriate event.
    /// </summary>
    private void StartLibraryLoadInBackground()
    {
      if(IsDisabled)
        return;

      // The last dot-separated part of ToString names the background task.
      var splitNamespaceName = this.ToString().Split('.');
      TaskWithLogging.StartNew(
        () =>
        {
          //we have already loaded the tle-based one (the 'snapshot'), so start by raising the start event
          LibraryLoadStatusUpdate(this, new LibraryLoadProgressEventArgs(0, LibraryLoadProgress.Start));

          //now we have the full library, ask for a library changed event from the base, which loads the full library synchronously
          OnLibraryChanged(this, EventArgs.Empty);

          //All done
          LibraryLoadStatusUpdate(this, new LibraryLoadProgressEventArgs(0, LibraryLoadProgress.Complete));
        }, string.Format("First_{0}_Library_Load_After_Loading_From_TLE", splitNamespaceName[splitNamespaceName.Length - 1]), TaskCreationOptions.LongRunning);
    }


    /// <summary>
    /// Loads the library from file if one exists
    /// If not, a music music library will be constructed 
    /// This method will raise events if the library needs loading in the back-ground
    /// </summary>
    /// <param name="cancellationToken">Token used to cancel the load</param>
    public override void LoadDataSource(CancellationToken cancellationToken)
    {
      // The snapshot gives a fast first library; when present the full load runs in the
      // background, otherwise the full load runs in this call.
      var dataSourceSnapshotManager = new DataSourceSnapshotManager();
      var snapshot = dataSourceSnapshotManager.LoadSnapshot(MediaSource);
      var tleReaderMetaResult = snapshot.Load(cancellationToken);

      //Check if a tle snapshot exists
      if (tleReaderMetaResult != null)
      {
        //set the library, and notify that it has updated. This gives the UI something to attempt to show straight away, even if we havent yet loaded the 'real' library and raised an event				
        _library = GetLibraryWithPendingImports(tleReaderMetaResult.MusicLibrary);

        //now start the task that attempts to load the full library
        StartLibraryLoadInBackground();
      }
      else
      {
        //we must construct the 'real' library, and send notifications as we go along, by calling the base method
        LoadOriginalDataSource();
      }
    } 

#endregion //"Loading databases"    //////////////////////////

  }
}
