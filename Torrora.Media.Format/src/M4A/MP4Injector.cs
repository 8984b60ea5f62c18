/*
 * Adds a cover image to an MP4 audio file held in an editable stream builder by splicing a covr
 * atom (header, image bytes, footer) in at the end of the ilst atom. MP4Reader parses the source
 * once to collect atom offsets, atom sizes and each chunk offset table. The builder is then edited
 * at those offsets: the covr atom is inserted, the size fields of ilst, meta, udta and moov grow
 * by its length, and chunk offsets behind ilst shift by the same amount. A source that already
 * holds a covr atom is left unchanged.
 */
using Torrora.Common.Filesystem.StreamBuilders;

namespace Torrora.Media.Format.M4A
{
    public class MP4Injector : IMetadataInjector
    {
        public void InjectIntoHeader(IStreamBuilder source, IStreamBuilder artwork)
        {
            MP4Reader mp4Reader;

            using (var o = source.ToStream())
                mp4Reader = new MP4Reader(o);

            if (!mp4Reader.ContainsAlbumArt)
            {
                // Each track has its own table; they are written from the last to the first, so each
                // location still lies in the unchanged head of the source.
                var stcoAtomLocations = mp4Reader.StcoAtomLocations;
                // The insertion moves every byte behind ilst, while the tables are rewritten at
                // their own length. So when ilst lies after all the tables it is handled first,
                // and otherwise the tables go first, which keeps each recorded location exact when
                // it is used.
                if (mp4Reader.IlstAtomLocation > stcoAtomLocations[stcoAtomLocations.Count - 1])
                {
                    UpdateIlstAtom(source, artwork, mp4Reader);
                    for (int i = stcoAtomLocations.Count - 1; i >= 0; --i)
                        UpdateStcoAtom(source, artwork, mp4Reader, i);
                }
                else
                {
                    for (int i = stcoAtomLocations.Count - 1; i >= 0; --i)
                        UpdateStcoAtom(source, artwork, mp4Reader, i);
                    UpdateIlstAtom(source, artwork, mp4Reader);
                }

                // add the length of the album art atom's header and footer to the length reported by the source builder
                var updatedSize = artwork.TotalLength + CoverAtomOverheadLength + CoverAtomFooterLength;
                // moov begins before the insertion point, so its recorded location still finds its
                // 4-byte big-endian size field.
                var moovAtomLength = GetByteArrayFromLong(mp4Reader.MoovAtomLength + updatedSize, 4);

                var bufferSegment = new BufferSegment(moovAtomLength, 0, 4);
                source.ReplaceSegment(source.Segments[0], (int)mp4Reader.MoovAtomLocation, 4, bufferSegment);
            }
        }

        /// <summary>
        /// Rebuilds one chunk offset table from the reader's parsed entries and writes it over the
        /// original bytes, keeping the same length so that no other offset moves. Offsets at or
        /// past the end of ilst are raised by the covr atom's length, because the insertion pushes
        /// that data back.
        /// </summary>
        private void UpdateStcoAtom(IStreamBuilder source, IStreamBuilder artwork, MP4Reader reader, int table)
        {
            const int coverAtomHeaderLength = CoverAtomOverheadLength;
            const int coverAtomFooterLength = CoverAtomFooterLength;

            int adjustment = (int)(artwork.TotalLength + coverAtomHeaderLength + coverAtomFooterLength);

            int[] entries = reader.StcoEntries[table];

            // 16 header bytes (size, type, version/flags, entry count), then 4 bytes per entry, so
            // 3 entries give 28 bytes.
            var stcoAtom = new byte[entries.Length * 4 + 16];

            byte[] stcoAtomLengthBytes = GetByteArrayFromLong(stcoAtom.Length, 4);
            byte[] entryCountBytes = GetByteArrayFromLong(entries.Length, 4);

            int i;
            for (i = 0; i < 4; ++i)
            {
                stcoAtom[(0 + i)] = stcoAtomLengthBytes[i];
                stcoAtom[(12 + i)] = entryCountBytes[i];
            }

            stcoAtom[4] = (byte)'s';
            stcoAtom[5] = (byte)'t';
            stcoAtom[6] = (byte)'c';
            stcoAtom[7] = (byte)'o';

            stcoAtom[8] = 0; // version
            stcoAtom[9] = 0;
            stcoAtom[10] = 0;
            stcoAtom[11] = 0; // flags

            for (int j = 0; j < entries.Length; ++j)
            {
                // Example: ilst at 500 with length 200 ends at 700. With a 1000-byte image, an
                // offset of 800 becomes 1837, while 650 stays as it is.
                int value = entries[j] >= reader.IlstAtomLocation + reader.IlstAtomLength ? entries[j] + adjustment : entries[j];
                byte[] entryBytes = GetByteArrayFromLong(value, 4);
                for (int k = 0; k < 4; ++k)
                {
                    stcoAtom[(16 + j * 4 + k)] = entryBytes[k];
                }
            }

            var bufferSegment = new BufferSegment(stcoAtom, 0, stcoAtom.Length);
            source.ReplaceSegment(
                source.Segments[0],
                (int)reader.StcoAtomLocations[table],
                stcoAtom.Length,
                bufferSegment
                );
        }

        /// <summary>
        /// Inserts the covr atom where ilst ends, then enlarges the size fields of ilst, meta and
        /// udta by the same length. All three start before that point, so their recorded locations
        /// still apply.
        /// </summary>
        private void UpdateIlstAtom(IStreamBuilder source, IStreamBuilder artwork, MP4Reader reader)
        {
            const int coverAtomFooterLength = CoverAtomFooterLength;

            long imageLength = artwork.TotalLength + CoverAtomOverheadLength + coverAtomFooterLength;

            // The outer atom's size and type, then the size and type of the nested data atom, then
            // 8 bytes of that atom's fields. Its type codes match the reader's ATOM_COVR and
            // ATOM_DATA, and both size fields are filled in below.
            var coverAtomHeader = new byte[]
            {
                0x00, 0x00, 0x00, 0x00,
                0x63, 0x6F, 0x76, 0x72,
                0x00, 0x00, 0x00, 0x00,
                0x64, 0x61, 0x74, 0x61,
                0x00, 0x00, 0x00, 0x0D,
                0x00, 0x00, 0x00, 0x00
            };

            byte[] coverLength = GetByteArrayFromLong(imageLength, 4); // Cover Atom Length
            // The data atom spans its 16 header bytes plus the image: 1037 - 13 - 8 = 1016 for a
            // 1000-byte image.
            byte[] dataLength = GetByteArrayFromLong(imageLength - coverAtomFooterLength - 8, 4); // Data Atom Length

            int i;
            for (i = 0; i < 4; ++i)
            {
                coverAtomHeader[i] = coverLength[i];
                coverAtomHeader[i + 8] = dataLength[i];
            }

            var atomHeaderData = new BufferSegment(coverAtomHeader, 0, CoverAtomOverheadLength);

            var coverAtomFooter = new byte[]
            {
                0x00, 0x00, 0x00, 0x0D,
                0x6E, 0x61, 0x6D, 0x65,
                0x00, 0x00, 0x00, 0x00,
                0x04
            };

            var atomFooterData = new BufferSegment(coverAtomFooter, 0, coverAtomFooterLength);

            // The three pieces go to the same offset in reverse order, leaving header, image and
            // footer in sequence.
            source.InsertSegmentInto(atomFooterData, source.Segments[0], (int)(reader.IlstAtomLocation + reader.IlstAtomLength));
            source.InsertSegmentInto(artwork.Segments[0], source.Segments[0], (int)(reader.IlstAtomLocation + reader.IlstAtomLength));
            source.InsertSegmentInto(atomHeaderData, source.Segments[0], (int)(reader.IlstAtomLocation + reader.IlstAtomLength));

            byte[] udtaAtomSize = GetByteArrayFromLong(reader.UdtaAtomLength + imageLength, 4);
            byte[] metaAtomSize = GetByteArrayFromLong(reader.MetaAtomLength + imageLength, 4);
            byte[] ilstAtomSize = GetByteArrayFromLong(reader.IlstAtomLength + imageLength, 4);

            var udtaAtomBufferSegment = new BufferSegment(udtaAtomSize, 0, 4);
            var metaAtomBufferSegment = new BufferSegment(metaAtomSize, 0, 4);
            var ilstAtomBufferSegment = new BufferSegment(ilstAtomSize, 0, 4);

            source.ReplaceSegment(source.Segments[0], (int)reader.IlstAtomLocation, 4, ilstAtomBufferSegment);
            source.ReplaceSegment(source.Segments[0], (int)reader.MetaAtomLocation, 4, metaAtomBufferSegment);
            source.ReplaceSegment(source.Segments[0], (int)reader.UdtaAtomLocation, 4, udtaAtomBufferSegment);
        }

        /// <summary>
        /// Big-endian encoding of the low arrayLength bytes of input, with higher bytes dropped.
        /// For example, 1037 with length 4 gives 00 00 04 0D.
        /// </summary>
        private byte[] GetByteArrayFromLong(long input, int arrayLength)
        {
            var byteResult = new byte[arrayLength];

            for (var i = 0; i < arrayLength; ++i)
            {
                byteResult[i] = (byte) (input >> ((arrayLength - 1 - i) * 8));
            }

            return byteResult;
        }

        /// <summary>
        /// Reports whether ilst already holds a covr atom, and separately sets frameHeaderSize to
        /// the bytes an injection would add for an image of artWorkLength bytes. The checked cast
        /// and sum throw OverflowException when the result does not fit in an int.
        /// </summary>
        public static bool HasEmbeddedArt(IStreamBuilder streamBuilder, long artWorkLength, out int frameHeaderSize)
        {
            frameHeaderSize = checked ((int)artWorkLength + CoverAtomOverheadLength + CoverAtomFooterLength);

            MP4Reader mp4Reader;
            using (var o = streamBuilder.ToStream())
                mp4Reader = new MP4Reader(o);

            return mp4Reader.ContainsAlbumArt;
        }

        /// <summary>
        /// The 8-byte covr header plus the 16 header bytes of the nested data atom.
        /// </summary>
        private const int CoverAtomOverheadLength = 24;
        private const int CoverAtomFooterLength = 13;
    }
}
