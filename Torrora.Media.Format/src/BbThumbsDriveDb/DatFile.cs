/*
 * Stores thumbnails in one data file: a 5-byte header (the int MagicDatfile and the VersionDatfile
 * byte) followed by records. Each record has a 0x11 marker, id, three lengths, modification time,
 * time adjustment and encrypted flag, then the folder path, file name and thumbnail bytes.
 * WriteNewFile writes all records from the start and passes each record's start position to
 * KeyFile.Add. GetThumbRecord later seeks to such a position and checks the id found there. Width
 * and Height are only stored and exposed.
 */
using System.Collections.Generic;
using System.IO;

using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;



namespace Torrora.Media.Format.BbThumbsDriveDb
{
    /// <summary>
    /// Reads and writes the thumbnail data file. Streams and the reader or writer are opened
    /// lazily; the reader is kept open between calls and released by CloseAll, and the writer
    /// is closed at the end of each write.
    /// </summary>
    public sealed class DatFile
    {
        /// <summary>
        /// Marker byte at each record start; GetThumbRecord returns null when the byte at the given
        /// offset differs.
        /// </summary>
        private const byte StartRecord = 0x11;

        private readonly IFilePath _datafilePath;

        private readonly int _height;

        private readonly int _width;

        private JavaBinaryReader _reader;

        private JavaBinaryWriter _writer;

        private Stream _inputStream;

        private Stream _outputStream;


        public DatFile(IFilePath datafilePath, int width, int height)
        {
            _datafilePath = datafilePath;
            _width = width;
            _height = height;
        }

        public int Height
        {
            get { return _height; }
        }

        public int Width
        {
            get { return _width; }
        }

        public ThumbRecord GetThumbRecord(ulong requestedId, ulong offset)
        {
            if (_inputStream == null)
            {
                // The stream is opened before ReadHeader runs, so ReadHeader's check for a null
                // path or a missing file is not reached on this path.
                _inputStream = _datafilePath.OpenRead();
            }

            if (_reader == null)
            {
                // ReadHeader is called outside the try below, so an invalid magic or version
                // reaches the caller as IOException rather than a null result.
                _reader = ReadHeader();

                if (_reader == null)
                {
                    return null;
                }
            }

            try
            {
                // Skip to the requested entry
                _reader.BaseStream.Seek((long)offset, SeekOrigin.Begin);

                if (_reader.ReadByte() == StartRecord)
                {
                    uint readId = _reader.ReadUInt32();
                    // Guards against an offset that holds a different record; the caller gets null
                    // rather than the wrong thumbnail.
                    if (readId != requestedId)
                    {
                        return null;
                    }

                    int folderPathSize = _reader.ReadInt32();
                    int filenameSize = _reader.ReadInt32();
                    int thumbSize = _reader.ReadInt32();
                    ulong modificationTime = _reader.ReadUInt64();
                    int timeAdjust = _reader.ReadInt32();
                    byte encrypted = _reader.ReadByte();

                    // Summing as long keeps the check from overflowing. As ints, two lengths of
                    // 2,000,000,000 would wrap to a negative sum and pass; as longs they sum to
                    // 4,000,000,000 and are rejected unless that many bytes remain.
                    long remainingBytes = _reader.BaseStream.Length - _reader.BaseStream.Position;
                    if ((folderPathSize < 0) || (filenameSize < 0) || (thumbSize < 0) ||
                        ((long)folderPathSize + filenameSize + thumbSize > remainingBytes))
                    {
                        return null;
                    }

                    string encodedFolderPath = _reader.ReadString(folderPathSize);
                    string filename = _reader.ReadString(filenameSize);
                    byte[] thumbnail = _reader.ReadBytes(thumbSize);

                    return new ThumbRecord(readId, encodedFolderPath, filename, modificationTime, timeAdjust, encrypted, thumbnail);
                }
            }
            catch (IOException)
            {
                return null;
            }

            return null;
        }

        public void WriteNewFile(IList<ThumbRecord> recordsToWrite, KeyFile keyFile)
        {
            Stream outputStream = _outputStream;
            JavaBinaryWriter writer = _writer;
            try
            {
                // No writeable stream
                if (outputStream == null)
                {
                    if (_datafilePath == null)
                    {
                        return;
                    }

                    outputStream = _datafilePath.OpenWrite();
                }

                if (writer == null)
                {
                    writer = new JavaBinaryWriter(outputStream);
                }

                writer.BaseStream.Seek(0, SeekOrigin.Begin);
                writer.WriteInt32(BbThumbsDbConstants.MagicDatfile);
                writer.Write(BbThumbsDbConstants.VersionDatfile);

                foreach (ThumbRecord thumbnail in recordsToWrite)
                {
                    // The position is taken before the marker is written, so the stored offset
                    // points at the 0x11 byte GetThumbRecord expects. The first record sits at 5,
                    // after 4 magic bytes and 1 version byte. The fixed part of each record, as
                    // GetThumbRecord reads it, is 30 bytes (1+4+4+4+4+8+4+1) before its strings
                    // and thumbnail. KeyFile.Add only changes keyFile in memory; keyFile.Save must
                    // run separately to keep the offsets.
                    keyFile.Add(thumbnail.EncodedFolderPath, thumbnail.UnencodedFileName, (ulong)writer.BaseStream.Position);
                    writer.Write(StartRecord);
                    writer.WriteUInt32(thumbnail.Id);
                    writer.Write4ByteStringLength(thumbnail.EncodedFolderPath);
                    writer.Write4ByteStringLength(thumbnail.UnencodedFileName);
                    // Thumbnail must be non-null here, since its Length is read.
                    writer.WriteInt32(thumbnail.Thumbnail.Length);
                    writer.WriteUInt64(thumbnail.ModificationTime);
                    writer.WriteInt32(thumbnail.TimeAdjustment);
                    writer.Write(thumbnail.Encrypted);
                    writer.WriteString(thumbnail.EncodedFolderPath);
                    writer.WriteString(thumbnail.UnencodedFileName);
                    writer.Write(thumbnail.Thumbnail);
                }

                // Follows the last record; it is not the 0x11 marker, so a read at this position
                // returns null.
                writer.Write(0xff);
                writer.Flush();
                // The writer is closed here and the fields are cleared, so a later call opens a
                // new writer.
                writer.Close();

                _outputStream = null;
                _writer = null;
                outputStream = null;
                writer = null;
            }
            finally
            {
                // On success the locals were nulled and match the fields, so nothing happens.
                // After an exception they still hold the stream or writer opened in this call,
                // differ from the fields, and are closed here.
                if (outputStream != _outputStream)
                {
                    if (outputStream != null)
                    {
                        outputStream.Close();
                        _outputStream = null;
                    }
                }

                if (writer != _writer)
                {
                    if (writer != null)
                    {
                        writer.Close();
                        _writer = null;
                    }
                }
            }
        }

        private JavaBinaryReader ReadHeader()
        {
            Stream inputStream = _inputStream;
            JavaBinaryReader reader = _reader;

            try
            {
                if (inputStream == null)
                {
                    if ((_datafilePath == null) || (!_datafilePath.Exists))
                    {
                        return null;
                    }

                    inputStream = _datafilePath.OpenRead();
                }

                if (reader == null)
                {
                    reader = new JavaBinaryReader(inputStream);
                }

                reader.BaseStream.Seek(0, SeekOrigin.Begin);

                // Both checks throw IOException; the finally block then closes the new reader and
                // clears both fields.
                if ((long)reader.ReadUInt32() != BbThumbsDbConstants.MagicDatfile)
                {
                    throw new IOException("invalid file");
                }

                int version = reader.ReadByte();
                if (version != BbThumbsDbConstants.VersionDatfile)
                {
                    throw new IOException("version mismatch");
                }

                // Fields are set only after both checks pass, which is how the finally block tells
                // success from failure.
                _inputStream = inputStream;
                _reader = reader;
            }
            finally
            {
                if (reader != _reader)
                {
                    if (reader != null)
                    {
                        _inputStream = null;
                        _reader = null;

                        reader.Close();
                    }
                }
            }

            return reader;
        }

        public void CloseAll()
        {
            // Each field is nulled after closing, so the next GetThumbRecord reopens the file and
            // rereads the header.
            if (_inputStream != null)
            {
                _inputStream.Close();
                _inputStream = null;
            }

            if (_reader != null)
            {
                _reader.Close();
                _reader = null;
            }

            if (_outputStream != null)
            {
                _outputStream.Flush();
                _outputStream.Close();
                _outputStream = null;
            }

            if (_writer != null)
            {
                _writer.Flush();
                _writer.Close();
                _writer = null;
            }
        }
    }
}
