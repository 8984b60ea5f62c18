/*
 * Names the byte values of the thumbnail metadata format: magic number, supported version, length
 * prefixes, one-byte field codes with their end code, and media type codes. BbThumbsBinaryReader
 * reads against these. The second block repeats the same codes under the names the reader and
 * entries use, so each pair is equal by construction.
 */
using System;

namespace Torrora.Media.Format.BBThumbsMetadata
{
    public static class MetaDataConstants
    {
        public const int LocaleFieldLength = 4;

        public const string DefaultLocale = "enUS";

        /// <summary>
        /// Largest byte length Read4ByteString accepts. Read4ByteValue throws ArgumentException
        /// when a 4-byte length prefix exceeds it; for example, a prefix of 2000 against 1024 is
        /// rejected.
        /// </summary>
        public static uint MaxStringLength = 1024;

        public const int LengthOfInt = 4;

        public const int LengthOfLong = 8;

        /// <summary>
        /// Every variable field starts with this many length bytes, which Read4ByteValue joins with
        /// BinaryHelpers.BytesToInt.
        /// </summary>
        public const int LengthOfFieldLengthSpecifier = 4;

        public const int LengthOfFieldType = 1;

        public static byte[] MagicNumber = new byte[] { 0x24, 0x05, 0x20, 3 };

        public static byte[] SupportedVersions = new byte[] { 0x08 };

        public static byte BbThumbVersion8 = 8;
        /// <summary>
        /// Static initializers run in textual order, so this must stay below BbThumbVersion8; if it
        /// were moved above, it would take the default 0.
        /// </summary>
        public static byte CurrentVersion = BbThumbVersion8;
        public static byte EntryHeader = 1;

        /// <summary>
        /// ReadULongParameter and ReadUIntParameter test only the last of these four bytes: 4 means
        /// a 4-byte value follows and 8 means an 8-byte one.
        /// </summary>
        public static byte[] IntLengthBytes = new byte[] { 0x00, 0x00, 0x00, 0x04 };
        public static byte[] LongLengthBytes = new byte[] { 0x00, 0x00, 0x00, 0x08 };
        public static byte[] ZeroLengthBytes = new byte[] { 0x00, 0x00, 0x00, 0x00 };

        public const byte ThumbnailImage = 0x00;
        public const byte Title = 0x01;
        public const byte Duration = 0x02;
        public const byte Artist = 0x03;
        public const byte Album = 0x04;
        public const byte Genre = 0x05;
        public const byte TrackNumber = 0x06;
        public const byte Bookmark = 0x07;
        public const byte Geotag = 0x08;
        public const byte ImageWidth = 0x09;
        public const byte ImageHeight = 0x0a;
        public const byte BitDepth = 0x0b;
        public const byte MtpUniqueIdMs = 0x0c;
        public const byte MtpUniqueIdLs = 0x0d;
        public const byte MtpSyncStatus = 0x0e;
        public const byte MetadataType = 0x0f;
        public const byte MetadataThumbnailWidth = 0x10;
        public const byte MetadataThumbnailHeight = 0x11;
        public const byte MetadataContentId = 0x12;
        public const byte MetadataAttributes = 0x13;
        public const byte MetadataLocale = 0x14;
        public const byte MetadataAlbumArtExists = 0x15;
        public const byte MetadataDiscNumber = 0x16;
        public const byte MetadataHasDrm = 0x17;

        public const byte End = 0xff;

        // The names the reader and the entries use for the sizes and field codes above.
        public const int MagicNumberLength = 4;
        public const int FieldSize = LengthOfFieldType;
        public const byte ThumbnailImageFieldId = ThumbnailImage;
        public const byte TitleFieldId = Title;
        public const byte DurationFieldId = Duration;
        public const byte ArtistFieldId = Artist;
        public const byte AlbumFieldId = Album;
        public const byte GenreFieldId = Genre;
        public const byte TrackNumberFieldId = TrackNumber;
        public const byte BookmarkFieldId = Bookmark;
        public const byte GeotagFieldId = Geotag;
        public const byte ImageWidthFieldId = ImageWidth;
        public const byte ImageHeightFieldId = ImageHeight;
        public const byte BitDepthFieldId = BitDepth;
        public const byte MtpUniqueIdMsFieldId = MtpUniqueIdMs;
        public const byte MtpUniqueIdLsFieldId = MtpUniqueIdLs;
        public const byte MtpSyncStatusFieldId = MtpSyncStatus;
        public const byte TypeFieldId = MetadataType;
        public const byte ThumbnailWidthFieldId = MetadataThumbnailWidth;
        public const byte ThumbnailHeightFieldId = MetadataThumbnailHeight;
        public const byte LocaleFieldId = MetadataLocale;
        public const byte MtpAlbumArtExistsFieldId = MetadataAlbumArtExists;
        public const byte DiscNumberFieldId = MetadataDiscNumber;
        public const byte DrmFieldId = MetadataHasDrm;
        public const byte EndListFieldId = End;
        /// <summary>
        /// 3,600,000: 1000 ms times 60 s times 60 min.
        /// </summary>
        public const int OneHourInMilliseconds = 1000 * 60 * 60;
        public const byte MediaTypeImage = 1;

        public const byte MediaTypeAudio = 2;

        public const byte MediaTypeVideo = 3;

        /// <summary>
        /// The Unix epoch in DateTime ticks (100-nanosecond units). Subtracting it from another
        /// DateTime's Ticks and dividing by 10,000 gives milliseconds since the epoch. The DateTime
        /// has unspecified kind, so no time zone is applied.
        /// </summary>
        public static long JanFirst1970Ticks = new DateTime(1970, 01, 01).Ticks;
    }
}
