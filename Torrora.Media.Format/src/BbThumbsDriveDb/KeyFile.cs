using System;
using System.Collections.Generic;
using System.IO;

using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;



namespace Torrora.Media.Format.BbThumbsDriveDb
{
    /// <summary>
    /// Maps file ids to record offsets in the data file. Ids that are already taken go into a
    /// collision array kept sorted by folder path.
    /// </summary>
    public sealed class KeyFile
    {
        private readonly IFilePath _filePath;

        private IDictionary<uint, ulong> _offsets;
        private Collision[] _collisions;


        public KeyFile(IFilePath keyFilePath)
        {
            _offsets = new Dictionary<uint, ulong>();
            _filePath = keyFilePath;
        }

        public IDictionary<uint, ulong> Offsets
        {
            get { return _offsets; }
        }

        public Collision[] Collisions
        {
            get { return _collisions; }
        }


        public void Clear()
        {
            _offsets.Clear();
            _collisions = new Collision[0];
        }

        public void Load()
        {
            JavaBinaryReader reader = null;
            if ((_filePath == null) || (!_filePath.Exists))
            {
                return;
            }

            Stream stream;
            try
            {
                stream = _filePath.OpenRead();
                reader = new JavaBinaryReader(stream);

                if (reader.ReadInt32() != BbThumbsDbConstants.MagicKeyfile)
                {
                    throw new IOException("magic mismatch");
                }

                int version = reader.ReadByte();
                if (version != BbThumbsDbConstants.VersionKeyfile)
                {
                    throw new IOException("version mismatch");
                }

                uint collisionCount = reader.ReadUInt32();
                // The stored count of offset records is skipped. Offset records are instead read
                // until a zero id or the end of the stream.
                reader.ReadUInt32();
                _offsets = new Dictionary<uint, ulong>();
                long remainingBytes = Math.Max(0L, reader.BaseStream.Length - reader.BaseStream.Position);
                // The array size is capped by the bytes remaining in the stream, so a corrupt
                // count cannot force a huge allocation. The array then grows as entries are
                // actually read.
                var collisions = new Collision[Math.Min((long)collisionCount, remainingBytes)];

                int collisionIdx = 0;
                if (collisionCount > 0)
                {
                    while (true)
                    {
                        string encodedFolderPath;
                        // Save writes the combined length and then the folder path and file name
                        // with no length of their own, so both read back as one string. An empty
                        // one ends the collision list, which matches the zero-length marker
                        // written by Save.
                        if ((encodedFolderPath = reader.ReadString()).Length == 0)
                        {
                            break;
                        }

                        // The folder path ends with a slash, so the file name follows the last one.
                        int nameStart = encodedFolderPath.LastIndexOf('/') + 1;
                        string fileName = encodedFolderPath.Substring(nameStart);
                        encodedFolderPath = encodedFolderPath.Substring(0, nameStart);

                        ulong offset = reader.ReadUInt64();
                        var entry = new Collision(encodedFolderPath, fileName, offset);
                        if (collisionIdx >= collisions.Length)
                        {
                            Array.Resize(ref collisions, (collisionIdx + 1));
                        }

                        collisions[collisionIdx++] = entry;
                    }
                }

                if (collisionIdx != collisionCount)
                {
                    Array.Resize(ref collisions, collisionIdx);
                }

                _collisions = collisions;

                uint id;
                long count = reader.BaseStream.Length;
                // The loop stops on a zero id or when fewer than 4 bytes remain. Save writes only
                // a 2-byte zero at the end, so normally the length check is what ends reading.
                while (((count - reader.BaseStream.Position) >= 4) && ((id = reader.ReadUInt32()) != 0))
                {
                    ulong offset = reader.ReadUInt64();
                    // Dictionary.Add throws on a duplicate id, and this aborts the whole load.
                    _offsets.Add(id, offset);
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }

        public void Close()
        {
            _collisions = null;
            _offsets.Clear();
        }

        public void Save()
        {
            JavaBinaryWriter writer = null;

            try
            {
                long totalFileSize;
                // If the size can't be read, totalFileSize stays 0 and the space check below runs.
                _filePath.TryGetFileSizeInBytes(FileInfoRefreshPolicy.RefreshTwoSeconds, out totalFileSize);
                Stream stream = _filePath.OpenWrite();
                writer = new JavaBinaryWriter(stream);

                IDictionary<uint, ulong> offsets = _offsets;
                int collisionLength = _collisions == null ? 0 : _collisions.Length;

                // If we only need as much space as we already have, we're okay to reuse the file.
                int spaceRequired = BbThumbsDbConstants.HeaderSize //header
                                    + offsets.Count * BbThumbsDbConstants.RecordSize //old entries
                                    + collisionLength * 32 //collisions conservative estimate
                                    + 4; //1 long at the end to mark the end of the collisions
                if (totalFileSize < spaceRequired)
                {
                    long freeSpace = _filePath.Volume.GetDriveSpace(DriveRefreshPolicy.NoRefresh).FreeBytes; // freeSpace is in bytes
                    if (freeSpace >= spaceRequired)
                    {
                        // Seeking past the end and back, without writing, does not grow the file
                        // by itself. Space is only actually claimed by the writes that follow.
                        writer.Seek(spaceRequired, SeekOrigin.Begin);
                        writer.Seek(0, SeekOrigin.Begin);
                    }
                }

                writer.WriteInt32(BbThumbsDbConstants.MagicKeyfile);
                writer.Write(BbThumbsDbConstants.VersionKeyfile);
                writer.WriteInt32(collisionLength);
                writer.WriteInt32(offsets.Count);

                if ((collisionLength > 0) && (_collisions != null))
                {
                    for (int i = 0; i < collisionLength; i++)
                    {
                        Collision entry = _collisions[i];
                        ulong offset = entry.RawOffset;
                        int encodedFolderLength;
                        encodedFolderLength = System.Text.Encoding.UTF8.GetBytes(entry.EncodedFolderPath).Length;
                        encodedFolderLength += System.Text.Encoding.UTF8.GetBytes(entry.FileName).Length;
                        // The combined UTF-8 length of folder and file name is written before the
                        // strings, and it is truncated to short.
                        writer.WriteInt16((short)encodedFolderLength);
                        writer.WriteString(entry.EncodedFolderPath);
                        writer.WriteString(entry.FileName);
                        writer.WriteUInt64(offset);
                    }

                    writer.WriteInt16(0);
                }

                ICollection<uint> keys = offsets.Keys;
                foreach (uint key in keys)
                {
                    ulong offset = offsets[key];
                    writer.WriteUInt32(key);
                    writer.WriteUInt64(offset);
                }

                writer.WriteInt16(0);
            }
            finally
            {
                if (writer != null)
                {
                    writer.Close();
                }
            }
        }

        public void Add(IFilePath filePath, ulong offset)
        {
            string encodedFolderPath = JavaStringUtilities.GetJavaUri(filePath.Parent, JavaStringUtilities.JavaUriString.RelativePathUnencoded);
            Add(encodedFolderPath, filePath.FileName, offset);
        }

        public void Add(string encodedFolderPath, string filename, ulong offset)
        {
            uint id = ComputeId(encodedFolderPath, filename);
            // The first file with a given id goes into the offsets map. Only later files with the
            // same id become collisions, and the first one is never added to the collision list.
            if (!_offsets.ContainsKey(id))
            {
                _offsets[id] = offset;
                return;
            }

            int newIndex;
            if (_collisions == null)
            {
                _collisions = new Collision[1];
                newIndex = 0;
            }
            else
            {
                int len = _collisions.Length;
                var searchEntry = new Collision(encodedFolderPath, filename, offset);
                // The match is by folder path only, so a second file in the same folder with a
                // clashing id overwrites the existing entry's offset instead of adding a new one.
                newIndex = Array.BinarySearch(_collisions, 0, len, searchEntry);
                if (newIndex >= 0)
                {
                    _collisions[newIndex].Offset = offset;
                    return;
                }

                // The complement of a negative result is the insertion point. The array grows by
                // one and the tail shifts right to keep it sorted.
                newIndex = ~newIndex;
                Array.Resize(ref _collisions, len + 1);
                Array.Copy(_collisions, newIndex, _collisions, (newIndex + 1), len - newIndex);
            }

            _collisions[newIndex] = new Collision(encodedFolderPath, filename, offset);
        }

        /// <summary>
        /// This method exists because JavaStringUtilities.GetJavaUri(folderPath) would encode the result
        /// when this is what we want to avoid any disk activity.
        /// </summary>
        /// <param name="folderPath"></param>
        /// <returns></returns>
        private static string GetRelativeUri(IFolderPath folderPath)
        {
            return JavaStringUtilities.GetJavaUri(folderPath, JavaStringUtilities.JavaUriString.RelativePathUnencoded);
        }

        /// <summary>
        /// This method is the same as ComputeId, except the encodedFolderPath is already encoded.
        /// </summary>
        /// <param name="encodedFolderPath"></param>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static uint ComputeId(string encodedFolderPath, string filename)
        {
            return ComputeAnId(encodedFolderPath, filename);
        }

        /// <summary>
        /// This method assumes that the foldepath has not been encoded using an html compatible encoding algorithm
        /// </summary>
        /// <param name="folderPath"></param>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static uint ComputeId(IFolderPath folderPath, string filename)
        {
            return ComputeAnId(GetRelativeUri(folderPath), filename);
        }

        /// <summary>
        /// Id is computed by adding the Java-style hash code of the folder path URI
        /// to the Java-style hash code of the filename; the sum is returned as an
        /// unsigned integer.
        /// </summary>
        /// <param name="folderPathUri"></param>
        /// <param name="filename"></param>
        /// <returns></returns>
        private static uint ComputeAnId(string folderPathUri, string filename)
        {
            // Both hashes are int and their sum wraps on overflow before the cast. The cast to
            // uint keeps the bit pattern, so a negative sum becomes a large id.
            return (uint)(JavaStringUtilities.GetHashCode(folderPathUri, 0, folderPathUri.Length) + JavaStringUtilities.GetHashCode(filename));
        }
    }
}
