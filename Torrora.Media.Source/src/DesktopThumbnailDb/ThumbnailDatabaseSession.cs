using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;
using Torrora.Common.Filesystem.Native;
using Torrora.Common.Utilities;
using Torrora.Media.Common;

namespace Torrora.Media.Source.DesktopThumbnailDb
{
    /// <summary>
    /// Provides an API over ThumbnailDatabase that synchronizes access to the thumbnail cache.
    /// </summary>
    /// <remarks>The API provided for the .Key and .Dat files is thread-safe. The API is also
    /// provided to whole db levels as well, but the callers first need to have a valid
    /// database session first.</remarks>
    internal class ThumbnailDatabaseSession : DisposableBase, IThumbnailDatabaseSession
    {
        private IFilePath _keyFilePath;
        private IFilePath _datFilePath;
        private IFileSession _keyFileSession;
        private IFileSession _datFileSession;
        private IThumbnailKeyFile _keyfile;
        private IThumbnailDatFile _datfile;

        private readonly object _fileLock = new object();

        #region "Public Interface Methods"
        /// <summary>
        /// The initialize flag is inverted: passing false runs Initialize, which checks both file
        /// versions and recreates the files on mismatch, while passing true skips that check. The
        /// key file is loaded either way.
        /// </summary>
        public ThumbnailDatabaseSession(IFilePath keyFilePath, IFilePath datFilePath, bool initialize)
        {
            _keyFilePath = keyFilePath;
            _datFilePath = datFilePath;
            _keyFileSession = new FileSession(keyFilePath);
            _datFileSession = new FileSession(datFilePath);

            _keyfile = new ThumbnailKeyFile(keyFilePath, _keyFileSession);
            _datfile = new ThumbnailDatFile(datFilePath, _datFileSession);

            if (!initialize)
            {
                Initialize();
            }

            // Load the keyfile so we can reference lookups, all further changes to the .key file
            // are done in-flight and syncd automatically so that only one eventual file managed this way.
            _keyfile.Load();
        }

        public void Initialize()
        {
            lock (_fileLock)
            {
                // The result of AreValidVersions only controls logging; by the time it returns
                // false, both files have already been recreated empty at version 100002.
                if (!AreValidVersions(_keyfile, _datfile))
                {
                    // If this operation fails, the database session handle is the wrong version.
                    LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_THUMBNAIL_DATABASE_VERSION_INVALID,
                        LogConstants.LOG_MSG_THUMBNAIL_DATABASE_VERSION_INVALID);
                }
            }
        }

        /// <summary>
        /// Checks to see if available space on the drive is enough to save the images.
        /// </summary>
        /// <param name="thumbs"></param>
        public bool CanSave(IEnumerable<IThumbnailRecord> thumbs)
        {
            // Free space is read from the volume of the key file path, so the estimate assumes the
            // dat file is on the same volume.
            var volume = _keyFilePath.Volume;
            long availableSpace = volume.GetDriveSpace().FreeBytes;
            long reservedSpace = 0;
            // Only ids not already in the key file are counted, because SaveThumbnail skips
            // existing ids. Each new thumbnail reserves its byte length plus 248, so a 5,000-byte
            // image reserves 5,248.
            foreach (var thumb in thumbs)
            {
                if (!_keyfile.ContainsKey(thumb.Id))
                    reservedSpace += (thumb.Thumbnail.Length + 248);
            }
            // An empty sequence reserves 0 and always returns true.
            return ((availableSpace >= reservedSpace));
        }

        /// <summary>
        /// Gets the existing data for the thumbnail for the specified id and updates its entry in the
        /// DAT file with the new ID and removes the original entry in the KEY file.
        /// </summary>
        /// <param name="existingId"></param>
        /// <param name="newId"></param>
        public bool TryReuseThumbnail(long existingId, long newId)
        {
            IKeyInfo keyInfo;
            // Each step runs only if the previous one succeeded. The key is renamed first, then
            // the offset is looked up under the new id, then the dat record at that offset is
            // relabeled. A false result can leave the key renamed while the dat entry still
            // carries the old id.
            lock (_fileLock)
            {
                // have to do in this order to prevent possible update without match
                return (KeyFile.UpdateKeyId(existingId, newId)
                     && KeyFile.TryGetValue(newId, out keyInfo)
                     && DatFile.UpdateThumbnailId(keyInfo.OffSet, newId));
            }
        }

        /// <summary>
        /// Checks the size on disk of the files and determines if the thumbnail cache
        /// needs cleanup.
        /// </summary>
        /// <returns></returns>
        public bool DoesThumbnailCacheRequireCleanup()
        {
            long filesize;
            // The size comes from cached file info and may be stale. 104857600 bytes is 100 MiB.
            // If the size cannot be read, the method reports that no cleanup is needed.
            if (_datFilePath.TryGetFileSizeInBytes(FileInfoRefreshPolicy.UseCached, out filesize)
                 && (filesize > 104857600L))
                return true;

            return false;
        }

        /// <summary>
        /// Checks to see if the expected version is what's expected on disk when opened.
        /// NOTE: If the versions do not match, all existing data is deleted and the files
        /// are recreated. Thumbnails can always be recreated by the system so we don't
        /// care if we lose them here.
        /// </summary>
        public bool AreValidVersions(IThumbnailKeyFile keyfile, IThumbnailDatFile datfile)
        {
            bool valid = true;
            int version;
            lock (_fileLock)
            {
                // The same value 100002 is passed to GetVersion and compared against. The key file
                // is checked first, and the dat file is read only if the key file matches.
                version = keyfile.GetVersion(100002);
                if (version != 100002)
                    valid = false;

                if (valid)
                {
                    version = datfile.GetVersion(100002);
                    if (version != 100002)
                        valid = false;
                }

                // Recreate the cache if image needs dumping.
                if (!valid)
                {
                    keyfile.Recreate(100002);
                    datfile.Recreate(100002);
                }
                return (valid);
            }
        }

        public IThumbnailKeyFile KeyFile
        {
            get { return _keyfile; }
        }

        public IThumbnailDatFile DatFile
        {
            get { return _datfile; }
        }

        /// <summary>
        /// Saves the specified Thumbnail for writing to the cache.
        /// </summary>
        public bool SaveThumbnail(IThumbnailRecord record)
        {
            // Every read and write of the two files goes through _fileLock. ReplaceThumbnail and
            // CleanThumbnails call into SaveThumbnail and GetThumbnail while already holding it,
            // which works because C# locks are re-entrant.
            lock (_fileLock)
            {
                // Don't re-save existing thumbnails from other instances.
                try
                {
                    // Existing ids are skipped and still return true. Any exception during the
                    // write returns false instead of propagating.
                    if (!KeyFile.ContainsKey(record.Id))
                        _datfile.WriteNewThumbnail(record, _keyfile);
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Gets a closure over the record set (key and dat) for the given mediaId.
        /// </summary>
        public IThumbnailRecord GetThumbnail(long mediaId, DateTime lastModified, out bool isExpired)
        {
            isExpired = false;
            lock (_fileLock)
            {
                IKeyInfo keyInfo;
                // An unknown id has no offset in the key file, so there is nothing to read.
                if (!_keyfile.TryGetValue(mediaId, out keyInfo))
                    return null;
                var thumbRec = _datfile.GetThumbnail(mediaId, keyInfo.OffSet);
                if (thumbRec != null)
                {
                    // Is the on-disk file newer in modtime than the cache entry?
                    if (thumbRec.ModificationTime < Convert.ToUInt64(lastModified.Ticks))
                        isExpired = true;

                    return thumbRec;
                }
            }
            return null;
        }

        /// <summary>
        /// Gets whether or not the cached thumb for the specified mediaId exists.
        /// </summary>
        public bool DoesCachedThumbnailExist(long mediaId)
        {
            lock (_fileLock)
            {
                // Simple check for KeyMap existance.
                if (KeyFile.ContainsKey(mediaId))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Removes the expired and re-adds the new one.
        /// </summary>
        public void ReplaceThumbnail(IThumbnailRecord record)
        {
            lock (_fileLock)
            {
                // The key entry is removed first so that SaveThumbnail's ContainsKey check does
                // not skip the new record. The old dat bytes are not reclaimed here.
                _keyfile.Remove(record.Id);
                SaveThumbnail(record);
            }
        }

        /// <summary>
        /// Formats the cache entirely.
        /// </summary>
        public void FormatThumbnailCache()
        {
            // Like the other operations, this method holds the file lock. On failure it only logs, so
            // the fields may still reference the old objects.
            lock (_fileLock)
            try
            {
                // Recreate the existing files.
                _keyfile.Recreate(100002);
                _datfile.Recreate(100002);

                // Create new session objects for the key and dat files, since the
                // old objects are invalid now.
                var keyFileSession = new FileSession(_keyFilePath);
                var datFileSession = new FileSession(_datFilePath);

                var keyFile = new ThumbnailKeyFile(_keyFilePath, keyFileSession);
                var datFile = new ThumbnailDatFile(_datFilePath, datFileSession);

                // Fields are swapped only after all four new objects are built, so an exception
                // during construction leaves the previous references in place.
                _keyFileSession = keyFileSession;
                _datFileSession = datFileSession;
                _keyfile = keyFile;
                _datfile = datFile;

                _keyfile.Load();
            }
            catch (Exception)
            {
                LogManager.FENRETOLogger.WriteToLog(
                    LogConstants.LOG_ID_THUMBNAIL_CACHE_FORMAT_FAILED,
                    LogConstants.LOG_MSG_THUMBNAIL_CACHE_FORMAT_FAILED);
            }
        }

        /// <summary>
        /// Cleans out the thumbnail cache making a separate set of temp files for
        /// .Key and .Dat, copying over the most relevant and then re-syncing the two
        /// containers back to look their original, to allow that the temp files are
        /// copies over to the original's place and the original deleted if more
        /// moderately sized.
        /// </summary>
        /// <remarks>NOTE: This will only copy the most recent 75MB of thumbnails.</remarks>
        public void CleanThumbnails(IList<IntegerMediaId> list)
        {
            // Figure out the cache max size, and make sure we have enough space.
            var driveSpace = _keyFilePath.Volume.GetDriveSpace();
            // 10485760 bytes (10 MiB) of free disk space is kept in reserve. The Math.Max call
            // stops a negative result from wrapping into a huge ulong.
            long freeAfterReserve = driveSpace.FreeBytes - 10485760L;
            ulong cacheSpaceAvail = (ulong) Math.Max(freeAfterReserve, 0L);

            try
            {
                // Create two new temp files for us to work in.
                var keyFilepath = new FilePath(_keyFilePath.OriginalPath + ".$$");
                var datFilepath = new FilePath(_datFilePath.OriginalPath + ".$$");
                // Opening and immediately disposing the file ensures the ".$$" temp file exists
                // before sessions are created on it.
                using (keyFilepath.OpenFile(FileMode.OpenOrCreate, FileAccess.ReadWrite))
                { }
                using (datFilepath.OpenFile(FileMode.OpenOrCreate, FileAccess.ReadWrite))
                { }

                var keySess = new FileSession(keyFilepath);
                var datSess = new FileSession(datFilepath);
                var keyFile = new ThumbnailKeyFile(keyFilepath, keySess);
                var datFile = new ThumbnailDatFile(datFilepath, datSess);

                // Set the temp files to be good.
                keyFile.GetVersion(100002);
                datFile.GetVersion(100002);

                ulong totalSize = 0;

                lock (_fileLock)
                {
                    // Iterate through the thumbnails by most recent added.
                    foreach (var keyEntry in MostRecentThumbnailAddedList())
                    {
                        // Copying stops at the first entry that would exceed 78643200 bytes (75
                        // MiB) or the free space calculated above. Smaller, older entries after it
                        // are not tried.
                        if (((totalSize + keyEntry.Value.ThumbnailDatSize) > 78643200UL)
                             || ((totalSize + keyEntry.Value.ThumbnailDatSize) > cacheSpaceAvail))
                            break;

                        // Only ids present in the caller's list are kept. Anything not in the list
                        // is dropped from the rebuilt cache.
                        if (list.Select(i => i.Id).Contains(keyEntry.Key))
                        {
                            // Copy this thumbnail over to the 'new' files.
                            var record = GetThumbnail(keyEntry.Key, DateTime.MinValue, out var _);
                            // An entry whose dat data cannot be read is skipped and not counted
                            // toward the total size.
                            if (record == null)
                                continue;

                            datFile.WriteNewThumbnail(record, keyFile);
                            totalSize += keyEntry.Value.ThumbnailDatSize;
                        }
                    }

                    // When complete, replace the original files with these ones.
                    // First close out the sessions of the temp files.
                    datSess.Close();
                    keySess.Close();

                    // Then dump the original files sessions.
                    _keyFileSession.Dispose();
                    _datFileSession.Dispose();

                    // Clear out all the info in the sessions, too.
                    _keyfile.Clear();

                    // Now copy the temp files to the orig files location.
                    keyFilepath.Move(_keyFilePath, MoveFileFlags.ReplaceExisting);
                    datFilepath.Move(_datFilePath, MoveFileFlags.ReplaceExisting);

                    // Create new session objects for the key and dat files, since the
                    // old objects are invalid now.
                    var keyFileSession = new FileSession(_keyFilePath);
                    var datFileSession = new FileSession(_datFilePath);

                    _keyFileSession = keyFileSession;
                    _datFileSession = datFileSession;

                    _keyfile = new ThumbnailKeyFile(_keyFilePath, _keyFileSession);
                    _datfile = new ThumbnailDatFile(_datFilePath, _datFileSession);
                    _keyfile.Load();
                }
            }
            catch (Exception)
            {
                // Purge the cache and start over.
                FormatThumbnailCache();

                LogManager.FENRETOLogger.WriteToLog(
                    LogConstants.LOG_ID_THUMBNAIL_CACHE_CLEANUP_FAILED,
                    LogConstants.LOG_MSG_THUMBNAIL_CACHE_CLEANUP_FAILED);
            }
        }

        #endregion

        #region "Private/Internal Methods"

        private List<KeyValuePair<long, IKeyInfo>> MostRecentThumbnailAddedList()
        {
            // The list is sorted in place, newest DateAdded first.
            var keys = _keyfile.Keys;
            keys.Sort(((firstPair, nextPair) =>
                nextPair.Value.DateAdded.CompareTo(firstPair.Value.DateAdded)));

            return keys;
        }
        #endregion

        #region "Dispose Methods"

        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                lock (_fileLock)
                {
                    _keyFileSession.Dispose();
                    _datFileSession.Dispose();
                }
            }

            base.Dispose(isDisposing);
        }
        #endregion
    }
}
