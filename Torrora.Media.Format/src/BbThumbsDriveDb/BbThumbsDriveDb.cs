/*
 * Stores thumbnails of one size in a pair of files, a key file and a data file, whose names encode
 * the width and height. Reading loads the key file's offsets and fetches each record from the data
 * file into a dictionary keyed by folder and then by file name. Saving writes every record into
 * new temporary files beside the real ones. It moves them over the originals only while every step
 * has succeeded and deletes them otherwise. The constructor makes sure the folder exists, asking
 * for it to be hidden.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;
using Torrora.Common.Filesystem.Extensions;
using Torrora.Common.Filesystem.Native;

namespace Torrora.Media.Format.BbThumbsDriveDb
{
    public class BbThumbsDriveDb
    {
        /// <summary>
        /// Instance files used by GetThumbnails and CloseDbFiles; SaveThumbNails writes through its
        /// own KeyFile and DatFile on the temporary paths.
        /// </summary>
        private readonly KeyFile _keyfile;
        private readonly DatFile _datfile;
        private readonly IFolderPath _dbFolderPath;
        private readonly IFilePath _keyFilePath;
        private readonly IFilePath _datFilePath;
        private readonly int _thumbWidth;
        private readonly int _thumbHeight;

        public BbThumbsDriveDb(IFolderPath dbFolderPath, int width, int height)
        {
            _dbFolderPath = dbFolderPath;
            _dbFolderPath.EnsureExists(FileAttributes.Hidden);
            // Width 96 and height 64 give thumbs96x64.key and thumbs96x64.dat, so each size has
            // its own pair of files.
            _keyFilePath = _dbFolderPath.Combine<IFilePath>(string.Format("thumbs{0}x{1}{2}{3}", width, height, ".", "key"));
            _datFilePath = _dbFolderPath.Combine<IFilePath>(string.Format("thumbs{0}x{1}{2}{3}", width, height, ".", "dat"));
            _datfile = new DatFile(_datFilePath, width, height);
            _keyfile = new KeyFile(_keyFilePath);
            _thumbWidth = width;
            _thumbHeight = height;
        }

        public IFilePath KeyFilePath { get { return _keyFilePath; } }
        public IFilePath DatFilePath { get { return _datFilePath; } }
        public int ThumbWidth { get { return _thumbWidth; } }
        public int ThumbHeight { get { return _thumbHeight; } }

        /// <summary>
        /// Dictionary where the key is the encoded folder, and the value is the thumb records of that folder keyed by file name.
        /// </summary>
        public bool SaveThumbNails(IDictionary<string, IDictionary<string, ThumbRecord>> thumbs)
        {
            // Starts true and is passed through closing and both commits. Once it is false, each
            // remaining commit deletes its temporary file instead of moving it.
            var success = true;
            var newKeyFile = GetTempFileToWriteTo(_keyFilePath);
            var newDatFile = GetTempFileToWriteTo(_datFilePath);
            var keyFile = new KeyFile(newKeyFile);
            var datFile = new DatFile(newDatFile, _thumbWidth, _thumbHeight);
            try
            {
                // Records from every folder are flattened into one list, because WriteNewFile
                // takes a flat list together with the key file.
                IList<ThumbRecord> thumbRecords = new List<ThumbRecord>();
                keyFile.Clear();
                // get all the files into a list for WriteNewFile.
                foreach (var encodedPathKey in thumbs)
                {
                    var thumbsForFolder = encodedPathKey.Value;
                    foreach (var thumbRecord in thumbsForFolder.Values)
                    {
                        thumbRecords.Add(thumbRecord);
                    }
                }

                // write them to the DAT file and keyfile via the DatFile.WriteNewFile method.
                datFile.WriteNewFile(thumbRecords, keyFile);

                keyFile.Save();

                
            }
            catch (Exception ex)
            {
                success = false;
                LogIoException(ex);
            }
            finally
            {
                // Runs even when writing failed, and a close error also makes the result false.
                success = CloseDbFiles(success);
            }

            // The commits run in sequence, so a failed key-file move makes the data-file commit
            // delete its temporary copy.
            success = CommitDbTempFile(newKeyFile, _keyFilePath, success);
            success = CommitDbTempFile(newDatFile, _datFilePath, success);
            return success;
        }

        private IFilePath GetTempFileToWriteTo(IFilePath realFile)
        {
            // Same folder and file name, with ".$$" appended to the extension, so the final move
            // stays within one directory.
            return ((IFullPath)realFile).Parent.ChildFileWithExtension(realFile.FileNameWithoutExtension, realFile.FileExtension+".$$");
        }

        private bool CommitDbTempFile(IFilePath tempFile, IFilePath dbDestinationFile, bool currentSuccess)
        {
            if (currentSuccess)
            {
                // ReplaceExisting lets the temporary file overwrite the current database file, and
                // the move's result becomes the overall result.
                return tempFile.TryMove(dbDestinationFile, MoveFileFlags.ReplaceExisting);
            }
            // After an earlier failure the temporary file is removed and the failure is passed on.
            tempFile.TryDelete();
            return false;
        }

        public IDictionary<string, IDictionary<string, ThumbRecord>> GetThumbnails()
        {
            var result = new Dictionary<string, IDictionary<string, ThumbRecord>>();
            // Each entry of Offsets is passed to the data file as a key and value pair. Records
            // returned as null are left out.
            _keyfile.Load();
            if (_keyfile.Collisions != null)
            {
                // Any collision in the key file makes the whole read fail with
                // NotSupportedException.
                if (_keyfile.Collisions.Length > 0)
                {
                    // we don't support this, the key file will need to be updated to support multiple data items
                    // per hash.  Any thumbs db with multiple data items per hash is surely corrupt so handling this should 
                    // be very rare.
                    throw new NotSupportedException("We don't support writing to the thumbs dB if it contains collisions.");
                }
            }

            ThumbRecord record;
            foreach (var offset in _keyfile.Offsets)
            {
                record = _datfile.GetThumbRecord(offset.Key, offset.Value);
                if (record != null)
                {
                    AddRecordToDictionary(result, record);
                }
            }
                _keyfile.Close();
                _datfile.CloseAll();
            return result;
        }

        /// <summary>
        /// Inserts into the two-level dictionary, creating the inner dictionary for a new folder. A
        /// record with the same folder and file name replaces the existing one, so the last one
        /// read wins.
        /// </summary>
        public static void AddRecordToDictionary(IDictionary<string, IDictionary<string, ThumbRecord>> thumbRecords,
                                                 ThumbRecord newRecord)
        {
            IDictionary<string, ThumbRecord> thumbsForFolder;
            if (thumbRecords.TryGetValue(newRecord.EncodedFolderPath, out thumbsForFolder))
            {
                ThumbRecord existingRecord;
                // The value found is not used; only its presence decides between replacing and
                // Add, since Add would throw on a duplicate key.
                if (thumbsForFolder.TryGetValue(newRecord.UnencodedFileName, out existingRecord))
                {
                    thumbRecords[newRecord.EncodedFolderPath][newRecord.UnencodedFileName] = newRecord;
                }
                else
                {
                    thumbRecords[newRecord.EncodedFolderPath].Add(newRecord.UnencodedFileName, newRecord);
                }
            }
            else
            {
                thumbsForFolder = new Dictionary<string, ThumbRecord>();
                thumbsForFolder.Add(newRecord.UnencodedFileName, newRecord);
                thumbRecords.Add(newRecord.EncodedFolderPath, thumbsForFolder);
            }
        }

        /// <summary>
        /// Closes the instance's data file first and its key file in the finally block, so a
        /// failure closing one still tries the other. Failures are logged and make the result false
        /// instead of being thrown.
        /// </summary>
        private bool CloseDbFiles(bool success)
        {
            try
            {
                _datfile.CloseAll();
            }
            catch (Exception ex)
            {
                success = false;
                LogIoException(ex);
            }
            finally
            {
                try
                {
                    _keyfile.Close();
                }
                catch (Exception ex)
                {
                    success = false;
                    LogIoException(ex);
                }
            }
            return success;
        }



        /// <summary>
        /// Logs the exception. Every catch block that calls this then continues and returns its
        /// success flag.
        /// </summary>
        private static void LogIoException(Exception ex)
        {
            // Logs under the unhandled-exception log ID and does not rethrow.
            LogManager.FENRETOLogger.WriteExceptionToLog(ex, LogConstants.LOG_ID_UNHANDLED_EXCEPTION);
        }
    }
}
