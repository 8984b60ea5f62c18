using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Torrora.Common.Filesystem;

namespace Torrora.Media.Source.DesktopThumbnailDb
{
    /// <summary>
    /// Represents the .DAT file for the thumbnailDabase.
    /// The file has the content of the  <see cref="IThumbnailRecord"/>, and it is accessed via the offset and size contained in the .Key file.
    /// </summary>
    public sealed class ThumbnailDatFile : IThumbnailDatFile
    {
        /// <summary>
        /// Marker byte every record starts with; a read at an offset that does not begin with it
        /// yields null.
        /// </summary>
        private const byte StartRecord = 0x11;
        private IFileSession _fileSession;
        private readonly IFilePath _filePath;

        public ThumbnailDatFile(IFilePath datafilePath, IFileSession fileSession)
        {
            _filePath = datafilePath;
            _fileSession = fileSession;
        }

        /// <summary>
        /// This method will retrieve the thumbnail given the id and the offset.
        /// The logic is:
        /// 1) read it passing to an offset the parameter "offset".
        /// 2) if the first Id read matches with the id parameter all is ok
        /// 3) otherwise the id does not match.
        /// </summary>
        /// <param name="requestedId">id of the media (e.g song)</param>
        /// <param name="offset">offset in .dat file</param>
        /// <returns>holder of the thumb</returns>
        public IThumbnailRecord GetThumbRecord(long requestedId, ulong offset)
        {
            IThumbnailRecord thumb;


            try
            {
                thumb = GetThumbnail(requestedId, offset);
            }
            catch (IOException)
            {

                return null;
            }

            return thumb;

        }


        /// <summary>
        /// Returns the version stamped at the start of the file. An empty file is stamped with
        /// currentVersion and reported as such; any failure returns 0.
        /// </summary>
        public int GetVersion(int currentVersion)
        {
            try
            {
                long length;

                // The size-query result is ignored; if it fails, length stays 0 and the file is
                // stamped as current.
                _filePath.TryGetFileSizeInBytes(FileInfoRefreshPolicy.Refresh, out length);

                if (length == 0)
                {
                    //File is 0 bytes, assume current version.
                    StampCurrentVersion(currentVersion);
                    return currentVersion;
                }

                BinaryReader reader = _fileSession.GetBinaryReader();

                reader.BaseStream.Seek(0, SeekOrigin.Begin);

                Int32 fileVersion = reader.ReadInt32();

                return fileVersion;

            }
            catch (Exception)
            {
                //if we are here is because we can't open the file, most likely the 
                //file is being used by the device. That means that we shouldn't recreate thumbdb
                return 0;

            }

        }



        public void Recreate(int currentVersion)
        {
            // The session is closed first so the file can be truncated, then the version is
            // written back as the only content.
            _fileSession.Close();

            _filePath.TryTruncate();
            StampCurrentVersion(currentVersion);
        }

        private void StampCurrentVersion(int currentVersion)
        {
            BinaryWriter writer = _fileSession.GetBinaryWriter();
            writer.Write(currentVersion);
            writer.Flush();
        }



        /// <summary>
        /// Record layout: marker byte, Int64 id, Int32 thumbnail length, UInt64 modification time,
        /// Int32 time adjustment, two length-prefixed strings, then the thumbnail bytes.
        /// </summary>
        public IThumbnailRecord GetThumbnail(long requestedId, ulong offset)
        {
            try
            {

                BinaryReader reader = _fileSession.GetBinaryReader();

                reader.BaseStream.Seek((long)offset, SeekOrigin.Begin);

                if (reader.ReadByte() == StartRecord)
                {
                    Int64 foundId = reader.ReadInt64();
                    // An id mismatch means the offset points to another item's record; null is
                    // returned rather than the wrong thumbnail.
                    if (foundId != requestedId)
                    {
                        return null;
                    }
                    int thumbLen = reader.ReadInt32();

                    ulong modificationTime = reader.ReadUInt64();
                    int timeAdjustment = reader.ReadInt32();
                    string folderPath = reader.ReadString();
                    string fileName = reader.ReadString();

                    ThumbnailRecord thumb = new ThumbnailRecord(foundId, folderPath, fileName, modificationTime, timeAdjustment,
                                                                reader.ReadBytes(thumbLen));
                    return thumb;
                }

                return null;
            }
            catch (Exception)
            {
                return null;
            }

        }

        public bool UpdateThumbnailId(ulong offset, long id)
        {
            try
            {
                //id is on after the start byte (1 byte)
                ulong backPatchOffset = offset + 1;

                BinaryWriter writer = _fileSession.GetBinaryWriter();

                writer.BaseStream.Seek((long)backPatchOffset, SeekOrigin.Begin);
                writer.Write(id);

                return true;
            }
            catch
            {
                return false;
            }
        }

        public void WriteNewThumbnail(IThumbnailRecord record, IThumbnailKeyFile keyFile)
        {
            BinaryWriter writer = _fileSession.GetBinaryWriter();

            // Records are always appended at the end, so existing offsets stored in the key file
            // stay valid.
            writer.BaseStream.Seek(0, SeekOrigin.End);
            ulong thumbStart = (ulong)writer.BaseStream.Position;

            writer.Write(StartRecord);
            writer.Write(record.Id);
            writer.Write(record.Thumbnail.Length);
            writer.Write(record.ModificationTime);
            writer.Write(record.TimeAdjustment);
            writer.Write(record.FolderPath);
            writer.Write(record.FileName);
            writer.Write(record.Thumbnail);

            // Add an end of record marker.
            writer.Write(255);

            ulong thumbSize = (ulong)writer.BaseStream.Position;

            writer.Flush();

            KeyInfo key = new KeyInfo
            {
                OffSet = thumbStart,
                ThumbnailDatSize =  thumbSize - thumbStart,
                DateAdded = (ulong)DateTime.Now.Ticks                            
            };

            // The key is written only after the data is flushed, so the key file never points past
            // the data written so far.
            keyFile.AddKey(record.Id, key);
        }


        public IFilePath FilePath
        {
            get { return _filePath; }
        }
    }
}
