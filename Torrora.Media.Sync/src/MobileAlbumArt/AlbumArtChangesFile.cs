/*
 * Keeps a per-device, per-library queue of album ids whose art has changed, persisted as a binary
 * file in the mobile album art cache. The constructor loads the file. AddAlbumArtChange only
 * changes memory, while ClearChange, ClearAllChanges and Save write to disk, so callers must Save
 * after adding. GetChangedAlbumPath reads the head of the queue without removing it, and
 * ClearChange removes it once handled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using Torrora.Common.Filesystem;
using Torrora.Media.Music;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;

namespace Torrora.Media.Sync.MobileAlbumArt {
    public class AlbumArtChangesFile {
        private readonly IFolderPath _folderName;
        private readonly IFilePath _changesFile;
        private List<long> _changes;

        /// <summary>
        /// A numeric pin is formatted as uppercase hexadecimal, so 255 names the file
        /// "FF.artchanges".
        /// </summary>
        public AlbumArtChangesFile(uint devicePin, IntegerLibraryId libraryId) :
            this (devicePin.ToString("X"), libraryId) {
        }
        public AlbumArtChangesFile(string devicePin, IntegerLibraryId libraryId) {
            _folderName = MediaSyncConstantFolders.UserMobileAlbumArtCache.Combine(libraryId.ToFileNameString());
            _changesFile = _folderName.ChildFileWithExtension(devicePin, "artchanges");
            LoadFile();
        }

        public void AddAlbumArtChange(IntegerAlbumId albumId) {
            // The linear search keeps each album id at most once in the queue.
            if (!_changes.Contains(albumId.AsInt64))
            {
                _changes.Add(albumId.AsInt64);
            }
        }

        public void ClearChange(IntegerAlbumId albumId) {
            _changes.Remove(albumId.AsInt64);
            Save();
        }

        public void ClearAllChanges() {
            _changes.Clear();
            Save();
        }

        /// <summary>
        /// With changes [7, 9] this returns album 7 and moreChanges true; after ClearChange(7) it
        /// returns 9 with moreChanges false, and an empty queue returns null.
        /// </summary>
        public AlbumArtChange GetChangedAlbumPath(out bool moreChanges) {
            moreChanges = _changes.Count>1;
            if (_changes.Count == 0) {
                return null;
            }
            IntegerAlbumId albumId = new IntegerAlbumId(_changes[0]);
            return new AlbumArtChange {
                AlbumId = albumId,
                AlbumArtPath = AlbumDirectoryHelper.GetAlbumFilePath(_folderName, albumId)
            };
        }

        public bool HasChanges() {
            if (_changes.Count > 0) {
                return true;
            }
            return false;
        }

        public void Save() {
            try {
                // An empty queue deletes the file rather than writing a zero count, so LoadFile
                // later finds no file and starts empty.
                if (_changes.Count == 0) {
                    _changesFile.TryDelete();
                    return;
                }
                using (Stream outputStream = _changesFile.OpenWrite()) {
                    BinaryWriter writer = new BinaryWriter(outputStream);
                    // File layout: an Int32 count followed by that many Int64 album ids, which
                    // LoadFile reads back in the same order.
                    writer.Write(_changes.Count);
                    foreach (long change in _changes) {
                        writer.Write(change);
                    }
                    writer.Flush();
                    outputStream.Close();
                }
            }
            catch (SerializationException ex) {
                LogManager.FENRETOLogger.WriteExceptionToLog(ex, LogConstants.LOG_ID_MOBILE_ALBUMART_CHANGE);
            }
            catch (IOException ex) {
                LogManager.FENRETOLogger.WriteExceptionToLog(ex, LogConstants.LOG_ID_MOBILE_ALBUMART_CHANGE);
            }
        }

        private void LoadFile() {
            if (_changesFile.Exists) {
                try {
                    using (Stream inputStream = _changesFile.OpenRead()) {
                        BinaryReader reader = new BinaryReader(inputStream);
                        int count = reader.ReadInt32();
                        List<long> changes = new List<long>();
                        for (int i = 0; i < count; i++) {
                            changes.Add(reader.ReadInt64());
                        }
                        _changes = changes;
                        return;
                    }
                }
                catch (SerializationException ex) {
                    LogManager.FENRETOLogger.WriteExceptionToLog(ex, LogConstants.LOG_ID_MOBILE_ALBUMART_CHANGE);
                }
                catch (IOException ex) {
                    LogManager.FENRETOLogger.WriteExceptionToLog(ex, LogConstants.LOG_ID_MOBILE_ALBUMART_CHANGE);
                }
            }
            // Reached when the file is missing or reading it throws. A truncated file raises
            // EndOfStreamException, which is an IOException, so the queue starts empty instead of
            // partly loaded.
            _changes = new List<long>();
        }
    }
}
