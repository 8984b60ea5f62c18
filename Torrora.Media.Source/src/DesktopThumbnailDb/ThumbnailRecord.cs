/*
 * Holds one thumbnail's image bytes together with its id, folder path, file name, modification
 * time and time adjustment, exposed as read-only properties over private fields that only the
 * constructor sets.
 */
using Torrora.Common.Utilities;

namespace Torrora.Media.Source.DesktopThumbnailDb
{
    /// <summary>
    /// A class to encapsulate the thumbnail image data and related metadata.
    /// </summary>
    public class ThumbnailRecord : IThumbnailRecord
    {
        private long _id;
        private string _fileName;
        private string _folderPath;
        private ulong _modificationTime;
        private int _timeAdjustment;
        private byte[] _thumbnail;
        private bool _recordIsFromThumbFile;

        /// <summary>
        /// Constructor for thumbnail record.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="folderPath"></param>
        /// <param name="filename"></param>
        /// <param name="modificationTime"></param>
        /// <param name="timeAdjustment"></param>
        /// <param name="thumbnail"></param>
        public ThumbnailRecord(long id, string folderPath, string filename, ulong modificationTime, int timeAdjustment, byte[] thumbnail)
        {
            _folderPath = folderPath;
            _fileName = filename;
            _id = id;
            _timeAdjustment = timeAdjustment;
            _modificationTime = modificationTime;
            _thumbnail = thumbnail;
            // The only constructor always sets this flag to true, so every record built by this
            // type reports RecordIsFromThumbFile as true.
            _recordIsFromThumbFile = true;
        }

        /// <summary>
        /// Gets the file id.
        /// </summary>
        public long Id
        {
            get { return _id; }
        }

        /// <summary>
        /// Returns the unsigned value handed to the constructor; no conversion or time adjustment
        /// is applied here.
        /// </summary>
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
            // Returns the array passed to the constructor itself, not a copy, so any change to its
            // elements is seen by every holder of this record.
            get { return _thumbnail; }
        }

        public string FolderPath
        {
            get { return _folderPath; }
        }

        public string FileName
        {
            get { return _fileName; }
        }

        public bool RecordIsFromThumbFile
        {
            get { return _recordIsFromThumbFile; }
        }
    }
}
