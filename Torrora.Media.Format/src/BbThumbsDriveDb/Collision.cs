/*
 * Holds one key-file entry whose id clashes with an id already in the offsets table: its folder
 * path, file name and data-file offset. KeyFile keeps these in an array sorted by CompareTo and
 * finds them with Array.BinarySearch, setting Offset in place on a match. Id is computed from path
 * and name on first use.
 */
using System;

using Torrora.Common.Filesystem;



namespace Torrora.Media.Format.BbThumbsDriveDb
{
    public class Collision : IComparable
    {
        private readonly string _encodedFolderPath;
        private readonly string _filename;
        private uint _id;
        private ulong _offset;

        public Collision(string encodedFolderPath, string filename, ulong offset)
        {
            _encodedFolderPath = encodedFolderPath;
            _filename = filename;
            _offset = offset;
        }

        public Collision(string encodedFolderPath, string filename, uint id, ulong offset)
            : this(encodedFolderPath, filename, offset)
        {
            _id = id;
        }

        public uint Id
        {
            get
            {
                // 0 means not yet computed, so a computed id of 0 is recomputed on every read.
                if (_id == 0)
                {
                    _id = KeyFile.ComputeId(_encodedFolderPath, _filename);
                }

                return _id;
            }
        }

        public string EncodedFolderPath
        {
            get { return _encodedFolderPath; }
        }

        public string FileName
        {
            get { return _filename; }
        }

        public ulong Offset
        {
            get { return _offset; }
            set { _offset = value; }
        }

        /// <summary>
        /// Same value as Offset, read-only; KeyFile.Save writes it.
        /// </summary>
        public ulong RawOffset
        {
            get { return _offset; }
        }


        /// <summary>
        /// Folder paths match ignoring case, but file names only when exactly equal, so "a.JPG" and
        /// "a.jpg" in one folder differ.
        /// </summary>
        public bool IsSameFile(Collision collisionEntry)
        {
            return _encodedFolderPath.Equals(collisionEntry.EncodedFolderPath, StringComparison.InvariantCultureIgnoreCase) &&
                _filename.Equals(collisionEntry.FileName, StringComparison.InvariantCulture);
        }

        public int CompareTo(object obj)
        {
            var compare = obj as Collision;
            if (compare == null)
            {
                throw new ArgumentException(string.Format("Collision.CompareTo can only compare objects of type Collision.  Type: {0}",
                    obj.GetType()));
            }

            // Ordering uses only the folder path: two entries in one folder compare equal whatever
            // their file names, and other paths order by their lower-cased invariant forms.
            if (_encodedFolderPath.Equals(compare.EncodedFolderPath, StringComparison.InvariantCultureIgnoreCase))
            {
                return 0;
            }

            string otherFolderPath = JavaStringUtilities.ToLowerInvariant(compare.EncodedFolderPath);
            string folderPath = JavaStringUtilities.ToLowerInvariant(_encodedFolderPath);

            return (folderPath.CompareTo(otherFolderPath));
        }
    }
}
