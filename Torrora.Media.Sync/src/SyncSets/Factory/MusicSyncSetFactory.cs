/*
 * Builds the music sync set for one destination from four parts: tracks, playlists and album art
 * (each pairing a size-on-disk calculator with a filter), plus a folder tree that counts the space
 * the destination folders take. Every part gets the same root-folder list and assigned paths, so
 * all of them measure against the same roots. Each item part gets its own SyncSetContext. The
 * contexts differ only in their file size calculator, which sets how big one item is counted on
 * disk.
 */
using System.Collections.Generic;
using Torrora.Media.Music;
using Torrora.Common.Filesystem;
using Torrora.Media.DataAccess.Accessors;
using Torrora.Media.Sync.SyncProviders;
using Torrora.Media.Sync.SyncSets.Components;
using Torrora.Media.Sync.SyncSets.Components.Calculator;
using Torrora.Media.Sync.SyncSets.Components.Calculator.FileSize;
using Torrora.Media.Sync.SyncSets.Components.Filter;
using Torrora.Media.Sync.SyncSets.Components.Filter.Music;
using Torrora.Media.Sync.SyncSets.Folder;

namespace Torrora.Media.Sync.SyncSets.Factory
{
  public class MusicSyncSetFactory
  {
    public ISyncSet Create(IDestinationAssignedPaths assignedPaths)
    {
      // The roots are read once here and the same list is handed to all four parts.
      IList<IFolderPath> rootFolders = assignedPaths.GetRootFolderPaths(false);

      ISyncSetItems<IMusicTrack> trackSyncSet = GetTrackSyncSet(rootFolders, assignedPaths);
      ISyncSetItems<IMusicPlaylist> playlistSyncSet = GetPlaylistSyncSet(rootFolders, assignedPaths);
      // Album art is tracked per track, so this set is typed on IMusicTrack like the track set.
      ISyncSetItems<IMusicTrack> albumArtSyncSet = GetAlbumArtSyncSet(rootFolders, assignedPaths);
      // Typing the folder tree on IMusicTrack makes every SyncFolder charge 256 thumbnail bytes
      // per file placed in it.
      FolderSyncSet folderSyncSet = new FolderSyncSet(typeof (IMusicTrack), rootFolders, assignedPaths);
      return new MusicSyncSet(trackSyncSet, playlistSyncSet, albumArtSyncSet, folderSyncSet);
    }

    private ISyncSetItems<IMusicTrack> GetAlbumArtSyncSet(IList<IFolderPath> rootFolders, IDestinationAssignedPaths assignedPaths)
    {
      // Album art is sized by its own calculator. The rest of this context matches the track set's
      // context.
      IFileSizeCalculator fileSizeCalculator = new AlbumArtFileSizeCalculator();
      ISyncSetContext context = new SyncSetContext
                                  {
                                    RootFolders = rootFolders,
                                    AssignedPaths = assignedPaths,
                                    FileSizeCalculator = fileSizeCalculator
                                  };
      ISizeOnDiskCalculator sizeOnDiskCalculator = new SizeOnDiskCalculator(context);

      ISyncSetFilter<IMusicTrack> enabledFilter = new SyncSetDefaultFilter<IMusicTrack>(context);
      // Only the album-art set combines two filters. The default filter built on the same context
      // is passed in together with an AlbumArtCandidates source.
      ISyncSetFilter<IMusicTrack> filter = new SyncSetAlbumArtFilter(enabledFilter, new AlbumArtCandidates());

      return new SyncSetItems<IMusicTrack>(sizeOnDiskCalculator, filter);
    }

    private ISyncSetItems<IMusicPlaylist> GetPlaylistSyncSet(IList<IFolderPath> rootFolders, IDestinationAssignedPaths assignedPaths)
    {

      // Playlists get their own size calculator but use the plain default filter.
      IFileSizeCalculator fileSizeCalculator = new PlaylistFileSizeCalculator();
      ISyncSetContext context = new SyncSetContext
                                  {
                                    RootFolders = rootFolders,
                                    AssignedPaths = assignedPaths,
                                    FileSizeCalculator = fileSizeCalculator
                                  };
      ISizeOnDiskCalculator sizeOnDiskCalculator = new SizeOnDiskCalculator(context);

      ISyncSetFilter<IMusicPlaylist> filter = new SyncSetDefaultFilter<IMusicPlaylist>(context);

      return new SyncSetItems<IMusicPlaylist>(sizeOnDiskCalculator, filter);
    }

    private ISyncSetItems<IMusicTrack> GetTrackSyncSet(IList<IFolderPath> rootFolders, IDestinationAssignedPaths assignedPaths)
    {
      // Track files are counted with the default calculator, with no album-art or playlist
      // handling.
      IFileSizeCalculator fileSizeCalculator = new DefaultFileSizeCalculator();
      ISyncSetContext context = new SyncSetContext
                                  {
                                    RootFolders = rootFolders,
                                    AssignedPaths = assignedPaths,
                                    FileSizeCalculator = fileSizeCalculator
                                  };
      ISizeOnDiskCalculator sizeOnDiskCalculator = new SizeOnDiskCalculator(context);

      ISyncSetFilter<IMusicTrack> filter = new SyncSetDefaultFilter<IMusicTrack>(context);
      
      return new SyncSetItems<IMusicTrack>(sizeOnDiskCalculator, filter);
    }
  }
}
