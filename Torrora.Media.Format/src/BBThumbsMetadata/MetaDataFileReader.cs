using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;

namespace Torrora.Media.Format.BBThumbsMetadata
{
    /// <summary>
    /// This class represents the BBThumbs.dat metadata file.  It is used to retrieve the metadata entries from that file.
    /// </summary>
    public class MetaDataFileReader
    {
        /// <summary>
        /// Method to read metadata entries from a BBThumbs.dat file
        /// </summary>
        /// <param name="path">The path to the BBThumbs.dat file</param>
        /// <returns>A dictionary of type _MetaDataFileEntry that contains the entries that were read</returns>
        public virtual IDictionary<string, MetaDataFileEntry> ReadMetaDataFile(IFilePath path)
        {
            IDictionary<string, MetaDataFileEntry> entries = new Dictionary<string, MetaDataFileEntry>();

            // A missing file gives an empty dictionary rather than an error.
            if (path.Exists)
            {
                Stream stream = null;
                BbThumbsBinaryReader metaDataReader = null;

                try
                {
                    stream = path.OpenRead();
                    metaDataReader = new BbThumbsBinaryReader(stream);

                    // Check that the file has the expected header information
                    var magicNumber = metaDataReader.ReadBytes(MetaDataConstants.MagicNumberLength);
                    // A wrong magic number or an unsupported version returns no entries at all, so
                    // an unknown file is never partly read.
                    if (!ConvertGeneric<byte>.AreEqual(magicNumber, MetaDataConstants.MagicNumber))
                    {
                        return entries;
                    }

                    if (!ThumbVersionIsSupported(metaDataReader))
                    {
                        return entries;
                    }

                    // Read the BBThumbs.dat file and store the parameters - each entry is preceded by a marker byte of 1
                    while (metaDataReader.PeekChar() != -1 && metaDataReader.ReadByte() == 1)
                    {
                        var filename = ReadFilename(metaDataReader);

                        // Represents the path to the file
                        var songFilePath = GetSongFilePath(path, filename);

                        // PIM time stamp (UTC) = Java-style last modified time, i.e. Number of milliseconds since 
                        // GMT epoch, Jan 1, 1970 12:00 a.m. GMT. For WMD files, item always has zero.
                        var modificationTime = metaDataReader.ReadUInt64();

                        // Three-hour multiple offset amount from UTC.  0x10000 offset means a tablet
                        // creator, anything else is a smartphone.
                        var timeAdjustment = metaDataReader.ReadInt32();

                        // Length of the entry in bytes
                        var entryLength = metaDataReader.ReadUInt32();

                        // Create the entry object
                        var entry = new MetaDataFileEntry(songFilePath.OriginalPath, modificationTime, timeAdjustment);

                        // Read the entry parameters loop until the field ID = 255.
                        while (ReadEntryParameter(metaDataReader, ref entry) != MetaDataConstants.EndListFieldId)
                        {
                            ; // Do nothing
                        }

                        // A length mismatch means the field parsing lost sync with the file.
                        // Reading stops here, and the entries read so far are kept.
                        if (!IsValidEntryLength(entry, entryLength))
                        {
                            break;
                        }

                        // Items whose media file is missing are dropped here.
                        AddEntry(entries, songFilePath, entry);
                    }

                }
                catch (EndOfStreamException)
                {
                    // We've reached the end of the file, there's nothing we need to do since the string
                    // length is zero
                }
                catch (ArgumentException e)
                {
                    // Any ArgumentException, including an over-long path, discards every entry
                    // read so far. The caller gets an empty dictionary.
                    entries = null;

                    LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_UNHANDLED_EXCEPTION, "Possibly corrupt BBThumbs.dat encountered");
                    LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_UNHANDLED_EXCEPTION);
                    /*
                    * String length is greater than the maximum 
                    */
                }
                catch (IOException)
                {
                    /*
                    * IOException - problem reading the file
                    */
                }
                catch (UnauthorizedAccessException)
                {
                    /*
                    * UnauthorizedAccessException reading the file
                    */
                }
                finally
                {
                    // The reader is closed before the stream, and each only if it was opened.
                    if (metaDataReader != null) { metaDataReader.Close(); }
                    if (stream != null) { stream.Close(); }
                }
            }

            // Something has gone wrong with reading the file - return an empty dictionary
            return entries ?? new Dictionary<string, MetaDataFileEntry>();
        }

        protected static bool IsValidEntryLength(MetaDataFileEntry entry, uint expectedEntryLength)
        {
            var validEntry = true;
            if (entry.Length != expectedEntryLength)
            {
                var metaDataFileException = new MetaDataFileException(string.Format("Entry length specified in BBThumbs.dat file ({0}) does not agree with calculated length ({1}) when reading entry fields.", expectedEntryLength, entry.Length));
                LogManager.FENRETOLogger.WriteExceptionToLog(metaDataFileException,
                                                          LogConstants.LOG_ID_UNHANDLED_EXCEPTION);
                validEntry = false;
            }
            return validEntry;
        }

        protected virtual void AddEntry(IDictionary<string, MetaDataFileEntry> entries, IFilePath songFilePath, MetaDataFileEntry entry)
        {
            // Add to the return list - use upper case for mapping purposes as we know that the
            // file path in the BBThumbs.dat can vary in case from the actual file path

            // We don't want to add metadata entries for files that are not present on disk.
            if (songFilePath.Exists)
            {
                var key = entry.MediaItemPath.FileName.ToUpperInvariant();

                // The indexer is used so that a later duplicate for the same name silently
                // replaces the earlier one.
                entries[key] = entry;
            }
        }

        protected virtual IFilePath GetSongFilePath(IFilePath path, string filename)
        {
            return path.Parent.Combine<IFilePath>(filename);
        }

        /// <summary>
        /// Method to read the version information in the BBThumbs.dat file and to determine if it is a supported version.
        /// </summary>
        /// <param name="metaDataReader">A BinaryReader for the file</param>
        /// <returns>Returns true if the version is supported, false otherwise</returns>
        protected static bool ThumbVersionIsSupported(BinaryReader metaDataReader)
        {
            var version = metaDataReader.ReadByte();
            var versionSupported = false;

            // Loop through the supported versions to determine if the file we are reading is at the correct level
            foreach (var supportedVersion in MetaDataConstants.SupportedVersions)
            {
                if (supportedVersion == version)
                {
                    versionSupported = true;
                    break;
                }
            }
            return versionSupported;
        }


        /// <summary>
        /// Method to read a media item path entry in the BBThumbs.dat file
        /// </summary>
        /// <param name="metaDataReader">A BinaryReader for the file</param>
        /// <returns>Returns a string containing the path from the entry</returns>
        protected static string ReadFilename(BinaryReader metaDataReader)
        {
            // Only two bytes of path length are stored in the file. They fill the low half of a
            // 4-byte buffer, so the length is at most 65535 before the maximum check.
            var pathLength = new byte[sizeof(Int32)];
            pathLength[2] = metaDataReader.ReadByte();
            pathLength[3] = metaDataReader.ReadByte();

            var pathlengthInt = BinaryHelpers.BytesToInt(pathLength);

            // Checked before reading, so a corrupt length cannot trigger a huge allocation.
            if (pathlengthInt > MetaDataConstants.MaxStringLength)
            {
                throw new ArgumentException("Request to read an entry with length greater than the maximum (" +
                                            MetaDataConstants.MaxStringLength + "): " + pathlengthInt);
            }

            var filenameBytes = metaDataReader.ReadBytes(pathlengthInt);

            return Encoding.UTF8.GetString(filenameBytes);
        }

        /// <summary>
        /// Method to read an entry parameter in the BBThumbs.dat file.
        /// </summary>
        /// <param name="metaDataReader">A BbThumbsBinaryReader for the file - this enables us to read and write variable size parameters</param>
        /// <param name="entry">The entry to set the parameter for</param>
        /// <returns>The field type that was read</returns>
        public static byte ReadEntryParameter(BbThumbsBinaryReader metaDataReader, ref MetaDataFileEntry entry)
        {
            // Determine the field type for the parameter that we are currently reading
            var fieldType = metaDataReader.ReadByte();

            switch (fieldType)
            {
                case MetaDataConstants.ThumbnailImageFieldId:
                    // The remaining stream length bounds the declared length, so a corrupt prefix
                    // cannot request more bytes than exist.
                    entry.ThumbnailImage = metaDataReader.Read4ByteValue(GetRemainingLength(metaDataReader));
                    break;
                case MetaDataConstants.TitleFieldId:
                    entry.Title = metaDataReader.Read4ByteString();
                    break;
                case MetaDataConstants.DurationFieldId:
                    entry.Duration = metaDataReader.ReadULongParameter();
                    break;
                case MetaDataConstants.ArtistFieldId:
                    entry.Artist = metaDataReader.Read4ByteString();
                    break;
                case MetaDataConstants.AlbumFieldId:
                    entry.Album = metaDataReader.Read4ByteString();
                    break;
                case MetaDataConstants.GenreFieldId:
                    entry.Genre = metaDataReader.Read4ByteString();
                    break;
                case MetaDataConstants.TrackNumberFieldId:
                    entry.SetTrackNumber(metaDataReader.Read4ByteString());
                    break;
                case MetaDataConstants.BookmarkFieldId:
                    entry.Bookmark = metaDataReader.ReadULongParameter();
                    break;
                case MetaDataConstants.GeotagFieldId:
                    entry.Geotag = ReadGeotag(metaDataReader);
                    break;
                case MetaDataConstants.ImageWidthFieldId:
                    entry.ImageWidth = metaDataReader.ReadUIntParameter();
                    break;
                case MetaDataConstants.ImageHeightFieldId:
                    entry.ImageHeight = metaDataReader.ReadUIntParameter();
                    break;
                case MetaDataConstants.BitDepthFieldId:
                    entry.BitDepth = metaDataReader.ReadUIntParameter();
                    break;
                case MetaDataConstants.MtpUniqueIdMsFieldId:
                    entry.MtpUniqueIdMs = metaDataReader.ReadULongParameter();
                    break;
                case MetaDataConstants.MtpUniqueIdLsFieldId:
                    entry.MtpUniqueIdLs = metaDataReader.ReadULongParameter();
                    break;
                case MetaDataConstants.MtpSyncStatusFieldId:
                    entry.MtpSyncStatus = metaDataReader.ReadUIntParameter();
                    break;
                case MetaDataConstants.TypeFieldId:
                    entry.MediaType = metaDataReader.ReadUIntParameter();
                    break;
                case MetaDataConstants.LocaleFieldId:
                    // The locale is always read as exactly 4 bytes, matching the setter's check.
                    entry.Locale = metaDataReader.Read4ByteValue(4);
                    break;
                case MetaDataConstants.ThumbnailWidthFieldId:
                    entry.ThumbnailWidth = metaDataReader.ReadUIntParameter();
                    break;
                case MetaDataConstants.ThumbnailHeightFieldId:
                    entry.ThumbnailHeight = metaDataReader.ReadUIntParameter();
                    break;
                case MetaDataConstants.MtpAlbumArtExistsFieldId:
                    entry.AlbumArtExists = Convert.ToBoolean(metaDataReader.ReadUIntParameter());
                    break;
                case MetaDataConstants.DiscNumberFieldId:
                    entry.SetDiscNumber(metaDataReader.Read4ByteString());
                    break;
                case MetaDataConstants.DrmFieldId:
                    entry.HasDrm = Convert.ToBoolean(metaDataReader.ReadUIntParameter());
                    break;
                case MetaDataConstants.EndListFieldId:
                    // The end-list marker is followed by a 4-byte value, which must be consumed so
                    // the next entry's marker byte lines up.
                    metaDataReader.ReadInt32();
                    break;
                default:
                    // Keep fields we don't recognize as raw length-prefixed values
                    entry.AddUnknownEntryField(fieldType, metaDataReader.Read4ByteValue(GetRemainingLength(metaDataReader)));
                    break;
            }
            return fieldType;
        }

        /// <summary>
        /// Returns the number of bytes left in the underlying stream, which bounds the size of any value still to be read.
        /// </summary>
        /// <param name="reader">The reader for the file</param>
        /// <returns>The remaining byte count, or uint.MaxValue if the stream length is not known</returns>
        private static uint GetRemainingLength(BinaryReader reader)
        {
            var stream = reader.BaseStream;
            if (stream == null || !stream.CanSeek)
            {
                // With no known length, the bound is effectively lifted.
                return uint.MaxValue;
            }

            var remaining = stream.Length - stream.Position;
            if (remaining <= 0)
            {
                return 0;
            }
            // The result is clamped to the uint range because it is used as an upper bound on a
            // value's length.
            return remaining > uint.MaxValue ? uint.MaxValue : (uint)remaining;
        }

        /// <summary>
        /// Method to read geotag in the BBThumbs.dat file.
        /// <remarks>
        /// The geotag parameter is not well specified in terms of size.  This method reads this parameter by 
        /// first skipping any null-bytes that may be present at the beginning of the field.
        /// </remarks>
        /// </summary>
        /// <param name="metaDataReader">A BbThumbsBinaryReader for the file - this enables us to read and write variable size parameters</param>
        /// <returns>The value of the field as a string</returns>
        private static string ReadGeotag(JavaBinaryReader metaDataReader)
        {
            try
            {
                // Leading null bytes are skipped before the string. A failure here is logged under
                // the format-error id and rethrown.
                metaDataReader.SkipNullBytes();
            }
            catch (ArgumentException e)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_INVALID_BBTHUMBS_FORMAT);
                throw;
            }

            return metaDataReader.ReadString();
        }
    }
}
