using System.Collections.Generic;
using System.IO;
using Torrora.Common.Filesystem;
using CalneVio.Services.Tasks;
using Torrora.Media.Format.TLE;
using Torrora.Media.Music;
using Torrora.Media.Sync.MobileMediaSync;
using Torrora.Media.Sync.SyncControllers;
using Torrora.Media.Sync.SyncProviders;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;

namespace Torrora.Media.Sync.Listener {
    /// <summary>
    /// Builds the library file sent to one device, archives it under its checksum and tracks the
    /// baseline hash that later incremental syncs diff against.
    /// </summary>
    public class DeviceLibraryUpdater {
        private readonly TleArchiver _archiver;
        private readonly IContentCompatibility _compatibility;
        private readonly IMobileMediaSyncDisconnectedConfigurationManager _configurationManager;
        private readonly uint _devicePin;
        private readonly MediaSource _mediaSource;
        private readonly IMusicLibrary _musicLibrary;
        private readonly IList<IMusicTrack> _selectedItems;
        private readonly int _maxTrackCount;

        public DeviceLibraryUpdater(IMobileMediaSyncDisconnectedConfigurationManager configurationManager, uint devicePin, IContentCompatibility compatibility, IList<IMusicTrack> selectedItems, MediaSource mediaSource, IMusicLibrary musicLibrary) {
            _configurationManager = configurationManager;
            _musicLibrary = musicLibrary;
            _mediaSource = mediaSource;
            _selectedItems = selectedItems;
            _compatibility = compatibility;
            _devicePin = devicePin;
            _musicLibrary = musicLibrary;
            _archiver = new TleArchiver(devicePin, musicLibrary.Id);
            // The track cap depends on the Java apps version the device last reported, so it is
            // fixed for the life of this instance.
            _maxTrackCount = MobileMediaSyncTrackCountHelper.GetMaximumAllowedTrackCount(configurationManager.GetJavaAppsVersion(devicePin));
        }

        public IMusicLibrary GetReducedLibraryForDevice() {
            ReducedMusicLibraryBuilder builder =
                new ReducedMusicLibraryBuilder(_musicLibrary, _compatibility, new TrackChooser(), _maxTrackCount);
            return builder.Build(_selectedItems);
        }

        /// <summary>
        /// Writes the device library to the stream, then archives the full library always, the
        /// device library only when its hash differs, and the incremental library when given.
        /// Returns false only on an IOException, in which case deviceMd5 may be null or already
        /// set.
        /// </summary>
        private bool SyncAndArchiveLibrary(IMusicLibrary libraryForDevice, IMusicLibrary incrementalMusicLibrary, IntegerLibraryId libraryId, Stream stream, IDictionary<IntegerAlbumId, int> albumsWithArt, ICancelable task, out string deviceMd5) {
            deviceMd5 = null;
            TLEWriter tleWriter = new TLEWriter(libraryForDevice, libraryId, _mediaSource, _compatibility.Capability);
            try {
                tleWriter.WriteToTLE(stream, TlePrintOptions.PrintMobileApp, albumsWithArt, task, TleVideoInclusion.TrackedOutVideos);
                // The checksum is read from the start of the data just written, so the stream must
                // be seekable.
                stream.Position = 0;
                FileChecksum fileChecksum = new FileChecksum();
                deviceMd5 = fileChecksum.GetChecksum(stream);
                string fullTleHash;
                // Reference equality: when no reduction happened the device file is the full
                // library, so its checksum is reused instead of generating a second hash.
                if (_musicLibrary == libraryForDevice) {
                    fullTleHash = deviceMd5;
                } else {
                    var fullTleWriter = new TLEWriter(_musicLibrary, libraryId, _mediaSource, _compatibility.Capability);
                    fullTleHash = fullTleWriter.GenerateTLEHash(albumsWithArt);
                }
                _configurationManager.SetLibraryHash(_devicePin, fullTleHash, deviceMd5);
                // The full library archive is keyed by the device checksum, which is the key
                // GenerateLibrariesForUpdate later looks up as the baseline hash.
                _archiver.ArchiveTle(_musicLibrary, libraryId, _mediaSource, albumsWithArt, deviceMd5, TleArchiveType.FullLibrary);
                if (deviceMd5 != fullTleHash) {
                    // Archive individual device library only if it's different than full library
                    _archiver.ArchiveTle(libraryForDevice, libraryId, _mediaSource, albumsWithArt, deviceMd5, TleArchiveType.DeviceLibrary);
                }
                if (incrementalMusicLibrary != null) {
                    _archiver.ArchiveTle(incrementalMusicLibrary, libraryId, _mediaSource, albumsWithArt, deviceMd5, TleArchiveType.Incremental);
                }
                return true;
            } catch (IOException ex) {
                LogManager.FENRETOLogger.WriteExceptionToLog(ex, LogConstants.LOG_ID_WRITE_TLE_ERROR);
                LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_WRITE_TLE_ERROR, "Unable to write TLE to device.");
            }
            return false;
        }

        /// <summary>
        /// Returns false without writing when the device library is reduced and nothing changed for
        /// it since the baseline. incrementalLoadOptions stays None when no incremental library
        /// could be built, meaning the device gets a full reload.
        /// </summary>
        public bool ProcessUpdateRequest(IntegerLibraryId libraryId, Stream stream, IDictionary<IntegerAlbumId, int> albumsWithArt, bool incrementalWithIndex, out IncrementalLoadOptions incrementalLoadOptions, out string md5Hash) {
            md5Hash = null;
            incrementalLoadOptions = IncrementalLoadOptions.None;

            IMusicLibrary libraryForDevice;
            IncrementalMusicLibrary incrementalMusicLibrary;
            bool shouldLoadIncremental = GenerateLibrariesForUpdate(incrementalWithIndex, out libraryForDevice, out incrementalMusicLibrary);
            if (!shouldLoadIncremental) {
                return false;
            }

            if (incrementalMusicLibrary != null) {
                // Playlists must be finalized against the device library before the change size is
                // judged.
                incrementalMusicLibrary.FinalizePlaylists(libraryForDevice);
                // Don't have to worry about order here because if it's not big it should have all the changes.
                if (incrementalMusicLibrary.HasExcessiveChanges()) {
                    incrementalLoadOptions = IncrementalLoadOptions.LargeChanges;
                } else {
                    incrementalLoadOptions = IncrementalLoadOptions.SmallChanges;
                }
            }
            // A fresh token is used, so this write cannot be cancelled by the caller.
            return SyncAndArchiveLibrary(libraryForDevice, incrementalMusicLibrary, libraryId, stream, albumsWithArt, new CancelToken(), out md5Hash);
        }

        /// <summary>
        /// Full sync: on success the written checksum becomes the new baseline and archives under
        /// other checksums are cleared.
        /// </summary>
        public bool SyncLibraryToDevice(Stream tleStream, IDictionary<IntegerAlbumId, int> albumsWithArt, ICancelable task) {
            IMusicLibrary libraryForDevice = GetReducedLibraryForDevice();
            string md5 = null;
            // A null reduced library counts as a failed sync and nothing is written.
            bool synced = libraryForDevice != null && SyncAndArchiveLibrary(libraryForDevice, null, libraryForDevice.Id, tleStream, albumsWithArt, task, out md5);
            if (synced) {
                _configurationManager.SetBaselineIncrementalLibraryHash(_devicePin, md5);
                _archiver.ClearTles(md5);
            }
            return synced;
        }

        /// <summary>
        /// Returns false only when the previous sync was reduced and nothing relevant changed.
        /// Otherwise libraryForDevice is always set, and incrementalMusicLibrary is null whenever a
        /// full reload is needed.
        /// </summary>
        private bool GenerateLibrariesForUpdate(bool incrementalWithIndex, out IMusicLibrary libraryForDevice, out IncrementalMusicLibrary incrementalMusicLibrary) {
            incrementalMusicLibrary = null;
            libraryForDevice = null;
            // With no baseline hash, or no archived full library for it, this falls through to a
            // plain reduced build with no incremental library.
            string lastBaselineHash = _configurationManager.GetBaselineIncrementalLibraryHash(_devicePin);
            if (!string.IsNullOrEmpty(lastBaselineHash) &&
                _archiver.IsTleArchived(lastBaselineHash, TleArchiveType.FullLibrary)) {
                // Could be a lot of work here.
                LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_UBER_DEBUG, "Library Archive Found: ", lastBaselineHash);
                IMusicLibrary oldFullLibrary = _archiver.LoadArchivedTle(lastBaselineHash, TleArchiveType.FullLibrary);
                // A device-library archive exists only when the last sent library differed from
                // the full one, so its presence marks a reduced sync.
                bool wasReducedLibrary = _archiver.IsTleArchived(lastBaselineHash, TleArchiveType.DeviceLibrary);
                incrementalMusicLibrary = new IncrementalMusicLibrary(oldFullLibrary, _musicLibrary, incrementalWithIndex);
                if (wasReducedLibrary) {
                    LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_UBER_DEBUG, "Previous library was reduced: ", lastBaselineHash);
                    IMusicLibrary oldReducedLibrary = _archiver.LoadArchivedTle(lastBaselineHash, TleArchiveType.DeviceLibrary);
                    IList<IMusicTrack> tracksToAdd = TracksToAdd(_musicLibrary, incrementalMusicLibrary, oldReducedLibrary);
                    // If there are tracks to be added in this sync then we want ignore whether or not the incremental library has changes for a reduced library
                    if (tracksToAdd.Count > 0) {
                        foreach (IMusicTrack track in tracksToAdd) {
                            incrementalMusicLibrary.AddTrack(track, oldReducedLibrary);
                        }
                    }
                    // If there aren't changes in this sync as there weren't tracks to be added
                    // and the archived library hasn't changed on the device then there is
                    // no need to do an incremental sync
                    else if (!incrementalMusicLibrary.HasChangesForReducedLibrary() && tracksToAdd.Count == 0) {
                        incrementalMusicLibrary = null;
                        return false;
                    }
                    libraryForDevice = GetReducedLibraryPlusIncrementalChanges(oldReducedLibrary, ref incrementalMusicLibrary);
                    
                    // ugh yeah this is bad, but this seriously hurt CPU, and was unnecessary in most cases where the incremental library is much smaller
                    // the real solution is to incrementally build libraries that were reduced, but that requires much much more engineering
                    if (libraryForDevice.TrackCount > (_maxTrackCount + 1000)) {
                        libraryForDevice = null;
                        incrementalMusicLibrary = null;
                    }
                } 

                // If we have the full library in an incremental load for a reduced library we don't want to send tracks over that can't fit on the device
                if (!wasReducedLibrary && _musicLibrary.TrackCount > _maxTrackCount) {
                    incrementalMusicLibrary = null;
                }
            }

            if (null == libraryForDevice) {
                libraryForDevice = GetReducedLibraryForDevice();
            }
            return true;
        }

        /// <summary>
        /// Collects tracks referenced by editable changed playlists that are absent from the
        /// reduced library. Stops at the first id missing from the full library too and returns
        /// only what was gathered up to then.
        /// </summary>
        private IList<IMusicTrack> TracksToAdd(IMusicLibrary fullLibrary, IncrementalMusicLibrary incrementalLibrary, IMusicLibrary reducedLibrary) {
            IList<IMusicTrack> tracksToAdd = new List<IMusicTrack>();
            // Just need to look in playlists because the rest of the data is accounted for in the incremental library
            foreach (var playlist in incrementalLibrary.Playlists) {
                // Only editable playlists are generated on device
                if (playlist.IsEditable) {
                    foreach (IntegerTrackId trackId in playlist.TrackIds) {
                        IMusicTrack track;
                        if (reducedLibrary.TryResolve(trackId, out track) == false) {
                            var fullLibraryTrack = fullLibrary.Resolve(trackId);
                            if (fullLibraryTrack == null) {
                                LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_INVALID_VALUE, "Couldn't find track from incremental library in full library: ", trackId.ToString());
                                return tracksToAdd;
                            }
                            // this is something from the full library that we weren't able to fit into the reduced library.
                            // add it to the reduced on device library so we can merge back properly during incremental load.
                            tracksToAdd.Add(fullLibraryTrack);
                        }
                    }
                }
            }
            return tracksToAdd;
        }

        private IMusicLibrary GetReducedLibraryPlusIncrementalChanges(IMusicLibrary previousReducedLibrary, ref IncrementalMusicLibrary incrementalMusicLibrary) {
            ReducedMusicLibraryBuilder builder =
                new ReducedMusicLibraryBuilder(previousReducedLibrary, _compatibility, new TrackChooser(),
                                               _maxTrackCount);
            return builder.Build(incrementalMusicLibrary);
        }
    }
}
