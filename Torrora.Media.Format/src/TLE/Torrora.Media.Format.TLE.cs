/*
 * Reads and writes a tag-length-value record format in a DataBuffer, and builds such a record
 * stream from a music library. Each field is a one-byte tag, a length in 7-bit groups (most
 * significant group first, high bit meaning "more follows"), and then the payload. TLEUtilities
 * holds the field codecs. TLEWriter walks the library and emits a header (full exports only), name
 * tables for artists, album artists, albums and genres, the tracks, the playlists, and for
 * incremental libraries the deletions and playlist edits. It ends with four zero bytes. Nothing
 * reaches the output stream until the whole buffer is built.
 */
namespace Torrora.Media.Format.TLE
{
    using Torrora.Common.Filesystem;
    using Torrora.Common.Utilities;
    using CalneVio.Services.Tasks;
    using Torrora.Media;
    using Torrora.Media.Common;
    using Torrora.Media.Device;
    using Torrora.Media.Music;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;

    /// <summary>
    /// Stateless helpers. Every read* method advances the buffer past what it consumed, except
    /// getType, which only peeks. Every write* method appends at the current position.
    /// </summary>
    public static class TLEUtilities
    {
        /// <summary>
        /// One byte per character, so a character count here equals a byte count.
        /// </summary>
        public static readonly Encoding Latin1 = Encoding.GetEncoding("iso-8859-1");

        /// <summary>
        /// Consumes the tag byte before comparing it, so on a mismatch the ArgumentException leaves
        /// the buffer one byte further on.
        /// </summary>
        public static int readIntegerField(DataBuffer buf, int type)
        {
            int tag = buf.readUnsignedByte();
            if (tag != type)
            {
                throw new ArgumentException();
            }
            return readIntegerField(buf);
        }

        public static int readIntegerField(DataBuffer buf)
        {
            return readIntegerFieldWithLength(buf, buf.readCompressedInt());
        }

        /// <summary>
        /// Only payload sizes of 1, 2 and 4 bytes are accepted. Sizes 1 and 2 read back as
        /// non-negative values. Size 4 is signed, which is how writeIntegerField round-trips
        /// negative numbers.
        /// </summary>
        public static int readIntegerFieldWithLength(DataBuffer buf, int length)
        {
            switch (length)
            {
                case 1:
                    return buf.readUnsignedByte();

                case 2:
                    return buf.readUnsignedShort();

                case 4:
                    return buf.readInt();
            }
            throw new ArgumentException("buf");
        }

        public static long readLongField(DataBuffer buf, int type)
        {
            byte tag = (byte) buf.readUnsignedByte();
            if (tag != type)
            {
                throw new ArgumentException();
            }
            return readLongField(buf);
        }

        public static long readLongField(DataBuffer buf)
        {
            return readLongFieldWithLength(buf, buf.readCompressedInt());
        }

        /// <summary>
        /// Size 4 is read unsigned here, unlike the int reader. A value of 3,000,000,000 is written
        /// by writeLongField as four bytes and comes back intact rather than negative.
        /// </summary>
        public static long readLongFieldWithLength(DataBuffer buf, int length)
        {
            switch (length)
            {
                case 1:
                    return buf.readUnsignedByte();

                case 2:
                    return buf.readUnsignedShort();

                case 4:
                    return buf.readUnsignedInt();

                case 8:
                    return buf.readLong();
            }
            throw new ArgumentException("buf");
        }

        public static byte[] readDataField(DataBuffer buf, int type)
        {
            if (buf.readUnsignedByte() == type)
            {
                return readDataField(buf);
            }
            throw new ArgumentException();
        }

        /// <summary>
        /// Allocates exactly the declared length and fills it completely from the buffer.
        /// </summary>
        public static byte[] readDataField(DataBuffer buf)
        {
            byte[] array = new byte[buf.readCompressedInt()];
            buf.readFully(array);
            return array;
        }

        public static string readStringField(DataBuffer buf, int type)
        {
            return readStringField(buf, type, true);
        }

        public static string readStringField(DataBuffer buf, int type, bool stripNull)
        {
            if (buf.readUnsignedByte() != type)
            {
                throw new ArgumentException();
            }
            return readStringField(buf, stripNull);
        }

        /// <summary>
        /// Decodes straight from the backing array at the current position and then skips the field
        /// length. A byte order mark at the start of the payload makes StreamReader switch away
        /// from Latin-1. That is why the decoded string can be shorter than the byte length.
        /// </summary>
        public static string readStringField(DataBuffer buf, bool stripNull)
        {
            int length = buf.readCompressedInt();
            byte[] array = buf.getArray();
            int arrayPosition = buf.getArrayPosition();
            string str = null;
            using (MemoryStream stream = new MemoryStream(array, arrayPosition, length))
            {
                using (StreamReader reader = new StreamReader(stream, Latin1, true))
                {
                    str = reader.ReadToEnd();
                }
            }
            buf.skipBytes(length);
            // Removes at most one trailing NUL character, which matches the single zero byte the
            // writers append when addNull is set.
            if ((stripNull && (length > 0)) && (str[str.Length - 1] == '\0'))
            {
                str = str.Substring(0, str.Length - 1);
            }
            return str;
        }

        /// <summary>
        /// Payload decoding is delegated to UnicodeServiceUtilities.readString. This method only
        /// decides whether a byte order mark is expected and keeps the buffer position consistent
        /// on failure.
        /// </summary>
        public static string readStringFieldEncoded(DataBuffer buf)
        {
            int position = buf.getPosition();
            int tag = buf.readUnsignedByte();
            int length = buf.readCompressedInt();
            byte[] array = buf.getArray();
            int arrayPosition = buf.getArrayPosition();
            // A BOM is expected when the tag has its high bit set, unless the top four bits are
            // all ones. For example, 0x85 expects one while 0xF5 does not. getType uses the same
            // rule when it strips the flag.
            bool bHasBOM = ((tag & 0x80) != 0) && (!((tag & 240) == 240));
            try
            {
                if (bHasBOM && (length < 1))
                {
                    throw new EndOfStreamException();
                }
                string str = UnicodeServiceUtilities.readString(array, arrayPosition, length, bHasBOM);
                buf.skipBytes(length);
                return str;
            }
            catch (EndOfStreamException)
            {
                // Rewinds to the tag byte so a failed read leaves the buffer where the field
                // begins, not partway through it.
                buf.setPosition(position);
                throw;
            }
        }

        /// <summary>
        /// Decodes the 7-bit-group length format byte by byte. The bytes 0x81 0x00 give 1, shifted
        /// to 128, OR 0 = 128. At most five bytes are accepted.
        /// </summary>
        public static int readCompressedInt(ReadByteDelegate readByteDelegate)
        {
            int value = 0;
            int continuationCount = 0;
            while (true)
            {
                byte current = readByteDelegate();
                value |= current & 0x7f;
                if ((current & 0x80) == 0)
                {
                    return value;
                }
                continuationCount++;
                // After four continuation bytes the value holds 28 bits, and the next shift by 7
                // would push bits 25 to 27 past bit 31. So any value with those bits set is
                // rejected, as is a sixth byte.
                if ((continuationCount > 4) || ((continuationCount == 4) && ((value & 0x0e000000) != 0)))
                {
                    throw new FormatException();
                }
                value = value << 7;
            }
        }

        public static void writeDataField(DataBuffer buf, int type, byte[] data, int offset, int length)
        {
            buf.writeByte(type);
            buf.writeCompressedInt(length);
            if (data != null)
            {
                buf.write(data, offset, length);
            }
        }

        /// <summary>
        /// Writes each character of value[start..start+len) as a single byte. When addNull is set,
        /// a zero byte is added and counted in the declared length.
        /// </summary>
        public static void writeDataField(DataBuffer buf, int type, string value, int start, int len, bool addNull)
        {
            buf.writeByte(type);
            buf.writeCompressedInt(len + (addNull ? 1 : 0));

            // len becomes the exclusive end index from here on.
            len += start;

            for (int i = start; i < len; i++)
            {
                buf.writeByte(value[i]);
            }
            if (addNull)
            {
                buf.writeByte(0);
            }
        }

        /// <summary>
        /// Writes the tag, reserves five bytes for the length, and lets the delegate append the
        /// payload. It then goes back and fills in the length in padded five-byte form, so the
        /// payload never has to move.
        /// </summary>
        public static void writeField(DataBuffer db, int type, TLEDumpFieldDelegate dumpFieldDel)
        {
            db.writeByte(type);
            int position = db.getPosition();
            // writeInt plus writeByte reserve exactly the five bytes that the length loop below
            // overwrites.
            db.writeInt(0);
            db.writeByte(0);
            dumpFieldDel(type, db);
            int endPosition = db.getPosition();
            // The five reserved bytes are excluded, leaving only what the delegate wrote.
            uint payloadLength = (uint) ((endPosition - position) - 5);
            db.setPosition(position);
            // Four continuation bytes for bits 28, 21, 14 and 7, then the low seven bits. A
            // payload of 300 becomes 0x80 0x80 0x80 0x82 0x2C. readCompressedInt accepts this,
            // because the leading groups add zero.
            for (int shift = 0x1c; shift > 0; shift -= 7)
            {
                db.writeByte((int) (payloadLength >> shift) | 0x80);
            }
            db.writeByte((int) (payloadLength & 0x7fL));
            db.setPosition(endPosition);
        }

        public static void writeByteField(DataBuffer buf, int type, byte value)
        {
            buf.writeByte(type);
            buf.writeCompressedInt(1);
            buf.writeByte(value);
        }

        public static void writeBooleanField(DataBuffer buf, int type, bool value)
        {
            buf.writeByte(type);
            buf.writeCompressedInt(1);
            if (value)
            {
                buf.writeByte(1);
            }
            else
            {
                buf.writeByte(0);
            }
        }

        /// <summary>
        /// Picks the smallest of 1, 2 or 4 payload bytes. For example, 200 takes one byte and 300
        /// takes two. fourByteAlways forces four bytes.
        /// </summary>
        public static void writeIntegerField(DataBuffer buf, int type, int value, bool fourByteAlways)
        {
            buf.writeByte(type);
            // The int is widened to long with sign extension, so any negative value has upper bits
            // set and is written in four bytes.
            if (((value & -65536L) != 0L) || fourByteAlways)
            {
                buf.writeCompressedInt(4);
                buf.writeInt(value);
            }
            else if ((value & 0xff00) != 0)
            {
                buf.writeCompressedInt(2);
                buf.writeShort(value);
            }
            else
            {
                buf.writeCompressedInt(1);
                buf.writeByte(value);
            }
        }

        /// <summary>
        /// The same choice over 1, 2, 4 or 8 bytes. For example, 70,000 needs four bytes, and
        /// anything negative or above 32 bits needs eight.
        /// </summary>
        public static void writeLongField(DataBuffer buf, int type, long value, bool eightByteAlways)
        {
            buf.writeByte(type);
            if (((value & -4294967296L) != 0L) || eightByteAlways)
            {
                buf.writeCompressedInt(8);
                buf.writeLong(value);
            }
            else if ((value & 0xffff0000L) != 0L)
            {
                buf.writeCompressedInt(4);
                buf.writeInt((int) value);
            }
            else if ((value & 0xff00L) != 0L)
            {
                buf.writeCompressedInt(2);
                buf.writeShort((int) value);
            }
            else
            {
                buf.writeCompressedInt(1);
                buf.writeByte((int) value);
            }
        }

        public static void writeStringField(DataBuffer buf, int type, string value)
        {
            int len = (value != null) ? value.Length : 0;
            writeStringField(buf, type, value, 0, len, false);
        }

        public static void writeStringField(DataBuffer buf, int type, string value, bool addNull)
        {
            int len = (value != null) ? value.Length : 0;
            writeStringField(buf, type, value, 0, len, addNull);
        }

        public static void writeStringField(DataBuffer buf, int type, string value, int offset, int length)
        {
            writeStringField(buf, type, value, offset, length, false);
        }

        /// <summary>
        /// Encodes the substring with a byte order mark directly into the backing array, five bytes
        /// past the tag. It then writes the real length and slides the data back over whatever part
        /// of the five bytes the length did not use.
        /// </summary>
        public static void writeStringField(DataBuffer buf, int type, string value, int offset, int len, bool addNull)
        {
            // Reserves room on the basis of two bytes per character plus a small fixed overhead.
            // The backing array fetched below is then used for direct writes past the current
            // position.
            buf.ensureCapacity(len + len + 2 + 5 + 1);
            buf.writeByte(type);

            byte[] buffer = buf.getArray();
            // Five bytes is the largest length encoding, so the encoded data cannot be overwritten
            // by the length written afterwards.
            int start = buf.getArrayPosition() + 5;

            int encodedLength = UnicodeServiceUtilities.CodeBOM(value, offset, offset + len, buffer, start);

            // When the output begins with 0xEF 0xFF, the terminator added for addNull is two zero
            // bytes instead of one, and the declared length grows to match.
            bool twoByteTerminator = (encodedLength > 2) && ((buffer[start] == 0xef) && (buffer[start + 1] == 0xff));

            // The length includes the terminator: one zero byte, or two when twoByteTerminator is set.
            buf.writeCompressedInt(encodedLength + (addNull ? (twoByteTerminator ? 2 : 1) : 0));
            
            // Array.Copy handles the overlapping source and destination correctly. With a one-byte
            // length, the data moves four bytes towards the tag.
            if (start != buf.getArrayPosition())
            {
                Array.Copy(buffer, start, buffer, buf.getArrayPosition(), encodedLength);
            }

            // The data already sits in the array, so the position only needs advancing over it.
            buf.skipBytes(encodedLength);
            if (addNull)
            {
                buf.writeByte(0);
                if (twoByteTerminator)
                {
                    buf.writeByte(0);
                }
            }

            buf.trim(false);
        }

        /// <summary>
        /// Writes nothing when value or encodingName is null. Otherwise it writes the tag with the
        /// sign flag set, a length of the data plus one, one encoding byte, and the bytes produced
        /// by UnicodeServiceUtilities.GetBytes for that encoding.
        /// </summary>
        public static void writeStringFieldEncoded(DataBuffer buf, int type, string value, string encodingName)
        {
            if ((value == null) || (encodingName == null))
            {
                return;
            }
            int dataLength = value.Length;
            int lengthSize = getLengthStructureSize(dataLength + 2);
            byte[] array = null;
            buf.ensureCapacity(dataLength + lengthSize + 2);
            byte[] bufferArray = buf.getArray();
            int arrayPosition = buf.getArrayPosition();
            byte encoding = UnicodeServiceUtilities.getEncoding(encodingName);
            if (encoding == UnicodeServiceConstants.UNDEFINED)
            {
                encodingName = string.Empty;
            }
            // The high bit marks the field as encoded. It is the same bit that getType can strip
            // and that readStringFieldEncoded tests.
            type |= UnicodeServiceConstants.ENCODING_SIGN_FLAG;
            try
            {
                array = UnicodeServiceUtilities.GetBytes(value, encodingName);
                if (array != null)
                {
                    dataLength = array.Length;
                    lengthSize = getLengthStructureSize(((dataLength + 1) + lengthSize) + 1);
                    buf.ensureCapacity(((dataLength + 1) + lengthSize) + 1);
                }
            }
            finally
            {
                buf.setPosition(arrayPosition);
            }
            buf.setPosition(arrayPosition);

            buf.writeByte(type);
            // The extra one in the length accounts for the encoding byte that follows.
            buf.writeCompressedInt(dataLength + 1);
            buf.writeByte(encoding);

            if (array != null)
            {
                arrayPosition = buf.getArrayPosition();
                bufferArray = buf.getArray();
                Array.Copy(array, 0, bufferArray, arrayPosition, dataLength);
            }
            
            buf.skipBytes(dataLength);
            buf.trim(false);
        }

        /// <summary>
        /// Scans field by field from the current position and stops with the buffer at the matching
        /// tag, which is not consumed. It returns false once getType finds no byte left.
        /// </summary>
        public static bool findType(DataBuffer buffer, int type)
        {
            try
            {
                while (true)
                {
                    int tag = getType(buffer);
                    if (tag == type)
                    {
                        return true;
                    }
                    skipField(buffer);
                }
            }
            catch (EndOfStreamException)
            {
            }
            return false;
        }

        /// <summary>
        /// Skips the tag, then reads the length and skips that many payload bytes.
        /// </summary>
        public static void skipField(DataBuffer buffer)
        {
            buffer.skipBytes(1);
            int length = buffer.readCompressedInt();
            buffer.skipBytes(length);
        }

        public static int getType(DataBuffer buffer)
        {
            return getType(buffer, false);
        }

        /// <summary>
        /// Peeks at the tag without advancing. With convertTag set, the high flag bit is cleared
        /// unless the top four bits are all ones. For example, 0x85 becomes 0x05 and 0xF3 stays
        /// 0xF3.
        /// </summary>
        public static int getType(DataBuffer buffer, bool convertTag)
        {
            if (buffer.available() < 1)
            {
                throw new EndOfStreamException();
            }
            byte[] array = buffer.getArray();
            int arrayPosition = buffer.getArrayPosition();
            int tag = array[arrayPosition] & 0xff;
            if (!convertTag || (((tag & 128) == 0) || ((tag & 240) == 240)))
            {
                return tag;
            }
            return (tag & -129);
        }

        /// <summary>
        /// Total bytes for an integer field written without forcing: one tag, one length byte and
        /// the payload. That gives 6, 4 or 3, matching the choice in writeIntegerField.
        /// </summary>
        public static int getIntegerFieldSize(int i)
        {
            if ((i & -65536L) != 0L)
            {
                return 6;
            }
            if ((i & 0xff00) != 0)
            {
                return 4;
            }
            return 3;
        }

        /// <summary>
        /// Counts the 7-bit groups needed for a length, starting from five and dropping one for
        /// each leading empty group. For example, 300 needs 2 and 0 needs 1.
        /// </summary>
        private static int getLengthStructureSize(int ilength)
        {
            uint length = (uint) ilength;
            int size = 5;
            for (int i = 0x1c; i > 0; i -= 7)
            {
                if (((length >> i) & 0x7fL) != 0L)
                {
                    break;
                }
                size--;
            }
            return size;
        }

        /// <summary>
        /// Length bytes, plus one tag byte, plus the data. A 300-byte payload gives 2 + 1 + 300 =
        /// 303.
        /// </summary>
        public static int getFieldSize(int dataSize)
        {
            return ((getLengthStructureSize(dataSize) + 1) + dataSize);
        }

        /// <summary>
        /// Drops trailing zero bytes and maps each remaining byte directly to a character. Only the
        /// trimmed count is skipped, so any trailing zeros stay ahead of the position.
        /// </summary>
        public static string getStringFromBuffer(DataBuffer buf, int length)
        {
            byte[] array = buf.getArray();
            int arrayPosition = buf.getArrayPosition();
            int trimmedLength = length;
            while ((trimmedLength > 0) && (array[(trimmedLength + arrayPosition) - 1] == 0))
            {
                trimmedLength--;
            }
            StringBuilder builder = new StringBuilder(trimmedLength);
            for (int i = arrayPosition; i < arrayPosition + trimmedLength; i++)
            {
                builder.Append((char) array[i]);
            }
            string str = builder.ToString();
            buf.skipBytes(trimmedLength);
            return str;
        }

        /// <summary>
        /// Reads exactly one byte and treats any non-zero value as true.
        /// </summary>
        public static bool readBoolFieldWithLength(DataBuffer buffer, int length)
        {
            return (buffer.readByte() != 0);
        }

        /// <summary>
        /// Byte source for readCompressedInt, which lets the decoder work without a DataBuffer.
        /// </summary>
        public delegate byte ReadByteDelegate();
    }


    /// <summary>
    /// Serialises one music library into the field stream. A capability object refreshes each
    /// track's status before that status is written.
    /// </summary>
    public class TLEWriter
    {
        private readonly MediaSource _source;
        private readonly ICapability _capability;
        private readonly IMusicLibrary _library;
        private readonly IntegerLibraryId _libraryId;

        public TLEWriter(IMusicLibrary library, IntegerLibraryId libraryId, MediaSource source)
            : this(library, libraryId, source, DeviceCapability.Default)
        {}

        public TLEWriter(IMusicLibrary library, IntegerLibraryId libraryId, MediaSource source, ICapability capability)
        {
            _library = library;
            _libraryId = libraryId;
            _source = source;
            _capability = capability;
        }

        /// <summary>
        /// Serialises with on-device info and playlist videos only into a temporary file, then
        /// checksums it. The file is deleted in the finally block even when writing or hashing
        /// throws.
        /// </summary>
        public string GenerateTLEHash(IDictionary<IntegerAlbumId, int> artOffsets)
        {
            TLEWriter writer = new TLEWriter(_library, _libraryId, _source);

            // create temp file to write into
            FilePath tpnFile = new FilePath(Path.GetTempFileName());

            try
            {
                using (Stream stream = tpnFile.OpenFile(FileMode.Open, FileAccess.ReadWrite))
                {
                    // Path.GetTempFileName has already created the file, so FileMode.Open
                    // succeeds.
                    writer.WriteToTLE(stream, TlePrintOptions.PrintOnDeviceInfo, artOffsets, new CancelToken(), TleVideoInclusion.PlaylistVideosOnly);

                    // now compute and return the hash
                    stream.Position = 0;
                    FileChecksum hash = new FileChecksum();

                    return hash.GetChecksum(stream);
                }
            }
            finally
            {
                tpnFile.TryDelete();
            }
        }

        public void WriteToTLE(Stream tleStream, TlePrintOptions printOptions)
        {
            WriteToTLE(tleStream, printOptions, null, new CancelToken(), TleVideoInclusion.All);
        }

        /// <summary>
        /// Cancellation is checked between sections and per track and playlist. Every early return
        /// happens before tleStream.Write, so a cancelled call writes nothing to the stream.
        /// </summary>
        public void WriteToTLE(Stream tleStream, TlePrintOptions printOptions, IDictionary<IntegerAlbumId, int> artOffsets, ICancelable task, TleVideoInclusion inclusionOption)
        {
            Validate.ParamNotNull(tleStream, "tleStream");

            TleMusicTrackFilter filter = new TleMusicTrackFilter(_library, inclusionOption);

            bool printTrackLocations = (printOptions & TlePrintOptions.PrintTrackLocations) == TlePrintOptions.PrintTrackLocations;
            bool printExtendedInfo = (printOptions & TlePrintOptions.PrintExtendedInfo) == TlePrintOptions.PrintExtendedInfo;
            bool printOnDeviceInfo = (printOptions & TlePrintOptions.PrintOnDeviceInfo) == TlePrintOptions.PrintOnDeviceInfo;

            IIncrementalMusicLibrary incremental = _library as IIncrementalMusicLibrary;
            IMusicPlaylist all = _library.CompletePlaylist;

            // Estimates 200 bytes per track, rounded up to the next multiple of 4096. For example,
            // 1000 tracks give 200,704 bytes. An exact multiple still gains another 4096, so zero
            // tracks give 4096.
            int initialCapacity = 200 * all.TrackIds.Count;
            initialCapacity += 0x1000 - (initialCapacity % 0x1000);
            DataBuffer tleData = new DataBuffer(initialCapacity);

            // The header is written only for full libraries. An incremental library gets no
            // version, source, id or track-count fields.
            if (incremental == null)
            {
                string runningVersion = RegistryManager.GetRunningVersion().ToString();
                TLEUtilities.writeStringField(tleData, 2, runningVersion, false);
                TLEUtilities.writeIntegerField(tleData, 3, (int)_source, false);
                TLEUtilities.writeLongField(tleData, 4, _libraryId.AsInt64, false);

                // dumpField supplies the payload after writeField has reserved the length bytes.
                TLEUtilities.writeField(tleData, 1, dumpField);
            }

            if (task.IsCancelRequested)
            {
                return;
            }

            // An artist, album, genre or album artist named "Unknown" is emitted below only if
            // some resolved track refers to one.
            bool hasUnknownArtist = false;
            bool hasUnknownAlbum = false;
            bool hasUnknownGenre = false;
            bool hasUnknownAlbumArtist = false;

            // Orders tracks by title and then by id. string.CompareTo is culture-sensitive.
            Comparison<IMusicTrack> trackComparer = (track1, track2) =>
                                                    {
                                                        // Sort by title, then by id
                                                        int result = track1.Title.CompareTo(track2.Title);
                                                        if (result != 0)
                                                        {
                                                            return result;
                                                        }

                                                        return track1.Id.AsInt64 >= track2.Id.AsInt64 ? 1 : -1;
                                                    };

            List<IMusicTrack> tracksToInclude = new List<IMusicTrack>();

            foreach (IntegerTrackId trackId in all.TrackIds)
            {
                IMusicTrack track;
                // Track ids that fail to resolve are dropped from the output completely.
                if (_library.TryResolve(trackId, out track))
                {
                    if (!hasUnknownArtist && (track.Artist.Name == "Unknown"))
                    {
                        hasUnknownArtist = true;
                    }

                    if (!hasUnknownAlbum && (track.Album.Name == "Unknown"))
                    {
                        hasUnknownAlbum = true;
                    }

                    if (!hasUnknownGenre && (track.Genre.Name == "Unknown"))
                    {
                        hasUnknownGenre = true;
                    }

                    if (!hasUnknownAlbumArtist && (track.AlbumArtist.Name == "Unknown"))
                    {
                        hasUnknownAlbumArtist = true;
                    }

                    tracksToInclude.Add(track);
                }
            }

            if (task.IsCancelRequested)
            {
                return;
            }

            tracksToInclude.Sort(trackComparer);

            if (task.IsCancelRequested)
            {
                return;
            }

            // We can no longer rely on the sort order to imply which parent items this track belongs to
            // so we have to encode object ids. We will encode artist and parent items first, then each track
            // with individual object ids.

            TLEUtilities.writeIntegerField(tleData, (int)TLEFieldId.ObjectId, 0, false);
            // Each name table starts with an object-id field of value 0, followed by an id and
            // name pair for every entry.
            foreach (IMusicArtist artist in _library.Artists)
            {
                if (hasUnknownArtist || (artist.Name != "Unknown"))
                {
                    TLEUtilities.writeLongField(tleData, (int)TLEFieldId.ObjectId, artist.Id.AsInt64, false);
                    TLEUtilities.writeStringField(tleData, (int)TLEFieldId.ArtistName, artist.Name, false);
                }
            }

            if (task.IsCancelRequested)
            {
                return;
            }

            TLEUtilities.writeIntegerField(tleData, (int)TLEFieldId.ObjectId, 0, false);
            foreach (IMusicArtist albumArtist in _library.AlbumArtists)
            {
                if (hasUnknownAlbumArtist || (albumArtist.Name != "Unknown"))
                {
                    TLEUtilities.writeLongField(tleData, (int)TLEFieldId.ObjectId, albumArtist.Id.AsInt64, false);
                    TLEUtilities.writeStringField(tleData, (int)TLEFieldId.AlbumArtistName, albumArtist.Name, false);
                }
            }

            if (task.IsCancelRequested)
            {
                return;
            }

            // Albums optionally carry an art offset, taken from artOffsets when that map has the
            // album's id.
            TLEUtilities.writeIntegerField(tleData, (int)TLEFieldId.ObjectId, 0, false);
            foreach (IMusicAlbum album in _library.Albums)
            {
                if (hasUnknownAlbum || (album.Name != "Unknown"))
                {
                    TLEUtilities.writeLongField(tleData, (int)TLEFieldId.ObjectId, album.Id.AsInt64, false);
                    TLEUtilities.writeStringField(tleData, (int)TLEFieldId.AlbumName, album.Name, false);
                    if (artOffsets != null && artOffsets.ContainsKey(album.Id))
                    {
                        TLEUtilities.writeIntegerField(tleData, (int)TLEFieldId.AlbumArtOffset, artOffsets[album.Id], false);
                    }
                }
            }

            if (task.IsCancelRequested)
            {
                return;
            }

            TLEUtilities.writeIntegerField(tleData, (int)TLEFieldId.ObjectId, 0, false);
            foreach (IMusicGenre genre in _library.Genres)
            {
                if (hasUnknownGenre || (genre.Name != "Unknown"))
                {
                    TLEUtilities.writeLongField(tleData, (int)TLEFieldId.ObjectId, genre.Id.AsInt64, false);
                    TLEUtilities.writeStringField(tleData, (int)TLEFieldId.GenreName, genre.Name, false);
                }
            }

            if (task.IsCancelRequested)
            {
                return;
            }

            // Holds ids of tracks rejected by the filter, so the playlist section below leaves
            // them out as well.
            List<IntegerTrackId> excludedTracks = new List<IntegerTrackId>();
            foreach (IMusicTrack track in tracksToInclude)
            {
                if (task.IsCancelRequested)
                {
                    return;
                }

                if (!filter.ShouldIncludeTrack(track))
                {
                    excludedTracks.Add(track.Id);
                    continue;
                }

                TLEUtilities.writeLongField(tleData, (int)TLEFieldId.TrackStart, track.Id.AsInt64, false);
                TLEUtilities.writeStringField(tleData, (int)TLEFieldId.TrackTitle, track.Title, false);
                if (printTrackLocations)
                {
                    TLEUtilities.writeStringField(tleData, (int)TLEFieldId.TrackLocation, track.Location.OriginalPath, false);
                }

                TLEUtilities.writeIntegerField(tleData, (int)TLEFieldId.TrackDurationInSec, track.LengthInSecs, false);
                TLEUtilities.writeLongField(tleData, (int)TLEFieldId.TrackArtistId, track.Artist.Id.AsInt64, false);
                TLEUtilities.writeLongField(tleData, (int)TLEFieldId.TrackAlbumId, track.Album.Id.AsInt64, false);
                TLEUtilities.writeLongField(tleData, (int)TLEFieldId.TrackGenreId, track.Genre.Id.AsInt64, false);
                TLEUtilities.writeLongField(tleData, (int)TLEFieldId.TrackAlbumArtistId, track.AlbumArtist.Id.AsInt64, false);
                TLEUtilities.writeIntegerField(tleData, (int)TLEFieldId.TrackNumber, track.TrackNumber, false);
                TLEUtilities.writeIntegerField(tleData, (int)TLEFieldId.TrackDiscNumber, track.DiscNumber, false);

                // The status is refreshed first, because the field written next reads
                // LastKnownStatus.
                _capability.UpdateMediaItemStatus(track);
                TLEUtilities.writeIntegerField(tleData, (int)TLEFieldId.TrackStatus, TleMediaItemStatusConverter.ToInteger(track.LastKnownStatus), false);

                if (printExtendedInfo)
                {
                    TLEUtilities.writeStringField(tleData, (int)TLEFieldId.TrackEncoding, track.Encoding, false);
                    TLEUtilities.writeIntegerField(tleData, (int)TLEFieldId.TrackHasDrm, ConvertToInt(track.HasDRM), false);

                    long estimatedSize;
                    // Falls back to the file size on disk when no estimate exists. NeverRefresh
                    // means file information is not re-read.
                    if (track.EstimatedSizeInBytes != null)
                    {
                        estimatedSize = track.EstimatedSizeInBytes.Value;
                    }
                    else
                    {
                        track.Location.TryGetFileSizeInBytes(FileInfoRefreshPolicy.NeverRefresh, out estimatedSize);
                    }

                    TLEUtilities.writeLongField(tleData, (int)TLEFieldId.TrackSizeInBytes, estimatedSize, false);
                    TLEUtilities.writeIntegerField(tleData, (int)TLEFieldId.TrackCount, track.TrackCount, false);
                    TLEUtilities.writeIntegerField(tleData, (int)TLEFieldId.TrackDiscCount, track.DiscCount, false);

                    // The art fields appear only when CopyAlbumArt is true, so the copy flag,
                    // whenever it is written, is always 1.
                    if (track.CopyAlbumArt)
                    {
                        TLEUtilities.writeStringField(tleData, (int)TLEFieldId.TrackArtFilePath, track.ArtFilePath.OriginalPath, false);
                        TLEUtilities.writeLongField(tleData, (int)TLEFieldId.TrackArtSizeInBytes, track.ArtSizeInBytes, false);
                        TLEUtilities.writeIntegerField(tleData, (int)TLEFieldId.TrackCopyAlbumArt, ConvertToInt(track.CopyAlbumArt), false);
                    }

                    TLEUtilities.writeBooleanField(tleData, (int)TLEFieldId.TrackIsCompilation, track.IsPartOfCompilation);
                }
            }

            // Playlists are written as a start field with the id, a name and an editable flag,
            // followed by one track-id field per included entry.
            foreach (IMusicPlaylist playlist in _library.Playlists)
            {
                if (task.IsCancelRequested)
                {
                    return;
                }

                // skip the list holding all media
                if (playlist.IsAllMediaList)
                {
                    continue;
                }

                // don't send the unknown playlist when printing on-device info
                if (printOnDeviceInfo && playlist.Name == "Unknown")
                {
                    continue;
                }

                TLEUtilities.writeLongField(tleData, (int)TLEFieldId.PlaylistStart, playlist.Id.Id, false);
                TLEUtilities.writeStringField(tleData, (int)TLEFieldId.PlaylistName, playlist.Name, false);
                TLEUtilities.writeBooleanField(tleData, (int)TLEFieldId.PlaylistIsEditable, playlist.IsEditable);

                foreach (IntegerTrackId trackId in playlist.TrackIds)
                {
                    if (excludedTracks.Contains(trackId))
                    {
                        continue;
                    }

                    TLEUtilities.writeLongField(tleData, (int)TLEFieldId.PlaylistTrackId, trackId.AsInt64, false);
                }
            }

            // Incremental output records deletions by id using fixed tags, then per-playlist
            // edits.
            if (incremental != null)
            {
                foreach (IMusicTrack track in incremental.DeletedTracks)
                {
                    TLEUtilities.writeLongField(tleData, 220, track.Id.AsInt64, false);
                }

                foreach (IMusicArtist artist in incremental.DeletedArtists)
                {
                    TLEUtilities.writeLongField(tleData, 0xdd, artist.Id.AsInt64, false);
                }

                foreach (IMusicArtist albumArtist in incremental.DeletedAlbumArtists)
                {
                    TLEUtilities.writeLongField(tleData, 0xe0, albumArtist.Id.AsInt64, false);
                }

                foreach (IMusicGenre genre in incremental.DeletedGenres)
                {
                    TLEUtilities.writeLongField(tleData, 0xde, genre.Id.AsInt64, false);
                }

                foreach (IMusicAlbum album in incremental.DeletedAlbums)
                {
                    TLEUtilities.writeLongField(tleData, 0xdf, album.Id.AsInt64, false);
                }

                foreach (IMusicPlaylist playlist in incremental.DeletedPlaylists)
                {
                    TLEUtilities.writeLongField(tleData, (int)TLEFieldId.IncDeletedPlaylistId, playlist.Id.AsInt64, false);
                    TLEUtilities.writeStringField(tleData, (int)TLEFieldId.PlaylistName, playlist.Name);
                }

                foreach (PlaylistModification mod in incremental.PlaylistModifications)
                {
                    if (mod.IndicesToDelete.Count > 0)
                    {
                        TLEUtilities.writeLongField(tleData, (int)TLEFieldId.IncRemovedPlaylistTracksPlaylistId, mod.PlaylistId.AsInt64, false);
                        TLEUtilities.writeStringField(tleData, (int)TLEFieldId.PlaylistName, mod.PlaylistName);

                        // Removed indices are written from the last list entry back to the first.
                        for (int i = mod.IndicesToDelete.Count - 1; i >= 0; i--)
                        {
                            int rmIdx = mod.IndicesToDelete[i];
                            TLEUtilities.writeIntegerField(tleData, (int)TLEFieldId.IncPlayListEntryIndex, rmIdx, false);
                        }
                    }

                    if (mod.AppendedTrackIds.Count > 0)
                    {
                        TLEUtilities.writeLongField(tleData, (int)TLEFieldId.IncAppendedPlaylistTracksPlaylistId, mod.PlaylistId.AsInt64, false);
                        TLEUtilities.writeStringField(tleData, (int)TLEFieldId.PlaylistName, mod.PlaylistName);

                        // A first-index field is added only when the library works with indices
                        // and an index was supplied.
                        if (incremental.IncrementalWithIndex)
                        {
                            if (mod.FirstAppendedTrackIndex != null)
                            {
                                TLEUtilities.writeIntegerField(
                                    tleData,
                                    (int)TLEFieldId.IncPlaylistFirstIndex,
                                    mod.FirstAppendedTrackIndex.Value,
                                    false);
                            }
                        }

                        foreach (IntegerTrackId appendedTrackId in mod.AppendedTrackIds)
                        {
                            TLEUtilities.writeLongField(tleData, (int)TLEFieldId.PlaylistTrackId, appendedTrackId.AsInt64, false);
                        }
                    }

                    if (mod.PrependedTrackIds.Count > 0)
                    {
                        TLEUtilities.writeLongField(tleData, (int)TLEFieldId.IncPrependedPlaylistTracksPlaylistId, mod.PlaylistId.AsInt64, false);
                        TLEUtilities.writeStringField(tleData, (int)TLEFieldId.PlaylistName, mod.PlaylistName);

                        if (incremental.IncrementalWithIndex)
                        {
                            // For prepends, the first index is the count minus one. For example,
                            // three prepended tracks give 2.
                            TLEUtilities.writeIntegerField(tleData, (int)TLEFieldId.IncPlaylistFirstIndex,
                             mod.PrependedTrackIds.Count - 1, false);
                        }

                        // Prepended ids are written in reverse list order.
                        for (int i = mod.PrependedTrackIds.Count - 1; i >= 0; i--)
                        {
                            IntegerTrackId trackId = mod.PrependedTrackIds[i];
                            TLEUtilities.writeLongField(tleData, 0xca, trackId.AsInt64, false);
                        }
                    }
                }
            }

            // Four zero bytes mark the end of the stream.
            tleData.writeByte(0); // EOF tag
            tleData.writeByte(0);
            tleData.writeByte(0);
            tleData.writeByte(0);

            if (task.IsCancelRequested)
            {
                return;
            }

            // Only getLength bytes are written, since the backing array can be larger than the
            // data.
            byte[] array = tleData.toArray();
            int length = tleData.getLength();
            tleStream.Write(array, 0, length);
        }

        /// <summary>
        /// Maps a nullable flag to an int: null gives -1, false gives 0, true gives 1. The -1 is
        /// written as a four-byte integer field.
        /// </summary>
        private static int ConvertToInt(bool? drm)
        {
            if (drm.HasValue == false)
            {
                return -1;
            }

            return drm.Value == false ? 0 : 1;
        }

        /// <summary>
        /// Supplies the payload for fields written through writeField. The library field gets the
        /// track count. Unknown throws. Any other tag gets an empty payload.
        /// </summary>
        public void dumpField(int type, DataBuffer buffer)
        {
            Validate.ParamNotNull(buffer, "buffer");

            // Only the low byte of type is used to pick the field.
            TLEFieldId targetType = (TLEFieldId)((byte)type);
            switch (targetType)
            {
                case TLEFieldId.MediaLibrary:
                    {
                        int trackCount = _library.CompletePlaylist.TrackIds.Count;

                        // A count outside 0 to 1,000,000 aborts serialisation rather than being
                        // written.
                        if (trackCount < 0 || trackCount > 1000000) //trackcount > 1 million?  Something went wrong...
                        {
                            throw new InvalidOperationException(targetType.ToString());
                        }
                        buffer.writeCompressedInt(trackCount);
                        break;
                    }

                case TLEFieldId.Unknown:
                    throw new InvalidOperationException();
            }
        }
    }

    /// <summary>
    /// Flag bytes and encoding names shared by the encoded string fields.
    /// </summary>
    public abstract class UnicodeServiceConstants
    {
        public const string S_UTF_16BE = "UTF-16BE\r";
        public const string S_UTF_8 = "UTF-8\r";
        public static byte HINTS_NONE = 0;
        /// <summary>
        /// UTF_8 has no initializer, so its value is 0, the same as HINTS_NONE.
        /// </summary>
        public static byte UTF_8;

        protected UnicodeServiceConstants()
        {
        }

        public static readonly string DEFAULT_SERVICE_ENCODING = "windows-1252\r";
        /// <summary>
        /// This is the same high tag bit that getType clears and that writeStringFieldEncoded sets.
        /// </summary>
        public static readonly byte ENCODING_SIGN_FLAG = 0x80;
        public static readonly byte HINTS_CHINESE_SIMPLIFIED = 0x30;
        public static readonly byte HINTS_CHINESE_TRADITIONAL = 0x40;
        public static readonly byte HINTS_JAPANESE = 0x10;
        public static readonly byte HINTS_KOREAN = 0x20;
        /// <summary>
        /// Covers the four language hints, 0x10 to 0x40, which all fall within bits 4 to 6.
        /// </summary>
        public static readonly byte HINTS_MASK = 0x70;
        public static readonly byte UNDEFINED = 0xff;
        public static readonly byte UTF_16BE = 1;
    }
}
