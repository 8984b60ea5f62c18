/*
 * Parses an ID3v1 or ID3v1.1 tag into a metadata object: a 125-byte array is cut at fixed offsets
 * into title, artist, album, year and comment text, plus a track number when the ID3v1.1 marker is
 * present. Text fields are decoded with the platform default encoding, end at the first zero byte,
 * and are trimmed, with blank fields becoming null.
 */
using System;
using System.Globalization;
using System.Text;
namespace Torrora.Media.Format.MP3
{
    public class ID3v1Reader
    {
        /// <summary>
        /// Offsets and field lengths in ID3v1 and ID3v1.1 tag.</summary>
        private const int ID3V1_TITLE_FIELD_OFFSET = 0;

        private const int ID3V1_ARTIST_FIELD_OFFSET = 30;

        private const int ID3V1_ALBUM_FIELD_OFFSET = 60;

        private const int ID3V1_YEAR_FIELD_OFFSET = 90;

        private const int ID3V1_COMMENT_FIELD_OFFSET = 94;

        private const int ID3V1_1_TRACK_NUMBER_FIELD_OFFSET = 123;

        private const int ID3V1_GENRE_FIELD_OFFSET = 124;

        private const int ID3V1_TITLE_FIELD_LENGTH = 30;

        private const int ID3V1_ARTIST_FIELD_LENGTH = 30;

        private const int ID3V1_ALBUM_FIELD_LENGTH = 30;

        private const int ID3V1_YEAR_FIELD_LENGTH = 4;

        private const int ID3V1_COMMENT_FIELD_LENGTH = 30;

        private const byte MAX_GENRE_CODE = 147;

        /// <summary>
        /// The private constructor leaves the static readTag as the only way to use the class.
        /// </summary>
        private ID3v1Reader()
        {

        }

        public static MetadataControl readTag(byte[] tag)
        {
            // Exactly 125 bytes are required, matching the 128-byte ID3v1 block without its
            // leading three-byte TAG marker; any other length throws ArgumentException.
            if (tag.Length != 125)
            {
                throw new ArgumentException();
            }

            MetaDataControlImpl metadata = new MetaDataControlImpl();
            Encoding encoding = Encoding.Default;

            metadata.put("title",
                  readID3v1Field(tag, ID3V1_TITLE_FIELD_OFFSET,
                  ID3V1_TITLE_FIELD_LENGTH, encoding));
            metadata.put("author",
                  readID3v1Field(tag, ID3V1_ARTIST_FIELD_OFFSET,
                  ID3V1_ARTIST_FIELD_LENGTH, encoding));
            metadata.put("album",
                  readID3v1Field(tag, ID3V1_ALBUM_FIELD_OFFSET,
                  ID3V1_ALBUM_FIELD_LENGTH, encoding));
            metadata.put("date",
                  readID3v1Field(tag, ID3V1_YEAR_FIELD_OFFSET,
                  ID3V1_YEAR_FIELD_LENGTH, encoding));
            metadata.put("comment",
                  readID3v1Field(tag, ID3V1_COMMENT_FIELD_OFFSET,
                  ID3V1_COMMENT_FIELD_LENGTH, encoding));
            // ID3v1.1 puts a zero at byte 122, the last byte the comment can use, and the track at
            // 123, so bytes 0x00, 0x07 yield "7". That zero also stops the 30-byte comment read at
            // 94 before it reaches the track byte.
            if ((tag[ID3V1_1_TRACK_NUMBER_FIELD_OFFSET] != 0) &&
                       (tag[ID3V1_1_TRACK_NUMBER_FIELD_OFFSET - 1] == 0))
            {
                String trackString = tag[ID3V1_1_TRACK_NUMBER_FIELD_OFFSET].ToString(CultureInfo.InvariantCulture);
                metadata.put("track number", trackString);
            }
            if (metadata.size() == 0)
            {
                return null;
            }
            else
            {
                return metadata;
            }
        }

        /// <summary>
        /// Counts bytes up to the first zero or maxFieldLength, decodes that many and trims,
        /// returning null when the count is zero or only whitespace remains. For example "Song"
        /// followed by zeros gives count 4 and "Song", while 30 spaces give null.
        /// </summary>
        private static String readID3v1Field(byte[] tag, int offset,
            int maxFieldLength, Encoding encoding)
        {
            int count;
            for (count = 0; count < maxFieldLength; count++)
            {
                if (tag[offset + count] == 0)
                {
                    break;
                }
            }
            String fieldValue = null;
            if (count > 0)
            {
                String value = encoding.GetString(tag, offset, count);
                String trimmedValue = value.Trim();
                if (trimmedValue.Length > 0)
                {
                    fieldValue = trimmedValue;
                }
            }
            return fieldValue;
        }
    }
}
