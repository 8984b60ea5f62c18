/*
 * Serializes a set of metadata entries into a binary thumbnail-metadata file: four magic-number
 * bytes and the version byte given to the constructor, then one record per entry.
 * WriteEntriesToFile is the entry point; CreateThumbFile clears the target and a sibling path
 * ending in ".$$", writes everything to that sibling, then moves it onto the target. Each record
 * holds a filename block, the mandatory time and length fields, a run of optional tagged
 * attributes, and a closing 0xFF marker. Each optional attribute is written only when the entry's
 * matching TryGet call succeeds, so absent values cost no bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Media.Device;

namespace Torrora.Media.Format.BBThumbsMetadata
{
    public class MetaDataFileWriter
    {
        /// <summary>
        /// Written as the fifth byte of the file, straight after the four magic-number bytes; it is
        /// stored unchanged and never validated.
        /// </summary>
        private readonly byte _bbThumbVersionByte;
        
        public MetaDataFileWriter(byte bbThumbVersion)
        {
            _bbThumbVersionByte = bbThumbVersion;
        }

        /// <summary>
        /// Only an IOException is turned into false; exceptions of other types propagate to the
        /// caller.
        /// </summary>
        public bool WriteEntriesToFile(IDictionary<string, MetaDataFileEntry> entries, IFilePath file)
        {
            try
            {
                CreateThumbFile(file, entries);
            }
            catch (IOException)
            {
                return false;
            }
            return true;
        }

        private void CreateThumbFile(IFilePath file, IDictionary<string, MetaDataFileEntry> entries)
        {
            // GetThumbTempFile removes the existing target and any leftover ".$$" file first, so
            // the Create call below starts on a fresh file.
            IFilePath tempFile = GetThumbTempFile(file);
            using (Stream stream = tempFile.Create())
            {
                using (JavaBinaryWriter metaDataWriter = new JavaBinaryWriter(stream))
                {
                    // Only the first four bytes of MagicNumber are written, followed by the
                    // version byte; these five bytes head the file before any record.
                    metaDataWriter.Write(MetaDataConstants.MagicNumber, 0, 4);
                    metaDataWriter.Write(_bbThumbVersionByte);
                    // Records follow the dictionary's Values enumeration order and the keys are
                    // never written; an empty dictionary yields a file of just the five header
                    // bytes.
                    foreach (MetaDataFileEntry entry in entries.Values)
                    {
                        CreateEntry(metaDataWriter, entry);
                    }
                }
                stream.Close();
            }
            // The temp file is closed by now, so it can be moved onto the original path; whatever
            // TryMove returns, WriteEntriesToFile goes on to return true.
            tempFile.TryMove(file);
        }

        /// <summary>
        /// Writes one record, or nothing at all when the media path's OriginalPath is null or
        /// empty. A record is the filename block and mandatory fields, the optional tagged
        /// attributes, then a 0xFF byte followed by ZeroLengthBytes to close it.
        /// </summary>
        private void CreateEntry(JavaBinaryWriter metaDataWriter, MetaDataFileEntry entry)
        {
            IFilePath trackPath = entry.MediaItemPath;
            if (!string.IsNullOrEmpty(trackPath.OriginalPath))
            {
                WriteMandatoryEntryAttributes(metaDataWriter, entry, trackPath);
                WriteEntryAttributes(metaDataWriter, entry);
                metaDataWriter.Write((byte)0xFF);
                metaDataWriter.Write(MetaDataConstants.ZeroLengthBytes);
            }
        }

        /// <summary>
        /// Writes the filename block, then ModificationTime and TimeAdjustment as their
        /// BitConverter bytes passed through ReverseArray, then Length via WriteInt32; this fixed
        /// sequence precedes every optional attribute.
        /// </summary>
        private void WriteMandatoryEntryAttributes(JavaBinaryWriter metaDataWriter, MetaDataFileEntry entry, IFilePath trackPath)
        {
            WriteFilename(metaDataWriter, trackPath);
            byte[] bytes = BitConverter.GetBytes(entry.ModificationTime);
            metaDataWriter.Write(ConvertGeneric<byte>.ReverseArray(bytes));
            byte[] timeAdjustmentBytes = BitConverter.GetBytes(entry.TimeAdjustment);
            metaDataWriter.Write(ConvertGeneric<byte>.ReverseArray(timeAdjustmentBytes));
            metaDataWriter.WriteInt32(entry.Length);
        }

        /// <summary>
        /// Emits EntryHeader, a two-byte filename length and the UTF-8 filename bytes. The length
        /// is the UTF-8 byte count rather than the character count, so a name with multi-byte
        /// characters gets a larger length than its string Length.
        /// </summary>
        private void WriteFilename(JavaBinaryWriter metaDataWriter, IFilePath trackPath)
        {
            metaDataWriter.Write(MetaDataConstants.EntryHeader);
            int filenameLength;
            byte[] filenameLengthAsBytes;
            string filenameFromFilePath = GetFilenameFromFilePath(trackPath, out filenameLength, out filenameLengthAsBytes);
            // BitConverter.GetBytes(int) returns host-order bytes; on a little-endian host index 0
            // is the low byte and index 1 the next. Names under 256 bytes get a zero high byte,
            // longer ones write index 1 then index 0, so 300 (0x012C) goes out as 0x01, 0x2C. Only
            // these two bytes are written, so the field holds lengths up to 65535.
            if (filenameLength < 0x100)
            {
                metaDataWriter.Write((byte)0);
                metaDataWriter.Write(filenameLengthAsBytes[0]);
            }
            else
            {
                metaDataWriter.Write(filenameLengthAsBytes[1]);
                metaDataWriter.Write(filenameLengthAsBytes[0]);
            }
            metaDataWriter.Write(System.Text.Encoding.UTF8.GetBytes(filenameFromFilePath));
            metaDataWriter.Flush();
        }

        /// <summary>
        /// Returns the path's FileName rather than the full path and, through the out parameters,
        /// its UTF-8 byte count and that count's BitConverter bytes for WriteFilename to pick from.
        /// </summary>
        private string GetFilenameFromFilePath(IFilePath filePath, out int filenameLength, out byte[] filenameLengthAsBytes)
        {
            string fileName = filePath.FileName;
            filenameLength = System.Text.Encoding.UTF8.GetBytes(fileName).Length;
            filenameLengthAsBytes = BitConverter.GetBytes(filenameLength);
            return fileName;
        }

        /// <summary>
        /// Being protected virtual, it can be overridden to place the temporary file elsewhere.
        /// Deletes the target if it exists, then builds the sibling path OriginalPath + ".$$" and
        /// deletes any leftover file there before returning it.
        /// </summary>
        protected virtual IFilePath GetThumbTempFile(IFilePath file)
        {
            if (file.Exists)
            {
                file.TryDelete();
            }
            IFilePath path = new FilePath(file.OriginalPath + ".$$");
            if (path.Exists)
            {
                path.TryDelete();
            }
            return path;
        }

        /// <summary>
        /// Writes the optional attributes in this fixed order, which does not follow the tag
        /// numbers: 23, 22, 21, 20, 15, 13, 12, 6, 5, 4, 3, 2, 1, the thumbnail image at 0, then
        /// 17, 16, 11, 10, 9, 14, 8, 7, and unknown fields last. Each attribute is self-describing
        /// as tag byte, length, value.
        /// </summary>
        private void WriteEntryAttributes(JavaBinaryWriter metaDataWriter, MetaDataFileEntry entry)
        {
            WriteHasDrm(entry, metaDataWriter);
            WriteDiscNumber(entry, metaDataWriter);
            WriteAlbumArtExists(entry, metaDataWriter);
            WriteLocale(entry, metaDataWriter);
            WriteMetadataType(entry, metaDataWriter);
            WriteMtpUniqueIdLs(entry, metaDataWriter);
            WriteMtpUniqueIdMs(entry, metaDataWriter);
            WriteTrackNumber(entry, metaDataWriter);
            WriteGenre(entry, metaDataWriter);
            WriteAlbum(entry, metaDataWriter);
            WriteArtist(entry, metaDataWriter);
            WriteDuration(entry, metaDataWriter);
            WriteTitle(entry, metaDataWriter);
            WriteThumbnailImage(entry, metaDataWriter);
            WriteThumbnailHeight(entry, metaDataWriter);
            WriteThumbnailWidth(entry, metaDataWriter);
            WriteBitDepth(entry, metaDataWriter);
            WriteImageHeight(entry, metaDataWriter);
            WriteImageWidth(entry, metaDataWriter);
            WriteMtpSyncStatus(entry, metaDataWriter);
            WriteGeotag(entry, metaDataWriter);
            WriteBookmark(entry, metaDataWriter);
            WriteUnknownEntries(entry, metaDataWriter);
        }

        /// <summary>
        /// String attributes share one layout: the tag byte, WriteInt32 of the UTF-8 byte count,
        /// then those bytes, so a title "Ab" writes 1, the length 2, then 0x41 0x62. The artist,
        /// album, genre, track number, disc number and geotag writers use the same layout with
        /// their own tags.
        /// </summary>
        private static void WriteTitle(MetaDataFileEntry entry, JavaBinaryWriter metaDataWriter)
        {
            string title;
            if (!entry.TryGetTitle(out title))
            {
                return;
            }
            metaDataWriter.Write((byte)1);
            metaDataWriter.WriteInt32(System.Text.Encoding.UTF8.GetBytes(title).Length);
            metaDataWriter.Write(System.Text.Encoding.UTF8.GetBytes(title));
        }

        /// <summary>
        /// Writes tag 2, LongLengthBytes as the length field, then the eight bytes BitConverter
        /// gives for the ulong after ReverseArray; the two MTP unique-id writers follow the same
        /// pattern with tags 12 and 13.
        /// </summary>
        private static void WriteDuration(MetaDataFileEntry entry, BinaryWriter metaDataWriter)
        {
            ulong duration;
            if (!entry.TryGetDuration(out duration))
            {
                return;
            }
            metaDataWriter.Write((byte)2);
            metaDataWriter.Write(MetaDataConstants.LongLengthBytes);
            metaDataWriter.Write(ConvertGeneric<byte>.ReverseArray(BitConverter.GetBytes(duration)));
        }

        private static void WriteArtist(MetaDataFileEntry entry, JavaBinaryWriter metaDataWriter)
        {
            string artist;
            if (!entry.TryGetArtist(out artist))
            {
                return;
            }
            metaDataWriter.Write((byte)3);
            metaDataWriter.WriteInt32(System.Text.Encoding.UTF8.GetBytes(artist).Length);
            metaDataWriter.Write(System.Text.Encoding.UTF8.GetBytes(artist));
        }

        private static void WriteAlbum(MetaDataFileEntry entry, JavaBinaryWriter metaDataWriter)
        {
            string album;
            if (!entry.TryGetAlbum(out album))
            {
                return;
            }
            metaDataWriter.Write((byte)4);
            metaDataWriter.WriteInt32(System.Text.Encoding.UTF8.GetBytes(album).Length);
            metaDataWriter.Write(System.Text.Encoding.UTF8.GetBytes(album));
        }

        private static void WriteGenre(MetaDataFileEntry entry, JavaBinaryWriter metaDataWriter)
        {
            string genre;
            if (!entry.TryGetGenre(out genre))
            {
                return;
            }
            metaDataWriter.Write((byte)5);
            metaDataWriter.WriteInt32(System.Text.Encoding.UTF8.GetBytes(genre).Length);
            metaDataWriter.Write(System.Text.Encoding.UTF8.GetBytes(genre));
        }

        /// <summary>
        /// The track number is held as text, so it goes out as a UTF-8 string attribute like the
        /// title rather than as an integer.
        /// </summary>
        private static void WriteTrackNumber(MetaDataFileEntry entry, JavaBinaryWriter metaDataWriter)
        {
            string trackNumber;
            if (!entry.TryGetTrackNumber(out trackNumber))
            {
                return;
            }
            metaDataWriter.Write((byte)6);
            metaDataWriter.WriteInt32(System.Text.Encoding.UTF8.GetBytes(trackNumber).Length);
            metaDataWriter.Write(System.Text.Encoding.UTF8.GetBytes(trackNumber));
        }

        private static void WriteDiscNumber(MetaDataFileEntry entry, JavaBinaryWriter metaDataWriter)
        {
            string discNumber;
            if (!entry.TryGetDiscNumber(out discNumber))
            {
                return;
            }
            metaDataWriter.Write((byte)22);
            metaDataWriter.WriteInt32(System.Text.Encoding.UTF8.GetBytes(discNumber).Length);
            metaDataWriter.Write(System.Text.Encoding.UTF8.GetBytes(discNumber));
        }
        
        /// <summary>
        /// After tag 7 and LongLengthBytes, the bookmark ulong goes straight to the writer's
        /// Write(ulong) overload, with no ReverseArray step as the duration has.
        /// </summary>
        private static void WriteBookmark(MetaDataFileEntry entry, BinaryWriter metaDataWriter)
        {
            ulong bookmark;
            if (!entry.TryGetBookmark(out bookmark))
            {
                return;
            }
            metaDataWriter.Write((byte)7);
            metaDataWriter.Write(MetaDataConstants.LongLengthBytes);
            metaDataWriter.Write(bookmark);
        }

        private static void WriteGeotag(MetaDataFileEntry entry, JavaBinaryWriter metaDataWriter)
        {
            string geotag;
            if (!entry.TryGetGeotag(out geotag))
            {
                return;
            }
            metaDataWriter.Write((byte)8);
            metaDataWriter.WriteInt32(System.Text.Encoding.UTF8.GetBytes(geotag).Length);
            metaDataWriter.Write(System.Text.Encoding.UTF8.GetBytes(geotag));
        }

        /// <summary>
        /// Unsigned 32-bit attributes (image size, metadata type, thumbnail size, album-art and DRM
        /// flags) use this layout: the tag byte, IntLengthBytes, then WriteUInt32 of the value.
        /// </summary>
        private static void WriteImageWidth(MetaDataFileEntry entry, JavaBinaryWriter metaDataWriter)
        {
            uint imageWidth;
            if (!entry.TryGetImageWidth(out imageWidth))
            {
                return;
            }
            metaDataWriter.Write((byte)9);
            metaDataWriter.Write(MetaDataConstants.IntLengthBytes);
            metaDataWriter.WriteUInt32(imageWidth);
        }

        private static void WriteImageHeight(MetaDataFileEntry entry, JavaBinaryWriter metaDataWriter)
        {
            uint imageHeight;
            if (!entry.TryGetImageHeight(out imageHeight))
            {
                return;
            }
            metaDataWriter.Write((byte)10);
            metaDataWriter.Write(MetaDataConstants.IntLengthBytes);
            metaDataWriter.WriteUInt32(imageHeight);
        }

        /// <summary>
        /// Bit depth and, further down, MTP sync status write their uint through the BinaryWriter
        /// Write(uint) overload rather than WriteUInt32.
        /// </summary>
        private static void WriteBitDepth(MetaDataFileEntry entry, BinaryWriter metaDataWriter)
        {
            uint bitDepth;
            if (!entry.TryGetBitDepth(out bitDepth))
            {
                return;
            }
            metaDataWriter.Write((byte)11);
            metaDataWriter.Write(MetaDataConstants.IntLengthBytes);
            metaDataWriter.Write(bitDepth);
        }

        private static void WriteMtpUniqueIdMs(MetaDataFileEntry entry, BinaryWriter metaDataWriter)
        {
            ulong mtpUniqueIdMs;
            if (!entry.TryGetMtpUniqueIdMs(out mtpUniqueIdMs))
            {
                return;
            }
            metaDataWriter.Write((byte)12);
            metaDataWriter.Write(MetaDataConstants.LongLengthBytes);
            metaDataWriter.Write(ConvertGeneric<byte>.ReverseArray(BitConverter.GetBytes(mtpUniqueIdMs)));
        }

        private static void WriteMtpUniqueIdLs(MetaDataFileEntry entry, BinaryWriter metaDataWriter)
        {
            ulong mtpUniqueIdLs;
            if (!entry.TryGetMtpUniqueIdLs(out mtpUniqueIdLs))
            {
                return;
            }
            metaDataWriter.Write((byte)13);
            metaDataWriter.Write(MetaDataConstants.LongLengthBytes);
            metaDataWriter.Write(ConvertGeneric<byte>.ReverseArray(BitConverter.GetBytes(mtpUniqueIdLs)));
        }

        private static void WriteMtpSyncStatus(MetaDataFileEntry entry, BinaryWriter metaDataWriter)
        {
            uint mtpSyncStatus;
            if (!entry.TryGetMtpSyncStatus(out mtpSyncStatus))
            {
                return;
            }
            metaDataWriter.Write((byte)14);
            metaDataWriter.Write(MetaDataConstants.IntLengthBytes);
            metaDataWriter.Write(mtpSyncStatus);
        }

        private static void WriteMetadataType(MetaDataFileEntry entry, JavaBinaryWriter metaDataWriter)
        {
            uint entryType;
            if (!entry.TryGetType(out entryType))
            {
                return;
            }
            metaDataWriter.Write((byte)15);
            metaDataWriter.Write(MetaDataConstants.IntLengthBytes);
            metaDataWriter.WriteUInt32(entryType);
        }

        /// <summary>
        /// Tag 20 and IntLengthBytes are written before the length check, so a locale buffer that
        /// is not exactly four bytes throws MetaDataLocaleException after those bytes are already
        /// in the stream; the exception carries the buffer formatted by BitConverter.ToString.
        /// </summary>
        private static void WriteLocale(MetaDataFileEntry entry, BinaryWriter metaDataWriter)
        {
            byte[] localeBuffer;
            if (!entry.TryGetLocale(out localeBuffer))
            {
                return;
            }
            metaDataWriter.Write((byte)20);
            metaDataWriter.Write(MetaDataConstants.IntLengthBytes);
            if (localeBuffer.Length != 4)
            {
                throw new MetaDataLocaleException(BitConverter.ToString(localeBuffer));
            }
            metaDataWriter.Write(localeBuffer, 0, 4);
        }

        private static void WriteThumbnailWidth(MetaDataFileEntry entry, JavaBinaryWriter metaDataWriter)
        {
            uint thumbnailWidth;
            if (!entry.TryGetThumbnailWidth(out thumbnailWidth))
            {
                return;
            }
            metaDataWriter.Write((byte)16);
            metaDataWriter.Write(MetaDataConstants.IntLengthBytes);
            metaDataWriter.WriteUInt32(thumbnailWidth);
        }

        private static void WriteThumbnailHeight(MetaDataFileEntry entry, JavaBinaryWriter metaDataWriter)
        {
            uint thumbnailHeight;
            if (!entry.TryGetThumbnailHeight(out thumbnailHeight))
            {
                return;
            }
            metaDataWriter.Write((byte)17);
            metaDataWriter.Write(MetaDataConstants.IntLengthBytes);
            metaDataWriter.WriteUInt32(thumbnailHeight);
        }

        /// <summary>
        /// Tag 0 carries raw image bytes with a WriteInt32 length, so a 1024-byte thumbnail writes
        /// 0, the length 1024, then all 1024 bytes.
        /// </summary>
        private static void WriteThumbnailImage(MetaDataFileEntry entry, JavaBinaryWriter metaDataWriter)
        {
            byte[] thumbnailImage;
            if (!entry.TryGetThumbnailImage(out thumbnailImage))
            {
                return;
            }
            metaDataWriter.Write((byte)0);
            metaDataWriter.WriteInt32(thumbnailImage.Length);
            metaDataWriter.Write(thumbnailImage, 0, thumbnailImage.Length);
        }

        private static void WriteAlbumArtExists(MetaDataFileEntry entry, JavaBinaryWriter metaDataWriter)
        {
            uint albumArtExists;
            if (!entry.TryGetAlbumArtExists(out albumArtExists))
            {
                return;
            }
            metaDataWriter.Write((byte)21);
            metaDataWriter.Write(MetaDataConstants.IntLengthBytes);
            metaDataWriter.WriteUInt32(albumArtExists);
        }

        private static void WriteHasDrm(MetaDataFileEntry entry, JavaBinaryWriter metaDataWriter)
        {
            uint hasDrm;
            if (!entry.TryGetHasDrm(out hasDrm))
            {
                return;
            }
            metaDataWriter.Write((byte)23);
            metaDataWriter.Write(MetaDataConstants.IntLengthBytes);
            metaDataWriter.WriteUInt32(hasDrm);
        }

        /// <summary>
        /// Writes fields kept in UnknownEntryFields back out as tag, WriteInt32 length, data; a
        /// null or empty dictionary writes nothing.
        /// </summary>
        private static void WriteUnknownEntries(MetaDataFileEntry entry, JavaBinaryWriter metaDataWriter)
        {
            if ((entry.UnknownEntryFields == null) || (entry.UnknownEntryFields.Count <= 0))
            {
                return;
            }
            foreach (int fieldKey in entry.UnknownEntryFields.Keys)
            {
                // The int key is cast to byte, keeping only its low eight bits: in the default
                // unchecked context a key of 300 is written as tag 44.
                byte identifier = (byte) fieldKey;
                byte[] unknownEntryFieldData;
                // The lookup uses the key being enumerated, so it finds the value whose length
                // becomes the field length.
                entry.UnknownEntryFields.TryGetValue(fieldKey, out unknownEntryFieldData);
                metaDataWriter.Write(identifier);
                metaDataWriter.WriteInt32(unknownEntryFieldData.Length);
                metaDataWriter.Write(unknownEntryFieldData, 0, unknownEntryFieldData.Length);
            }
        }
    }
}
