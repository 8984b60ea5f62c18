/*
 * Persists a media source's library as a TLE file and reads it back. Instances for the same
 * MediaSource share one lock object from a static map, so loads and saves of that source never
 * overlap, even across separate snapshot objects. Load returns the read result only when it
 * belongs to this source; otherwise it deletes the file and returns null, which sends DataSource
 * to its full load. Save writes a backup file first and then copies it over the snapshot.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Media.Format.TLE;
using Torrora.Media.Music;
using Torrora.Media.Source.TLE;

namespace Torrora.Media.Source
{
    public class DataSourceSnapshot : IDataSourceSnapshot
    {
        private readonly IFilePath _libraryPath;
        private readonly MediaSource _source;

        /// <summary>
        /// One lock per MediaSource, created on first use and kept for the life of the process;
        /// __assigningLock guards the map itself.
        /// </summary>
        private static readonly IDictionary<MediaSource, object> __tleAccessLocks =
            new Dictionary<MediaSource, object>();

        private static readonly object __assigningLock = new object();

        private readonly object _tleAccessLock;

        /// <summary>
        /// Default location: a file in the application data folder, named MediaSyncLibrary followed
        /// by the source's string form, with the tle extension.
        /// </summary>
        public DataSourceSnapshot(MediaSource mediaSource)
            : this(mediaSource, MediaSyncConstantFolders.ApplicationData.ChildFileWithExtension(
                "MediaSyncLibrary" + mediaSource, "tle"))
        {
        }

        public DataSourceSnapshot(MediaSource mediaSource, IFilePath libraryPath)
        {
            _source = mediaSource;
            _libraryPath = libraryPath;
            _tleAccessLock = GetAccessLock();
        }

        /// <summary>
        /// Returns the existing lock for this source or stores a new one; doing the check and the
        /// add under __assigningLock keeps two constructors racing for the same source from getting
        /// different locks.
        /// </summary>
        private object GetAccessLock()
        {
            lock (__assigningLock)
            {
                if (__tleAccessLocks.ContainsKey(_source)) return __tleAccessLocks[_source];

                return __tleAccessLocks[_source] = new object();
            }
        }

        public MediaSource Source
        {
            get { return _source; }
        }

        public IFilePath SnapshotFile
        {
            get { return _libraryPath; }
        }

        public virtual Boolean Exists
        {
            get { return _libraryPath.Exists; }
        }

        /// <summary>
        /// A file that cannot be read, or that records a different source, is deleted so the next
        /// load does not try it again; null then tells the caller to rebuild from the origin.
        /// </summary>
        public TLEReaderMetaResult Load()
        {
            lock (_tleAccessLock)
            {
                if (_libraryPath.Exists)
                {
                    var tleReaderMetaResult = GetTleReaderMetaResult(_libraryPath);

                    if (tleReaderMetaResult != null && tleReaderMetaResult.Source == _source)
                    { return tleReaderMetaResult; }

                    _libraryPath.TryDelete();
                }
                return null;
            }
        }

        /// <summary>Loads the snapshot (the later callers' form; the snapshot is read at once).</summary>
        public TLEReaderMetaResult Load(System.Threading.CancellationToken cancellationToken)
        {
            return Load();
        }

        /// <summary>Saves the library as this snapshot's source.</summary>
        public void Save(IMusicLibrary library)
        {
            Save(library, _source);
        }

        /// <summary>
        /// Saving for any other source throws InvalidOperationException, so the snapshot's file
        /// only ever holds its own source.
        /// </summary>
        public void Save(IMusicLibrary library, MediaSource source)
        {
            Validate.ParamNotNull(library, "library");
            Validate.AssertIsTrue<InvalidOperationException>(source == _source);

            lock (_tleAccessLock)
            {
                try
                {
                    // Save to temp file before overwriting to TLE file - in case of failures.
                    var updatedFile = _libraryPath.Parent.ChildFileWithExtension(_libraryPath.OriginalPath, "bak");
                    // The writer includes hashes and last-updated data; if writing fails, the copy
                    // below never runs and the existing snapshot stays as it was.
                    using (var updatedFileStream = updatedFile.Create())
                    {
                        new TLEWriter(library, library.Id, source).
                            WriteToTLE(updatedFileStream, TlePrintOptions.Hashes | TlePrintOptions.LastUpdated);
                    }

                    // Overwrites the snapshot only after the full write has succeeded; the backup
                    // is then removed with TryDelete.
                    updatedFile.CopyTo(_libraryPath, true);
                    updatedFile.TryDelete();
                }

                catch (UnauthorizedAccessException e)
                {
                    // Access and IO failures are logged and swallowed, so a failed save keeps the
                    // previous snapshot and the caller sees no error; any other exception is
                    // logged and rethrown.
                    LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_GENERAL_ERROR);
                }
                catch (IOException e)
                {
                    LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_GENERAL_ERROR);
                }
                catch (Exception e)
                {
                    LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_UNHANDLED_EXCEPTION);
                    throw;
                }
            }
        }

        /// <summary>
        /// Returns null for access, IO, argument and invalid-operation failures after logging them;
        /// other exceptions are logged and rethrown. A null here makes Load delete the file.
        /// </summary>
        private TLEReaderMetaResult GetTleReaderMetaResult(IFilePath libraryPath)
        {
            try
            {
                using (Stream libraryStream = libraryPath.OpenRead())
                {
                    var tleReadOnlyLibrary = new TLEReadOnlyLibrary();

                    LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_DATASOURCE_LOAD_INFO, "Loading datasource from: " + GetType());
                    return tleReadOnlyLibrary.ReadFromTLE(libraryStream);
                }
            }
            catch (UnauthorizedAccessException e)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_GENERAL_ERROR);
            }
            catch (IOException e)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_GENERAL_ERROR);
            }
            catch (ArgumentException e)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_GENERAL_ERROR);
            }
            catch (InvalidOperationException e)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_GENERAL_ERROR);
            }
            catch (Exception e)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_UNHANDLED_EXCEPTION);
                throw;
            }
            return null;
        }
    }
}
