/*
 * Reads the per-library files that a device keeps in its settings folder and exposes their
 * contents to the sync code, on top of the synced-item map loaded by MediaContent. Refresh clears
 * the lists and, through the base Refresh, calls LoadMediaInformation. That method loads synced
 * items and then the discovered-track file, the download-queue file and the changes file, in that
 * order. The first two files are read as ten-byte records: a type byte ('T' for tracks, 'P' for
 * playlists), a size byte of 8 and an eight-byte big-endian id. DeviceChanges parses the changes
 * file, and WriteDiscoveredTracksFile and ClearChangeFiles write back to these files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Media.Common;
using Torrora.Media.DataAccess.Accessors;
using Torrora.Media.Device;
using Torrora.Media.Format;
using Torrora.Media.Music;

namespace Torrora.Media.Sync.SyncProviders.Device.Destination
{
    public class DeviceMediaContent : MediaContent
    {
        #region Fields
        private IntegerLibraryId _libraryId;
        private IFolderPath _settingsPath;
        /// <summary>
        /// Holds raw long ids from the download-queue file's 'T' records; 'P' records from both
        /// files accumulate in _deviceSelectedPlaylists.
        /// </summary>
        private readonly IList<long> _deviceSelectedTracks;
        private readonly IList<long> _deviceSelectedPlaylists;
        private readonly IList<IntegerTrackId> _discoveredTracks;
        /// <summary>
        /// Readonly and not reset by Refresh, so FindDeviceChanges reads into the same instance
        /// each time.
        /// </summary>
        private readonly DeviceChanges _deviceChanges = new DeviceChanges();

        internal DeviceMediaContent(ISyncTransactionDataAccess transactionDataAccess, IGallaViaDriveInfo driveInfo, IntegerLibraryId libraryId, IFolderPath settingsFolder) 
            : base(transactionDataAccess, driveInfo)
        {
            _libraryId = libraryId;
            _settingsPath = settingsFolder;
            _deviceSelectedTracks = new List<long>();
            _deviceSelectedPlaylists = new List<long>();
            _discoveredTracks = new List<IntegerTrackId>();
        }

        #endregion

        #region Properties
        /// <summary>
        /// Both special ids are new objects built on each access, from Int64.MaxValue and one less;
        /// GetPathForSpecialId maps them to files.
        /// </summary>
        public static IntegerPlaylistId DiscoveredPlaylistId { get { return new IntegerPlaylistId(Int64.MaxValue);  } }
        public static IntegerPlaylistId DeviceSelectedPlaylistId { get { return new IntegerPlaylistId(Int64.MaxValue - 1); } }
        public IList<IntegerTrackId> DiscoveredTracks
        {
            get
            {
                Validate.NotDisposed(this);

                // Returns the live list held by this object, so callers see later changes made by
                // Refresh and the loaders.
                return _discoveredTracks;
            }
        }

        public IList<long> DeviceSelectedTracks
        {
            get
            {
                Validate.NotDisposed(this);

                return _deviceSelectedTracks;
            }
        }

        public IList<long> DeviceSelectedPlaylists
        {
            get
            {
                Validate.NotDisposed(this);

                return _deviceSelectedPlaylists;
            }
        }

        public DeviceChanges DeviceChanges
        {
            get
            {
                Validate.NotDisposed(this);

                return _deviceChanges;
            }
        }
        #endregion

        #region Implementation
        private IFilePath GetDiscoveredTrackFile()
        {
            // The base name is the library id in lowercase hex, with extension dst; e.g. library
            // id 255 gives base name ff.
            return _settingsPath.ChildFileWithExtension(String.Format("{0:x}", _libraryId.AsInt64), "dst");
        }
        public override void Refresh()
        {
            // The loaders append rather than replace, so these lists must be emptied before
            // base.Refresh triggers LoadMediaInformation; otherwise records would be added twice.
            _deviceSelectedTracks.Clear();
            _deviceSelectedPlaylists.Clear();
            _discoveredTracks.Clear();

            base.Refresh();
        }

        protected override void LoadMediaInformation()
        {
            // Synced items load first, then the discovered file (which also fills playlists), then
            // the download queue, then the changes file.
            base.LoadMediaInformation();

            LoadDiscoveredTracks();
            FindDeviceSelectedMedia();
            FindDeviceChanges();
        }

        public void WriteDiscoveredTracksFile(ICollection<IntegerTrackId> trackIds)
        {
            IFilePath discoveredTrackFile = GetDiscoveredTrackFile();
            using (var fileStream = discoveredTrackFile.OpenWrite())
            {
                var writer = new JavaBinaryWriter(fileStream);
                // New ids are written first, then the discovered ids currently loaded, so earlier
                // discoveries stay in the file alongside the new ones; both are written as 'T'
                // records.
                WriteTrackList(writer, trackIds);
                WriteTrackList(writer, _discoveredTracks);
                writer.Flush();
                writer.Close();
            }
        }

        private void WriteTrackList(JavaBinaryWriter writer, IEnumerable<IntegerTrackId> trackIds)
        {
            foreach (var id in trackIds)
            {
                // Each record is a type, a size of 8, then the id; LoadDiscoveredTracks reads
                // records back as exactly ten bytes.
                writer.Write('T');
                writer.Write((byte)8);
                writer.WriteInt64(id.AsInt64);
            }
        }

        private void LoadDiscoveredTracks()
        {
            IFilePath discoveredTrackFile = GetDiscoveredTrackFile();
            if ( discoveredTrackFile.Exists)
            {
                // Cleared only when the file exists; with no file, the list keeps whatever it
                // held.
                _discoveredTracks.Clear();
                try
                {
                    using (var fileStream = discoveredTrackFile.OpenRead())
                    {
                        // A length that is not a multiple of ten means partial records, so the
                        // file is ignored entirely; e.g. 30 bytes gives three records, while 25
                        // bytes gives none and leaves the list empty.
                        if (fileStream.Length%10 != 0)
                        {
                            return;
                        }
                        while (fileStream.Position < fileStream.Length)
                        {
                            var type = (byte)fileStream.ReadByte();
                            var size = (byte)fileStream.ReadByte();
                            // A size other than 8 stops the load, keeping records already read.
                            if (size != 8)
                            {
                                return;
                            }
                            switch (type)
                            {
                                case (byte)'P':
                                    {
                                        // 'P' records here go into the device-selected playlist
                                        // list, not into a discovered list.
                                        var id = GetMediaItemIdFromBytes(fileStream);
                                        _deviceSelectedPlaylists.Add(id);
                                    }
                                    break;

                                case (byte)'T':
                                    {
                                        var id = GetMediaItemIdFromBytes(fileStream);
                                        _discoveredTracks.Add(new IntegerTrackId(id));
                                    }
                                    break;
                            }
                        }
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        private static long GetMediaItemIdFromBytes(Stream readStream)
        {
            // Builds the id big-endian, most significant byte first; e.g. bytes 00 00 00 00 00 00
            // 01 2C give 0x12C, which is 300. Each byte is widened without sign extension.
            long value = 0;
            for (int i = 0; i < 8; i++)
            {
                var idByte = (byte)readStream.ReadByte();
                value = (value << 8) | idByte;
            }
            return value;
        }

        private IFilePath GetDownloadQueueFile()
        {
            // Same hex base name as the discovered file, with extension trk.
            return _settingsPath.ChildFileWithExtension(String.Format("{0:x}", _libraryId.AsInt64), "trk");
        }

        private void FindDeviceSelectedMedia()
        {
            // Uses the same ten-byte record checks as LoadDiscoveredTracks, but keeps 'T' ids as
            // raw longs and does not clear its lists here, relying on Refresh.
            IFilePath downloadFile = GetDownloadQueueFile();
            if ( downloadFile.Exists )
            {
                try
                {
                    using (var fileStream = downloadFile.OpenRead())
                    {
                        if (fileStream.Length%10 != 0)
                        {
                            return;
                        }
                        while (fileStream.Position < fileStream.Length)
                        {
                            var type = (byte)fileStream.ReadByte();
                            var size = (byte)fileStream.ReadByte();
                            if (size != 8)
                            {
                                return;
                            }
                            switch (type)
                            {
                                case (byte)'P':
                                    {
                                        var id = GetMediaItemIdFromBytes(fileStream);
                                        _deviceSelectedPlaylists.Add(id);
                                    }
                                    break;

                                case (byte)'T':
                                    {
                                        var id = GetMediaItemIdFromBytes(fileStream);
                                        _deviceSelectedTracks.Add(id);
                                    }
                                    break;
                            }
                        }
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        public IFilePath GetChangesFile()
        {
            // The base name is the hex library id followed by .changes, with extension dat; e.g.
            // library 255 gives ff.changes.
            return _settingsPath.ChildFileWithExtension(String.Format("{0:x}.changes", _libraryId.AsInt64), "dat");
        }

        private void FindDeviceChanges()
        {
            IFilePath changesPath = GetChangesFile();

            long fileSize;
            // A file whose size cannot be read, or is zero, is skipped, leaving _deviceChanges as
            // it was.
            if (changesPath.TryGetFileSizeInBytes(out fileSize))
            {
                try
                {
                    if (fileSize > 0)
                    {
                        using (var fileStream = changesPath.OpenRead())
                        {
                            if (fileStream.Length > 0)
                            {
                                _deviceChanges.ReadChanges(fileStream);
                            }
                        }
                    }
                }
                catch (FileCorruptedException ex)
                {
                    // Corrupt content is logged and the file is deleted, so the next load starts
                    // without it. An ArgumentException also deletes the file, but without logging.
                    // An IOException is logged and the file is kept.
                    LogManager.FENRETOLogger.WriteExceptionToLog(ex, LogConstants.LOG_ID_INVALID_CHANGES_FORMAT);
                    changesPath.TryDelete();
                }
                catch (ArgumentException)
                {
                    changesPath.TryDelete();
                }
                catch (IOException ioEx)
                {
                    LogManager.FENRETOLogger.WriteExceptionToLog(ioEx, LogConstants.LOG_ID_GENERAL_ERROR);
                }
            }
        }

        public void ClearChangeFiles()
        {
            IFilePath changeFilePath = GetChangesFile();

            if (changeFilePath.Exists)
            {
                // The old file is deleted and a new one is created, and DeviceChanges writes its
                // retained changes into it; with no existing file, nothing is written.
                changeFilePath.TryDelete();
                _deviceChanges.WriteRetainedChangesToDevice(changeFilePath.Create());
            }
        }

        public IFilePath GetPathForSpecialId(IntegerPlaylistId id)
        {
            // Maps the two special playlist ids to their backing files; any other id gives null.
            if (id == DeviceSelectedPlaylistId)
            {
                return GetDownloadQueueFile();
            }

            if (id == DiscoveredPlaylistId)
            {
                return GetDiscoveredTrackFile();
            }

            return null;
        }

#endregion
    }
}
