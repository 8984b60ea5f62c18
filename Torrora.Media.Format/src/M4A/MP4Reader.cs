/*
 * Parses the atom tree of an MP4 stream to find what a cover image injection needs. It records the
 * offset and full size of the moov, udta, meta and ilst atoms, whether ilst holds a covr atom, and
 * the location and entries of the stco chunk offset tables reached through trak, mdia, minf and
 * stbl. All parsing happens in the constructor, recursing through readAtom from the stream's
 * current position, and the getters only expose what was recorded. Skipping uses Seek, so the
 * stream must be seekable. An IOException ends parsing quietly and keeps whatever was recorded
 * before it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Torrora.Common.Utilities;

namespace Torrora.Media.Format.M4A
{
    public sealed class MP4Reader
    {
        #region Const and Fields

        /// <summary>
        /// Four-character atom types as read big-endian by readInt.
        /// </summary>
        private const int ATOM_MOOV = 0x6D6F6F76; // moov
        private const int ATOM_UDTA = 0x75647461; // udta
        private const int ATOM_META = 0x6D657461; // meta
        private const int ATOM_ILST = 0x696C7374; // ilst
        private const int ATOM_COVR = 0x636F7672; // covr
        private const int ATOM_DATA = 0x64617461; // data

        private const int ATOM_TRAK = 0x7472616B; // trak
        private const int ATOM_MDIA = 0x6D646961; // mdia
        private const int ATOM_MINF = 0x6D696E66; // minf
        private const int ATOM_STBL = 0x7374626C; // stbl
        private const int ATOM_STCO = 0x7374636F; // stco

        /// <summary>
        /// Body length given to the top level, so only a child size below 8 or an exception ends
        /// its loop.
        /// </summary>
        private const int MAX_BYTES = int.MaxValue;

        private long _moovAtomLoc;
        private long _moovLength;
        private long _udtaAtomLoc;
        private long _udtaLength;
        private long _metaAtomLoc;
        private long _metaLength;
        private long _ilstAtomLoc;
        private long _ilstLength;
        /// <summary>
        /// Set when a covr atom is found directly under ilst.
        /// </summary>
        private bool _containsAlbumArt;

        // One chunk offset table per track, in file order.
        private readonly List<long> _stcoAtomLocs = new List<long>();
        /// <summary>
        /// Parallel to _stcoAtomLocs: index i holds the offsets of the table at _stcoAtomLocs[i],
        /// or null when its size and entry count disagree.
        /// </summary>
        private readonly List<int[]> _stcoEntries = new List<int[]>();

        #endregion

        #region Construction

        public MP4Reader(Stream inputStream)
        {
            read(inputStream);
        }

        #endregion

        #region Exposed Properties

        public long MoovAtomLocation
        {
            get { return _moovAtomLoc; }
        }

        public long MoovAtomLength
        {
            get { return _moovLength; }
        }

        public long UdtaAtomLocation
        {
            get { return _udtaAtomLoc; }
        }

        public long UdtaAtomLength
        {
            get { return _udtaLength; }
        }

        public long MetaAtomLocation
        {
            get { return _metaAtomLoc; }
        }

        public long MetaAtomLength
        {
            get { return _metaLength; }
        }

        public long IlstAtomLocation
        {
            get { return _ilstAtomLoc; }
        }

        public long IlstAtomLength
        {
            get { return _ilstLength; }
        }

        public IList<long> StcoAtomLocations
        {
            get { return _stcoAtomLocs; }
        }

        public IList<int[]> StcoEntries
        {
            get { return _stcoEntries; }
        }

        /// <summary>
        /// End offset of ilst, the same point where MP4Injector inserts the covr atom.
        /// </summary>
        public long AlbumArtInsertionPoint
        {
            get { return _ilstAtomLoc + _ilstLength; }
        }

        public bool ContainsAlbumArt
        {
            get { return _containsAlbumArt; }
        }

        #endregion

        #region Read Methods

        /// <summary>
        /// Only IOException is caught. InvalidDataException and InvalidOperationException reach the
        /// constructor's caller.
        /// </summary>
        private void read(Stream inputStream)
        {
            try
            {
                readAtom(inputStream, MAX_BYTES, 0, false);
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// Walks the children of an atom whose header is already consumed; atomLength is its
        /// remaining body and atom is its type (0 at top level). A false result makes every caller
        /// return too. That happens on a child size below 8 and after any moov, udta, meta, ilst or
        /// covr child has been handled, so parsing ends once the first moov is done, and within
        /// moov once its first udta is done.
        /// </summary>
        private bool readAtom(Stream inputStream, int atomLength, int atom, bool atomIsMetaDataKey)
        {
            #region Test for atom

            switch (atom)
            {
                case ATOM_MOOV:
                    {
                        // The 8-byte header has been read, so the atom starts 8 bytes back and its
                        // full size is the body plus 8.
                        _moovAtomLoc = inputStream.Position - 8;
                        _moovLength = atomLength + 8;
                        break;
                    }
                case ATOM_UDTA:
                    {
                        _udtaAtomLoc = inputStream.Position - 8;
                        _udtaLength = atomLength + 8;
                        break;
                    }
                case ATOM_META:
                    {
                        // meta also has 4 version/flags bytes skipped before this call. A 100-byte
                        // meta at 1000 is entered at 1012 with 88 bytes left, and is recorded as
                        // 1000 and 100.
                        _metaAtomLoc = inputStream.Position - 12;
                        _metaLength = atomLength + 12;
                        break;
                    }
                case ATOM_ILST:
                    {
                        _ilstAtomLoc = inputStream.Position - 8;
                        _ilstLength = atomLength + 8;
                        break;
                    }
            }

            #endregion

            while (atomLength > 0)
            {
                // A child's size includes its own 8-byte header; sizes such as 0 or 1 end parsing.
                int childLength = readInt(inputStream);

                // terminating condition
                if (childLength < 8)
                {
                    return false;
                }

                childLength -= 4;
                atomLength -= 4;

                int atomType = readInt(inputStream);

                childLength -= 4;
                atomLength -= 4;

                // A child claiming more than the parent has left is cut to the parent's remainder.
                if (childLength > atomLength)
                {
                    // this is an invalid state for the first child of a metadata key atom
                    if (atomIsMetaDataKey && atomType == ATOM_DATA)
                    {
                        throw new InvalidDataException();
                    }

                    childLength = atomLength;
                }

                // Only stco atoms directly inside stbl are recorded; their header has been read,
                // so they start 8 bytes back.
                if (atomType == ATOM_STCO && atom == ATOM_STBL)
                {
                    _stcoAtomLocs.Add(inputStream.Position - 8);
                    _stcoEntries.Add(ReadSTCO(inputStream, childLength));
                }
                else if ((atom == ATOM_MOOV && atomType == ATOM_TRAK) ||
                    (atom == ATOM_TRAK && atomType == ATOM_MDIA) ||
                    (atom == ATOM_MDIA && atomType == ATOM_MINF) ||
                    (atom == ATOM_MINF && atomType == ATOM_STBL))
                {
                    switch (atomType)
                    {
                        case ATOM_STCO: 
                            skipFully(inputStream, 4); // full 
                            childLength -= 4;
                            atomLength -= 4;
                            break;
                        case ATOM_MDIA:
                        case ATOM_MINF:
                        case ATOM_MOOV:
                        case ATOM_STBL:
                        case ATOM_TRAK:
                            break;
                    }

                    if (!readAtom(inputStream, childLength, atomType, false))
                    {
                        return false;
                    }
                }
                else if ((atom == 0 && atomType == ATOM_MOOV) ||
                    (atom == ATOM_MOOV && atomType == ATOM_UDTA) ||
                    (atom == ATOM_UDTA && atomType == ATOM_META) ||
                    (atom == ATOM_META && atomType == ATOM_ILST) ||
                    (atom == ATOM_ILST && atomType == ATOM_COVR))
                {
                    bool breakAfterRead = false;

                    switch (atomType)
                    {
                        case ATOM_COVR:
                            {
                                _containsAlbumArt = true;
                                breakAfterRead = true;
                                break;
                            }
                        case ATOM_META:
                            {
                                skipFully(inputStream, 4); // version/flags
                                childLength -= 4;
                                atomLength -= 4;
                                breakAfterRead = true;
                                break;
                            }
                        case ATOM_ILST:
                        case ATOM_MOOV:
                        case ATOM_UDTA:
                        {
                            breakAfterRead = true;
                            break;
                        }
                    }

                    // The flag is true only for children of ilst, so the data check above applies
                    // inside each metadata key such as covr.
                    if (!readAtom(inputStream, childLength, atomType, atom == ATOM_ILST) || breakAfterRead)
                    {
                        return false;
                    }
                }
                else
                {
                    // Any other child's body is passed over by seeking.
                    skipFully(inputStream, childLength);
                }

                // The loop ends once the parent's remaining count reaches zero or below.
                atomLength -= childLength;
            }

            return true;
        }

        /// <summary>
        /// Reads an stco body after its 8-byte header: version/flags, entry count, then 4-byte
        /// offsets. Returns null unless exactly count*4 bytes follow those 8 (count 3 needs a
        /// 20-byte body); the long casts keep count*4 from overflowing in the check.
        /// </summary>
        private int[] ReadSTCO(Stream inputStream, int atomLength)
        {
            skipFully(inputStream, 4);
            int entryCount = readInt(inputStream);

            atomLength -= 8;

            if (entryCount < 0 || atomLength < 0 || (long)atomLength != (long)entryCount * 4)
            {
                return null;
            }

            byte[] b = new byte[entryCount * 4];
            readArray(inputStream, b, 0, entryCount * 4);

            var stcoEntries = new int[entryCount];

            for (int i = 0; i < entryCount; ++i)
            {
                stcoEntries[i] = GetInt(b, i * 4, 4);
            }

            return stcoEntries;
        }

        /// <summary>
        /// Assembles up to 4 bytes big-endian into an int. Four bytes with the top bit set give a
        /// negative value.
        /// </summary>
        private static int GetInt(byte[] b, int offset, int length)
        {
            if (length > 4)
            {
                throw new ArgumentOutOfRangeException("length");
            }

            int value = 0;

            for (int i = 0; i < length; ++i)
            {
                value |= (b[i + offset] << (8 * (length - i - 1)));
            }
            
            return value;
        }

        #endregion

        #region Stream Operations

        /// <summary>
        /// Calls Read until length bytes have arrived or Read returns 0. A short stream leaves the
        /// rest of b as it was, without an error.
        /// </summary>
        private static void readArray(Stream inputStream, byte[] b, int offset, int length)
        {
            var bytesRead = 0;
            do
            {
                int read = inputStream.Read(b, offset + bytesRead, length - bytesRead);
                if (read <= 0)
                {
                    break;
                }

                bytesRead += read;
            }
            while (bytesRead < length);
        }

        private static int readInt(Stream inputStream)
        {
            int b1 = BinaryHelpers.ReadByteNoEof(inputStream);
            int b2 = BinaryHelpers.ReadByteNoEof(inputStream);
            int b3 = BinaryHelpers.ReadByteNoEof(inputStream);
            int b4 = BinaryHelpers.ReadByteNoEof(inputStream);
            // b1 becomes the top byte, so bytes 00 00 01 00 give 256.
            return ((b1 << 24) | (b2 << 16) | (b3 << 8) | (b4 << 0));
        }

        /// <summary>
        /// Seeks forward numBytes and throws InvalidOperationException unless the position moved by
        /// exactly that many. On a stream that cannot seek, Seek throws NotSupportedException.
        /// </summary>
        private static void skipFully(Stream inputStream, int numBytes)
        {
            long skipped = inputStream.Position;

            if (numBytes != (int)(inputStream.Seek(numBytes, SeekOrigin.Current) - skipped))
            {
                throw (new InvalidOperationException());
            }
        }

        #endregion
    }
}
