/*
 * Runs the music-specific parts of a desktop-to-device sync around a MusicCommandGenerator.
 * CreateAutofillPlaylist uses AutofillSelectionStrategy to fill a virtual playlist and makes it
 * the selection. FinalizeSync removes that playlist again, refreshes drive space information, logs
 * it and then calls the base finalization. DeleteTemporaryFiles removes M3U and thumbnail files
 * and per-library log files from the application data folder. _autofillPlaylist is the state
 * shared between CreateAutofillPlaylist and FinalizeSync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Media.Common;
using Torrora.Media.CommandRunner;
using Torrora.Media.CommandRunner.SyncEvents;
using Torrora.Media.Device;
using Torrora.Media.Music;
using Torrora.Media.Source.Music;
using Torrora.Media.Sync.MobileMediaSync;
using Torrora.Media.Sync.SyncProviders;
using Torrora.Media.Sync.SyncProviders.Desktop.Source;
using Torrora.Media.Transport;

namespace Torrora.Media.Sync.SyncControllers.DesktopToDevice.Music
{
    internal sealed class MusicSynchronizer : Synchronizer
    {
        #region Fields

        /// <summary>
        /// Set by CreateAutofillPlaylist; a non-null value makes FinalizeSync remove the playlist
        /// from the library.
        /// </summary>
        private MusicPlaylist _autofillPlaylist;
        /// <summary>
        /// Fixed id given to every autofill playlist this class creates.
        /// </summary>
        private readonly IntegerPlaylistId AutofillPlaylistId = new IntegerPlaylistId(2147483647);

        #endregion

        #region constructor

        internal MusicSynchronizer(ISyncSourceProvider sourceProvider, ISyncDestinationProvider destinationProvider,
            SyncEventManager syncEventManager, ProgressDataEventManager progressDataEventManager)
            : base(sourceProvider, destinationProvider)
        {
            // No SyncCommands is handed on: the generator builds its own on the progress manager it
            // makes, which is the one the transport's copy progress and the sync tally use.
            _commandGenerator = new MusicCommandGenerator(sourceProvider, destinationProvider,
                new FileChecksum(), null, syncEventManager);
        }

        #endregion

        #region methods

        protected override void FinalizeSync()
        {
            Validate.NotDisposed(this);
            // Cleared before anything that can fail, so the synchronizer is no longer marked
            // prepared even if later steps throw.
            _isPrepared = false;
            try
            {
                // Drive refresh runs only on a ready drive. DriveNotReadyException is logged and
                // swallowed so that playlist removal and base.FinalizeSync still run.
                if (Drive != null && Drive.IsReady)
                {
                    Drive.UpdateDriveInfo(SpaceNotifyPolicy.UpdateOnThreshold);
                    Drive.EnableDriveSpaceWatcher(true);
                }
            }
            catch (DriveNotReadyException e)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_DISCONNECT);
            }

            if (_autofillPlaylist != null)
            {
                var musicLibrary = Selector.Source.Library as MusicLibrary;
                if (musicLibrary != null)
                {
                    musicLibrary.RemoveVirtualPlaylist(_autofillPlaylist);
                }
            }

            if (Drive != null)
            {
                DesktopSyncLogger.LogAvailableSpace(Drive);
            }

            // Base finalization runs last, after the music-specific cleanup.
            base.FinalizeSync();
        }

        protected override void DeleteTemporaryFiles()
        {
            IFolderPath appManagerFile = MediaSyncConstantFolders.ApplicationData;
            try
            {
                string libraryIdString = ((IntegerLibraryId)((IMediaItem)Selector.Source.Library).Id).ToFileNameString();
                IFilePath mainThreadNameLogFile = appManagerFile.ChildFileWithExtension(libraryIdString, "txt");
                // The two log files are named by library id: <id>.txt and <id>_BBThumbs.txt.
                string bbThumbsFileName = string.Format("{0}_{1}", libraryIdString, "BBThumbs");
                IFilePath bbThumbsNameLogFile = appManagerFile.ChildFileWithExtension(bbThumbsFileName, "txt");
                if (appManagerFile.Exists)
                {
                    // All m3u and bbthumbs files returned for the folder are deleted, not only
                    // those of this library.
                    foreach (
                        IFilePath m3uFile in appManagerFile.GetChildFilesWithExtensions(new string[] {"m3u"}))
                    {
                        m3uFile.TryDelete();
                    }

                    foreach (
                        IFilePath bbThumbsFile in
                            appManagerFile.GetChildFilesWithExtensions(new string[] {"bbthumbs"}))
                    {
                        bbThumbsFile.TryDelete();
                    }

                    if (bbThumbsNameLogFile.Exists)
                    {
                        bbThumbsNameLogFile.TryDelete();
                    }

                    if (mainThreadNameLogFile.Exists)
                    {
                        mainThreadNameLogFile.TryDelete();
                    }
                }
            }
            catch (System.IO.IOException ex)
            {
                HandleGenericSyncError(DataTransportStatus.StatusMessage.FatalError,
                    LogConstants.LOG_ID_SYNCH_LOCAL_IO_ERROR,
                    LogConstants.LOG_MSG_SYNC_INTERRUPTED_ERROR + " unable to remove temp files");

                throw new DataTransportException(
                    new DataTransportStatus(DataTransportStatus.StatusMessage.FatalError), ex);
            }
        }

        protected override void CreateAutofillPlaylist(IMemoryInformation memInfo)
        {
            int maxTracks = MobileMediaSyncTrackCountHelper.GetMaximumAllowedTrackCount(Device);
            var selectedMusicTracks = Selector.GetSelectedMediaItems<IMusicTrack>().ToList();
            // The capacity manager gets GetCopy() of the active sync set, unlike the command
            // generator, which fills an empty set and adopts it.
            var autofillCapacityManager = new SyncAutofillCapacityManager<IMusicTrack>(
                _destinationProvider.ActiveSyncSet.GetCopy(), memInfo,
                selectedMusicTracks.Count, maxTracks);

            IDictionary<IntegerMediaId, IMusicTrack> autofillSelection =
                AutofillSelectionStrategy.AutofillSelection(new TrackChooser(),
                    autofillCapacityManager, _destinationProvider.Compatibility, selectedMusicTracks,
                    Selector.Source.Library);

            // The playlist is built even if the library is not a MusicLibrary; it then gets a null
            // library, and the selection step below is skipped.
            _autofillPlaylist = new MusicPlaylist((Selector.Source.Library as MusicLibrary), AutofillPlaylistId,
                LocalizedResources.Instance.Strings.AutofillName, false, false);

            foreach (IMusicTrack track in autofillSelection.Values)
            {
                _autofillPlaylist.AddTrack(track.Id, false);
            }
            // With the selection itself as the pool, the selection is cleared so that only the
            // autofill playlist remains selected.
            if (autofillCapacityManager.AutofillSelectionType == AutofillSelectionType.AutofillSelectedItems)
            {
                // deselect all the music that's currently selected in the library so only the automatically selected playlist will be seen
                Selector.Clear();
            }

            MusicLibrary musicLibrary = Selector.Source.Library as MusicLibrary;
            // The playlist is selected only if the library accepts it. _autofillPlaylist is still
            // kept either way, so FinalizeSync tries to remove it.
            if (musicLibrary != null && musicLibrary.TryAddVirtualPlaylist(_autofillPlaylist))
            {
                Selector.SelectItem(_autofillPlaylist);
            }
        }

        #endregion

        #region Properties

        protected override IMediaSelector Selector
        {
            // Null when there is no source provider.
            get { return _sourceProvider == null ? null : _sourceProvider.Selector; }
        }

        #endregion
    }
}
