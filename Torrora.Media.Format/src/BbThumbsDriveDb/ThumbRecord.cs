/*
 * Carries one data-file record in memory: id, folder path, file name, modification time, time
 * adjustment, encrypted flag and thumbnail bytes. One constructor builds it from a file on disk
 * and marks it as not from the thumb file. The other takes the values GetThumbRecord read and
 * marks it as from the thumb file. WriteNewFile reads the properties back to write each record.
 */
using Torrora.Common.Filesystem;

namespace Torrora.Media.Format.BbThumbsDriveDb
{
    public class ThumbRecord
    {
        readonly uint _id;

        readonly string _fileName;

        readonly string _encodedFolderPath;

        readonly ulong _modificationTime;

        readonly int _timeAdjustment;

        readonly byte _encrypted;

        readonly byte[] _thumbnail;

        readonly bool _recordIsFromThumbFile;

        public ThumbRecord(IFilePath filePath, byte[] thumbnail, bool usesTimeOffsets)
        {
            // The folder is converted with the same GetJavaUri option that
            // KeyFile.ComputeId(IFolderPath, ...) uses, so _id equals ComputeId(EncodedFolderPath,
            // fileName) and matches the key-file entry.
            _encodedFolderPath = JavaStringUtilities.GetJavaUri(filePath.Parent, JavaStringUtilities.JavaUriString.RelativePathUnencoded);
            _fileName = filePath.FileName;
            _id = KeyFile.ComputeId(filePath.Parent, filePath.FileName);
            // With usesTimeOffsets false the adjustment is 0; otherwise the current time zone's
            // raw offset is taken when the record is built.
            _timeAdjustment = usesTimeOffsets ? DeviceTimeUtilities.GetCurrentTimeZoneRawOffset() : 0;
            _modificationTime = DeviceTimeUtilities.GetJavaStyleLastModified(filePath);
            _encrypted = 0;
            // The array is kept by reference, so later changes to it show in Thumbnail and in what
            // WriteNewFile writes.
            _thumbnail = thumbnail;
            _recordIsFromThumbFile = false;
        }

        public ThumbRecord(uint id, string encodedFolderPath, string filename, ulong modificationTime, int timeAdjustment, byte encrypted, byte[] thumbnail)
        {
            _encodedFolderPath = encodedFolderPath;
            _fileName = filename;
            _id = id;
            _timeAdjustment = timeAdjustment;
            _modificationTime = modificationTime;
            _encrypted = encrypted;
            _thumbnail = thumbnail;
            _recordIsFromThumbFile = true;
        }

        public uint Id
        {
            get { return _id; }
        }

        public ulong ModificationTime
        {
            get { return _modificationTime; }
        }

        public int TimeAdjustment
        {
            get { return _timeAdjustment; }
        }

        public byte[] Thumbnail
        {
            get { return _thumbnail; }
        }

        public byte Encrypted
        {
            get { return _encrypted; }
        }

        public string EncodedFolderPath
        {
            get { return _encodedFolderPath; }
        }

        public string UnencodedFileName
        {
            get { return _fileName; }
        }

        public bool RecordIsFromThumbFile
        {
            get { return _recordIsFromThumbFile; }
        }
    }
}
