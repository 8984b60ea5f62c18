using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Torrora.Application.Logging;
using Torrora.Application.Utilities;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Media.Device;

namespace Torrora.Media.Format.BBThumbsMetadata
{
    /// <summary>
    /// This class represents the entries that the BBThumbs.dat metadata file.
    /// </summary>
    public class MetaDataFileEntry
    {
        // Path to media item that this metadata entry represents
        private readonly IFilePath _mediaItemPath;

        //Time updated in mediaItemPath - used to detect updates to media items
        private readonly ulong _modificationTime;

        //Time adjustment from local time - used to detect device type that entry is targeted at
        private readonly int _timeAdjustment;

        /// <summary>
        /// Stays false for entries read from the file, since only the generating constructor sets
        /// it.
        /// </summary>
        private readonly bool _useTimeOffset;

        //All fields below are for meta data file entry parameters that are optional
        private byte[] _thumbnailImage;
        private string _title;
        private ulong? _duration;
        private string _artist;
        private string _album;
        private string _genre;
        private string _trackNumber;
        private ulong? _bookmark;
        private string _geotag;
        private uint? _imageWidth;
        private uint? _imageHeight;
        private uint? _bitDepth;
        protected ulong? _mtpUniqueIdMs;
        private ulong? _mtpUniqueIdLs;
        private uint? _mtpSyncStatus;
        /// <summary>
        /// Field IDs this code does not recognise, kept with their raw bytes so they can be carried
        /// over. Duplicate IDs are rejected by the dictionary.
        /// </summary>
        private readonly IDictionary<int, byte[]> _unknownEntryFields;
        private uint? _mediaType;
        private byte[] _locale;
        private uint? _thumbnailWidth;
        private uint? _thumbnailHeight;
        private bool? _albumArtExists;
        private string _discNumber;
        private bool? _hasDrm;
        private readonly bool _entryReadFromThumbFile;

        // Initial length is for the magic number + length of the media item path
        private int _length = 5;
        
        /// <summary>
        /// Constructor that is used when reading existing metadata entries
        /// <remarks>
        /// Use this constructor when the entry already exists in the metadata file.  For example when
        /// reading the metadata file.
        /// </remarks>
        /// </summary>
        /// <param name="filename">Path to the media item that the parameters in this entry apply to</param>
        /// <param name="modificationTime">Time that metadata file was last updated</param>
        /// <param name="timeAdjustment">Time adjustment from local time</param>
        public MetaDataFileEntry(string filename, ulong modificationTime, int timeAdjustment)
        {
            _mediaItemPath = new FilePath(filename);
            _modificationTime = modificationTime;
            _timeAdjustment = timeAdjustment;
            _unknownEntryFields = new Dictionary<int, byte[]>();
            // Marks the entry as read from the file, so callers can tell it apart from one
            // generated in this session.
            _entryReadFromThumbFile = true;
        }

        /// <summary>
        /// Constructor that is used when generating new metadata entries
        /// <remarks>
        /// Use this constructor when the entry doesn't already exist in the metadata file.
        /// </remarks>
        /// </summary>
        /// <param name="file">A file path to the media item</param>
        /// <param name="hostIdentifier">Used in creation of a unique ID for MTP purposes</param>
        /// <param name="mediaType">Value for MediaType field that will be set in the instance</param>
        /// <param name="useTimeOffset">boolean if the time offset should be used or not</param>
        public MetaDataFileEntry(IFilePath file, Int64 hostIdentifier, uint mediaType, bool useTimeOffset)
        {
            // Zero unless the time offset is requested, so the value does not depend on the host's
            // time zone by default.
            _timeAdjustment = 0;
            _useTimeOffset = useTimeOffset;
            if (_useTimeOffset)
            {
                    _timeAdjustment = DeviceTimeUtilities.GetCurrentTimeZoneRawOffset();
            }

            _entryReadFromThumbFile = false;            
            _mediaItemPath = file;
            // Taken from the media file itself so it can later be compared with the stored time in
            // ReconcileNewAndExistingEntries.
            _modificationTime = DeviceTimeUtilities.GetJavaStyleLastModified(file);
  
            _unknownEntryFields = new Dictionary<int, byte[]>();

            // Media type 1 gets no MTP ids, no MediaType field and no locale. Each of these would
            // also add to Length.
            if (mediaType != 1)
            {
                // Order matters. SetMtpFieldInfo advances and persists the Ls counter before the
                // Ms host id is read or created.
                SetMtpFieldInfo(hostIdentifier.ToString());

                MediaType = mediaType;
                SetCurrentLocale();
            }
        }

        private void SetMtpFieldInfo(string hostIdentifier)
        {
            MtpUniqueIdLs = GetNextMtpUniqueIdLs();
            MtpUniqueIdMs = GetMtpMs(hostIdentifier);
        }

        /// <summary>
        /// Returns the next per-thumbnail index and persists it at once, so the following entry
        /// gets a different value even within one run.
        /// </summary>
        private ulong GetNextMtpUniqueIdLs()
        {
            var ret = GetCurrentThumbMtpIndex();
            // When the stored index is UInt64.MaxValue, this wraps to 0. The range check then
            // fails and the counter restarts at 1, so 0 is never handed out.
            ret++;
            try
            {
                Torrora.Common.Utilities.Validate.ParamWithinRange(ret, 1, UInt64.MaxValue, "__mtpUniqueIdLsCounter");
            }
            catch (ArgumentOutOfRangeException e)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_UNHANDLED_EXCEPTION);
                ret = 1;
            }

            // Written back even after the reset, so the next call continues from 1.
            WriteMtpUniqueIdLsCounterToRegistry(ret);

            return ret;
        }

        /// <summary>
        /// Virtual so that tests can replace the registry access.
        /// </summary>
        protected virtual ulong GetCurrentThumbMtpIndex()
        {
            return RegistryManagerMediaSync.GetCurrentThumbMtpIndex();
        }

        protected virtual void WriteMtpUniqueIdLsCounterToRegistry(ulong mtpUniqueIdLsCounter)
        {
           RegistryManagerMediaSync.SetBbThumbsKey("MtpLsIndex",
                                                   mtpUniqueIdLsCounter.ToString());
        }

        /// <summary>
        /// The host id is created once and then reused from the registry, so every entry from this
        /// host shares the same Ms value.
        /// </summary>
        private ulong GetMtpMs(string deviceIdentifier)
        {
            ulong ret;
            var hostId = GetHostIdFromRegistry();

            if (!string.IsNullOrEmpty(hostId))
            {
                // The registry holds this value as hex, matching the "X" format used by
                // SetHostIdInRegistry.
                ret = ulong.Parse(hostId, NumberStyles.HexNumber);
            }
            else
            {
                // Takes the 32-bit hash into the upper half and sets the low bit. For example,
                // hash 0x1234ABCD gives 0x1234ABCD00000001. The cast to uint avoids sign extension
                // of negative hashes.
                ret = (uint) deviceIdentifier.GetHashCode();
                ret <<= 32;
                ret++;

                // Persisted so that later entries and later runs parse the same value instead of
                // recomputing it.
                SetHostIdInRegistry(ret);
            }

            return ret;
        }

        protected virtual string GetHostIdFromRegistry()
        {
            return RegistryManagerMediaSync.GetHostId();
        }

        protected virtual void SetHostIdInRegistry(ulong mtpUniqueIdMs)
        {
            // X4 is a minimum width only, so a full 64-bit value is written as up to 16 hex
            // digits.
            RegistryManagerMediaSync.SetBbThumbsKey("HostPin",
                                                    string.Format("{0:X4}", mtpUniqueIdMs));
        }

        /// <summary>
        /// Reconciles instances of this class with existing entries
        /// <remarks>This method will either add an instance of this class to entries dictionary or replace an existing
        /// entry in the dictionary depending on if the key is already present in the dictionary</remarks>
        /// </summary>
        /// <param name="mediaItemPath">Path to the media item that this entry represents</param>
        /// <param name="entries">Dictionary of current update entries</param>
        public void ReconcileNewAndExistingEntries(IFilePath mediaItemPath, IDictionary<string, MetaDataFileEntry> entries)
        {
            // Check if we have an existing entry and remove if times don't match - i.e.
            // entry has been updated in some way
            var entryKey = GetNormalizedEntryKey(mediaItemPath);
            // Keys are upper-cased file names, so paths that differ only in case map to the same
            // slot.
            if (!entries.ContainsKey(entryKey))
            {
                entries.Add(entryKey, this);
                return;
            }

            //Entries are the same if there are no case differences in file name
            //If this is not the case, store both entries.  There will be a conflict
            //that will be need to be adjudicated on the device.       
            if (string.Compare(entries[entryKey].MediaItemPath.FileName, mediaItemPath.FileName, StringComparison.OrdinalIgnoreCase) != 0)
            {
                // Reached only when the names differ by more than case, which the key
                // normalisation rules out. If it ever ran, Add would throw because the key already
                // exists.
                entries.Add(entryKey, this);
                return;
            }

            //We have an existing entry
            //Prefer any entries over local modifications
            if (entries.ContainsKey(entryKey))
            {
                //Prefer entry if the update time and device are different
                if (_modificationTime != entries[entryKey].ModificationTime
                    || (_timeAdjustment != entries[entryKey].TimeAdjustment))
                {
                    // A differing time or time adjustment means the media item changed, or was
                    // targeted at a different device type, so the new entry replaces the stored
                    // one. When both match, the entry already in the dictionary is kept.
                    entries[entryKey] = this;
                }
            }
        }

        /// <summary>
        /// Method for removing a metadata entry from metadata file
        /// </summary>
        /// <param name="mediaItemPath">Path to the media item that this entry represents</param>
        /// <param name="entries">Dictionary of current update entries</param>
        public static void RemoveEntry(IFilePath mediaItemPath, IDictionary<string, MetaDataFileEntry> entries)
        {
            // Get the metadata entry
            var entryKey = GetNormalizedEntryKey(mediaItemPath);
            if (entries.ContainsKey(entryKey))
            {
                // A missing key is ignored, so removing an unknown item has no effect.
                entries.Remove(entryKey);
            }
        }

        /// <summary>
        /// Property to return the MediaItemPath field
        /// </summary>
        public IFilePath MediaItemPath
        {
            get { return _mediaItemPath; }
        }

        /// <summary>
        /// Property to return the ModificationTime field
        /// </summary>
        public ulong ModificationTime
        {
            get { return _modificationTime; }
        }

        /// <summary>
        /// Property to return the TimeAdjustment field
        /// </summary>
        public int TimeAdjustment
        {
            get { return _timeAdjustment; }
        }

        /// <summary>
        /// Property to return the length that this metadata entry requires in meta data file
        /// </summary>
        public int Length
        {
            get { return _length; }
        }

        /// <summary>
        /// Property to return the field UnknownEntryFields
        /// </summary>
        public IDictionary<int, byte[]> UnknownEntryFields
        {
            get { return _unknownEntryFields; }
        }

        /// <summary>
        /// Add an unknown metadata entry field to the entry
        /// <remarks>
        /// This method provides us with a mechanism to add unknown metadata entry fields.
        /// This is to handle future cases where the version of the BBThumbs.dat file is 
        /// updated but we don't update our version of the BBTool to support that version.
        /// We need to be able to carry over info from that file to the new file that we are creating
        /// in this case.
        /// </remarks>
        /// </summary>
        /// <param name="fieldId">The field ID</param>
        /// <param name="fieldValue">The byte array to add as the field value</param>
        public void AddUnknownEntryField(int fieldId, byte[] fieldValue)
        {
            _unknownEntryFields.Add(fieldId, fieldValue);
            // An unknown field is counted the same way as known ones: value bytes + a 4-byte
            // length + the field-id size.
            _length += fieldValue.Length + sizeof (Int32) + MetaDataConstants.FieldSize;
        }

        /// <summary>
        /// Property to set the ThumbnailImage field
        /// </summary>
        public byte[] ThumbnailImage
        {
            set
            {
                _thumbnailImage = value;
                // Throws on a null value because Length is read before the check. The same applies
                // to every byte[] and string setter here.
                _length += _thumbnailImage.Length + sizeof (Int32) + MetaDataConstants.FieldSize;
            }
        }

        /// <summary>
        /// Method to get the ThumbnailImage field
        /// <remarks>
        /// This method will also not error if the field value is not available and will
        /// just return false in this case.
        /// </remarks>
        /// </summary>
        /// <param name="thumbnail">OUT parameter that will contain the value of the field</param>
        /// <returns>True if the value exists in the metadata, false otherwise</returns>
        public bool TryGetThumbnailImage(out byte[] thumbnail)
        {
            thumbnail = _thumbnailImage;
            return thumbnail != null;
        }

        /// <summary>
        /// Property to set the Title field
        /// </summary>
        public string Title
        {
            set
            {
                _title = value;
                // String lengths are counted in UTF-8 bytes, not characters, to match what is
                // written to the file.
                _length += Encoding.UTF8.GetBytes(_title).Length + sizeof(Int32) + MetaDataConstants.FieldSize;
            }
        }

        /// <summary>
        /// Method to get the Title field
        /// </summary>
        /// <param name="title">OUT parameter that will contain the value of the field</param>
        /// <returns>True if the value exists in the metadata, false otherwise</returns>
        public bool TryGetTitle(out string title)
        {
            title = _title;
            return title != null;
        }

        /// <summary>
        /// Property to set the Duration field
        /// </summary>
        public ulong Duration
        {
            set
            {
                _duration = value;
                // Fixed-size fields still carry the 4-byte length prefix, so a UInt64 field counts
                // as 8 + 4 + the field-id size.
                _length += sizeof (UInt64) + sizeof(Int32) + MetaDataConstants.FieldSize;
            }
        }

        /// <summary>
        /// Method to get the Duration field
        /// </summary>
        /// <param name="duration">OUT parameter that will contain the value of the field</param>
        /// <returns>True if the value exists in the metadata, false otherwise</returns>
        public bool TryGetDuration(out ulong duration)
        {
            // Reports 0 when the value is unset. The return value, not the 0, tells absent from
            // present.
            duration = (!_duration.HasValue) ? 0 : (ulong)_duration;
            return _duration.HasValue;
        }

        /// <summary>
        /// Property to set the Artist field
        /// </summary>
        public string Artist
        {
            set
            {
                _artist = value;
                _length += Encoding.UTF8.GetBytes(_artist).Length + sizeof(Int32) + MetaDataConstants.FieldSize;
            }
        }

        /// <summary>
        /// Method to get the Artist field
        /// </summary>
        /// <param name="artist">OUT parameter that will contain the value of the field</param>
        /// <returns>True if the value exists in the metadata, false otherwise</returns>
        public bool TryGetArtist(out string artist)
        {
            artist = _artist;
            return artist != null;
        }

        /// <summary>
        /// Property to set the Album field
        /// </summary>
        public string Album
        {
            set
            {
                _album = value;
                _length += Encoding.UTF8.GetBytes(_album).Length + sizeof(Int32) + MetaDataConstants.FieldSize;
            }
        }

        /// <summary>
        /// Method to get the Album field
        /// </summary>
        /// <param name="album">OUT parameter that will contain the value of the field</param>
        /// <returns>True if the value exists in the metadata, false otherwise</returns>
        public bool TryGetAlbum(out string album)
        {
            album = _album;
            return album != null;
        }

        /// <summary>
        /// Property to set the Genre field
        /// </summary>
        public string Genre
        {
            set
            {
                _genre = value;
                _length += Encoding.UTF8.GetBytes(_genre).Length + sizeof(Int32) + MetaDataConstants.FieldSize;
            }
        }

        /// <summary>
        /// Method to get the Genre field
        /// </summary>
        /// <param name="genre">OUT parameter that will contain the value of the field</param>
        /// <returns>True if the value exists in the metadata, false otherwise</returns>
        public bool TryGetGenre(out string genre)
        {
            genre = _genre;
            return genre != null;
        }

        /// <summary>
        /// Method to set the TrackNumber value
        /// </summary>
        /// <param name="trackNumber">Track number</param>
        /// <param name="trackCount">Total track count</param>
        public void SetTrackNumber(int trackNumber, int trackCount)
        {
            SetTrackOrDiscNumber(ref _trackNumber, trackNumber, trackCount);
        }

        /// <summary>
        /// Used by the reader for the stored "n/total" text. The text is parsed and then
        /// reformatted, so Length counts the normalised string.
        /// </summary>
        internal void SetTrackNumber(string  trackNumber)
        {
            SetTrackOrDiscNumber(ref _trackNumber, trackNumber);
        } 

        /// <summary>
        /// Method to get the TrackNumber field
        /// </summary>
        /// <param name="trackNumber">OUT parameter that will contain the value of the field</param>
        /// <returns>True if the value exists in the metadata, false otherwise</returns>
        public bool TryGetTrackNumber(out string trackNumber)
        {
            trackNumber = _trackNumber;
            return trackNumber != null;
        }

        /// <summary>
        /// Method to set the DiscNumber value
        /// </summary>
        /// <param name="discNumber">Disc number</param>
        /// <param name="discCount">Total disc count</param>
        public void SetDiscNumber(int discNumber, int discCount)
        {
            SetTrackOrDiscNumber(ref _discNumber, discNumber, discCount);
        }

        internal void SetDiscNumber(string discNumber)
        {
            SetTrackOrDiscNumber(ref _discNumber, discNumber);
        } 

        /// <summary>
        /// Method to get the DiscNumber field
        /// </summary>
        /// <param name="discNumber">OUT parameter that will contain the value of the field</param>
        /// <returns>True if the value exists in the metadata, false otherwise</returns>
        public bool TryGetDiscNumber(out string discNumber)
        {
            discNumber = _discNumber;
            return discNumber != null;
        }

        /// <summary>
        ///  Convenience method to create TrackNumber string
        /// </summary>
        /// <param name="field">The field that we are setting - i.e. _trackNumber</param>
        /// <param name="number">The track number</param>
        /// <param name="totalNumber">The total track count</param>
        private void SetTrackOrDiscNumber(ref string field, string number, string totalNumber)
        {
            SetTrackOrDiscNumber(ref field, TrackOrDiscNumberInfoToInt(number), TrackOrDiscNumberInfoToInt(totalNumber));
        }

        /// <summary>
        ///  Convenience method to create TrackNumber string
        /// </summary>
        /// <param name="field">The field that we are setting - i.e. _trackNumber</param>
        /// <param name="number">The track number</param>
        private void SetTrackOrDiscNumber(ref string field, string number)
        {
            // An empty or null value is stored as "0", so the field is still present and counted
            // in Length.
            if (string.IsNullOrEmpty(number))
            {
                SetTrackOrDiscNumber(ref field, 0, 0);
                return;
            }

            var trackAndCount = GetTrackOrDiscNumberInfo(number);
            switch (trackAndCount.Length)
            {
                case 0:
                    SetTrackOrDiscNumber(ref field, 0, 0);
                    break;
                case 1:
                    // With no "/", the total defaults to "0", which makes the int overload write
                    // just the number.
                    SetTrackOrDiscNumber(ref field, trackAndCount[0], "0");
                    break;
                default:
                    // Parts after the second "/" are ignored. For example, "3/12/x" becomes
                    // "3/12".
                    SetTrackOrDiscNumber(ref field, trackAndCount[0], trackAndCount[1]);
                    break;
            }
        }

        /// <summary>
        /// Convenience method to create TrackNumber string
        /// </summary>
        /// <param name="field">The field that we are setting - i.e. _trackNumber</param>
        /// <param name="number">The track number</param>
        /// <param name="totalNumber">The total track count</param>
        private void SetTrackOrDiscNumber(ref string field, int number, int totalNumber)
        {
            // A total of 0 or below drops the "/total" part. For example, (3, 12) gives "3/12" and
            // (3, 0) gives "3".
            if (totalNumber > 0)
            {
                field = string.Format("{0}/{1}", number, totalNumber);
            }
            else
            {
                field = string.Format("{0}", number);
            }
            // Counts the re-formatted text, which can differ in bytes from what was read. For
            // example, " 03/12" becomes "3/12".
            _length += Encoding.UTF8.GetBytes(field).Length + MetaDataConstants.FieldSize + sizeof(Int32);
        }

        private static string[] GetTrackOrDiscNumberInfo(string number)
        {


            try
            {
                //track number is in the form of different combinations of <track number>/<totaltracks>
                return number.Split(new[] { @"/" }, StringSplitOptions.None);
            }
            catch (ArgumentException e)
            {
                /*
                 * ArgumentException - separator is Empty or the strings parameter is Empty. 
                 */
                LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_UNHANDLED_EXCEPTION);
            }

            // Fallback if the split throws. The value is then treated as number 0 with no total.
            return new[] { "0" };
        }

        private static int TrackOrDiscNumberInfoToInt(string info)
        {
            int ret = 0;

           try
            {
                // Any unparsable, null or overflowing part becomes 0 after logging, so a bad track
                // string never stops the read.
                ret = Int32.Parse(info.Trim());
            }
            catch (ArgumentException e)
            {
                /*
                 * String is null 
                 */
                LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_UNHANDLED_EXCEPTION);
            }
           catch (OverflowException e)
           {
               /*
                * number is less than Int32.MinValue or greater than Int32.MaxValue. 
                */
               LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_UNHANDLED_EXCEPTION);
           }
           catch (FormatException e)
           {
               /*
                * String is not in the correct format to parse value 
                */
               LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_UNHANDLED_EXCEPTION);
           }

           return ret;
        }

        /// <summary>
        /// Property to set the Bookmark field
        /// </summary>
        public ulong Bookmark
        {
            set
            {
                _bookmark = value;
                _length += sizeof (UInt64) + sizeof(Int32) + MetaDataConstants.FieldSize;
            }
        }

        /// <summary>
        /// Method to get the Bookmark field
        /// <remarks>
        /// This method doesn't error if the field value is not available and will
        /// just return false in this case.
        /// </remarks>
        /// </summary>
        /// <param name="bookmark">OUT parameter that will contain the value of the field</param>
        /// <returns>True if the value exists in the metadata, false otherwise</returns>
        public bool TryGetBookmark(out ulong bookmark)
        {
            bookmark = (!_bookmark.HasValue) ? 0 : (ulong)_bookmark;
            return _bookmark.HasValue;
        }

        /// <summary>
        /// Property to set the Geotag field
        /// </summary>
        public string Geotag
        {
            set
            {
                _geotag = value;
                // Counts the character Length, not UTF-8 bytes as the other string fields do. The
                // two only agree for single-byte text.
                _length += _geotag.Length + sizeof(Int32) + MetaDataConstants.FieldSize;
            }
        }

        /// <summary>
        /// Method to get the Geotag field
        /// </summary>
        /// <param name="geotag">OUT parameter that will contain the value of the field</param>
        /// <returns>True if the value exists in the metadata, false otherwise</returns>
        public bool TryGetGeotag(out string geotag)
        {
            geotag = _geotag;
            return geotag != null;
        }

        /// <summary>
        /// Property to set the ImageWidth field
        /// </summary>
        public uint ImageWidth
        {
            set
            {
                _imageWidth = value;
                _length += sizeof(UInt32) + sizeof(Int32) + MetaDataConstants.FieldSize;
            }
        }

        /// <summary>
        /// Method to get the ImageWidth field
        /// </summary>
        /// <param name="imageWidth">OUT parameter that will contain the value of the field</param>
        /// <returns>True if the value exists in the metadata, false otherwise</returns>
        public bool TryGetImageWidth(out uint imageWidth)
        {
            var ret = !_imageWidth.HasValue;
            imageWidth = ret ? 0 : (uint)_imageWidth;
            return !ret;
        }

        /// <summary>
        /// Property to set the ImageHeight field
        /// </summary>
        public uint ImageHeight
        {
            set
            {
                _imageHeight = value;
                _length += sizeof(UInt32) + sizeof(Int32) + MetaDataConstants.FieldSize;
            }
        }

        /// <summary>
        /// Method to get the ImageHeight field
        /// </summary>
        /// <param name="imageHeight">OUT parameter that will contain the value of the field</param>
        /// <returns>True if the value exists in the metadata, false otherwise</returns>
        public bool TryGetImageHeight(out uint imageHeight)
        {
            var ret = !_imageHeight.HasValue;
            imageHeight = ret ? 0 : (uint)_imageHeight;
            return !ret;
        }

        /// <summary>
        /// Property to set the BitDepth field
        /// </summary>
        public uint BitDepth
        {
            set
            {
                _bitDepth = value;
                _length += sizeof(UInt32) + sizeof(Int32) + MetaDataConstants.FieldSize;
            }
        }

        /// <summary>
        /// Method to get the BitDepth field
        /// </summary>
        /// <param name="bitDepth">OUT parameter that will contain the value of the field</param>
        /// <returns>True if the value exists in the metadata, false otherwise</returns>
        public bool TryGetBitDepth(out uint bitDepth)
        {
            var ret = !_bitDepth.HasValue;
            bitDepth = ret ? 0 : (uint)_bitDepth;
            return !ret;
        }

        /// <summary>
        /// Property to set the Mtp Unique Id entry
        /// </summary>
        public ulong MtpUniqueIdMs
        {
            set
            {
                _mtpUniqueIdMs = value;
                _length += sizeof(UInt64) + sizeof(Int32) + MetaDataConstants.FieldSize;
            }
        }

        /// <summary>
        /// Method to get the MtpUniqueId field
        /// </summary>
        /// <param name="mtpUniqueIdMs">OUT parameter that will contain the value of the field</param>
        /// <returns>True if the value exists in the metadata, false otherwise</returns>
        public bool TryGetMtpUniqueIdMs(out ulong mtpUniqueIdMs)
        {
            var ret = !_mtpUniqueIdMs.HasValue;
            mtpUniqueIdMs = ret ? 0 : (ulong)_mtpUniqueIdMs;
            return !ret;
        }

        /// <summary>
        /// Property to set the MtpUniqueIdLs field
        /// </summary>
        public ulong MtpUniqueIdLs
        {
            set
            {
                _mtpUniqueIdLs = value;
                _length += sizeof(UInt64) + sizeof(Int32) + MetaDataConstants.FieldSize;
            }
        }

        /// <summary>
        /// Method to get the MtpUniqueIdLs field
        /// </summary>
        /// <param name="mtpUniqueIdLs">OUT parameter that will contain the value of the field</param>
        /// <returns>True if the value exists in the metadata, false otherwise</returns>
        public bool TryGetMtpUniqueIdLs(out ulong mtpUniqueIdLs)
        {
            var ret = !_mtpUniqueIdLs.HasValue;
            mtpUniqueIdLs = ret ? 0 : (ulong)_mtpUniqueIdLs;
            return !ret;
        }

        /// <summary>
        /// Property to set the MTP sync status field
        /// </summary>
        public uint MtpSyncStatus
        {
            set
            {
                _mtpSyncStatus = value;
                _length += sizeof(UInt32) + sizeof(Int32) + MetaDataConstants.FieldSize;
            }
        }

        /// <summary>
        /// Method to get the MtpSyncStatus field
        /// </summary>
        /// <param name="mtpSyncStatus">OUT parameter that will contain the value of the field</param>
        /// <returns>True if the value exists in the metadata, false otherwise</returns>
        public bool TryGetMtpSyncStatus(out uint mtpSyncStatus)
        {
            var ret = !_mtpSyncStatus.HasValue;
            mtpSyncStatus = ret ? 0 : (uint)_mtpSyncStatus;
            return !ret;
        }

        /// <summary>
        /// Property to set the media type field
        /// </summary>
        public uint MediaType
        {
            set
            {
                _mediaType = value;
                _length += sizeof(UInt32) + sizeof(Int32) + MetaDataConstants.FieldSize;
            }
        }

        /// <summary>
        /// Method to get the Type field
        /// </summary>
        /// <param name="type">OUT parameter that will contain the value of the field</param>
        /// <returns>True if the value exists in the metadata, false otherwise</returns>
        public bool TryGetType(out uint type)
        {
            var ret = !_mediaType.HasValue;
            type = ret ? 0 : (uint)_mediaType;
            return !ret;
        }

        /// <summary>
        /// Set the Locale field based on the current .NET CLR locale
        /// </summary>
        public void SetCurrentLocale()
        {
            string localeValue;

            try
            {
                // A locale that is not in the xx-YY form is logged and "enUS" is written instead.
                localeValue = GetCurrentLocale();
            }
            catch (MetaDataLocaleException e)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_UNHANDLED_EXCEPTION);
                localeValue = "enUS"; // BBThumbs locale doesn't match current device locale - there will cause an exception on device
            }

            var localeValueBytes = Encoding.UTF8.GetBytes(localeValue);
            Locale = localeValueBytes;
        }

        /// <summary>
        /// Property to get the CLR locale
        /// </summary>
        /// <returns>CLR locale</returns>
        private string GetCurrentLocale()
        {
            var localeValue = CultureInfo.CurrentCulture.Name;

            // Accepts only names with a 2-letter first part and a 2-letter last part. For example,
            // "en-US" gives "enUS", while "zh-Hans-CN" passes because only the first and last
            // dashes are checked, giving "zhCN".
            var indexOfDash = localeValue.IndexOf('-');
            var lastIndexOfDash = localeValue.LastIndexOf('-');
            // An invariant culture (empty name) has no dash, so IndexOf returns -1 and the name is
            // rejected.
            if ((indexOfDash != 2) || ((localeValue.Length - lastIndexOfDash) != 3))
            {
                throw new MetaDataLocaleException(localeValue);
            }

            // We need to write locale values as the concatenation of the two locale values.  
            // E.g. for en-US, the sequence needs to be enUS
            localeValue = localeValue.Substring(0, indexOfDash) + localeValue.Substring(lastIndexOfDash + 1, 2);
            return localeValue;
        }

        /// <summary>
        /// Property to set the Locale field
        /// <value>
        /// Must be 4 length string
        /// </value>
        /// </summary>
        public byte[] Locale
        {
            set
            {
                // The file format fixes the locale at 4 bytes. Any other length is rejected before
                // Length changes.
                if (value.Length != 4)
                {
                    throw new MetaDataLocaleException(BitConverter.ToString(value));
                }
                _locale = value;
                // sizeof(UInt32) is the same 4 bytes as the length prefix counted by the other
                // setters.
                _length += value.Length + sizeof(UInt32) + MetaDataConstants.FieldSize;
            }
        }

        /// <summary>
        /// Method to get the Locale field
        /// </summary>
        /// <param name="locale">OUT parameter that will contain the value of the field</param>
        /// <returns>True if the value exists in the metadata, false otherwise</returns>
        public bool TryGetLocale(out byte[] locale)
        {
            locale = _locale;
            return locale != null;
        }

        /// <summary>
        /// Property to set the ThumbnailWidth field
        /// </summary>
        public uint ThumbnailWidth
        {
            set
            {
                _thumbnailWidth = value;
                _length += sizeof(UInt32) + sizeof(Int32) + MetaDataConstants.FieldSize;
            }
        }

        /// <summary>
        /// Method to get the ThumbnailWidth field
        /// </summary>
        /// <param name="thumbnailWidth">OUT parameter that will contain the value of the field</param>
        /// <returns>True if the value exists in the metadata, false otherwise</returns>
        public bool TryGetThumbnailWidth(out uint thumbnailWidth)
        {
            var ret = !_thumbnailWidth.HasValue;
            thumbnailWidth = ret ? 0 : (uint)_thumbnailWidth;
            return !ret;
        }

        /// <summary>
        /// Property to set the ThumbnailHeight field
        /// </summary>
        public uint ThumbnailHeight
        {
            set
            {
                _thumbnailHeight = value;
                _length += sizeof(UInt32) + sizeof(Int32) + MetaDataConstants.FieldSize;
            }
        }

        /// <summary>
        /// Method to get the ThumbnailHeight field
        /// </summary>
        /// <param name="thumbnailHeight">OUT parameter that will contain the value of the field</param>
        /// <returns>True if the value exists in the metadata, false otherwise</returns>
        public bool TryGetThumbnailHeight(out uint thumbnailHeight)
        {
            var ret = !_thumbnailHeight.HasValue;
            thumbnailHeight = ret ? 0 : (uint)_thumbnailHeight;
            return !ret;
        }

        /// <summary>
        /// Property to set the MtpAlbumArtExists field
        /// </summary>
        public bool? AlbumArtExists
        {
            set
            {
                // A null value is stored as false, so once set the field always reads back as
                // present.
                _albumArtExists = (value == null) ? false : value.Value;
                _length += sizeof(UInt32) + sizeof(Int32) + MetaDataConstants.FieldSize;
            }
        }

        /// <summary>
        /// Method to get the MtpAlbumArtExists field
        /// </summary>
        /// <param name="albumArtExists">OUT parameter that will contain the value of the field</param>
        /// <returns>True if the value exists in the metadata, false otherwise</returns>
        public bool TryGetAlbumArtExists(out uint albumArtExists)
        {
            var ret = !_albumArtExists.HasValue;
            // Encoded as 0 or 1 in a 4-byte field, matching the ReadUIntParameter the reader uses
            // for it.
            albumArtExists = ret ? 0 : Convert.ToUInt32(_albumArtExists);
            return !ret;
        }

        /// <summary>
        /// Property to set the drm field
        /// </summary>
        public bool? HasDrm
        {
            set
            {
                 _hasDrm = (value == null) ? false : value.Value;
                _length += sizeof(UInt32) + sizeof(Int32) + MetaDataConstants.FieldSize;
            }
        }

        /// <summary>
        /// Method to get the hasDrm field
        /// </summary>
        /// <param name="hasDrm">OUT parameter that will contain the value of the field</param>
        /// <returns>True if the value exists in the metadata, false otherwise</returns>
        public bool TryGetHasDrm(out uint hasDrm)
        {
            var ret = !_hasDrm.HasValue;
            hasDrm = ret ? 0 : Convert.ToUInt32(_hasDrm);
            return !ret;
        }

        public bool EntryReadFromThumbFile
        {
            get { return _entryReadFromThumbFile; }
        }

        private static string GetNormalizedEntryKey(IFilePath trackPath)
        {
            // The same normalisation as the reader's AddEntry, so keys from both paths line up.
            return trackPath.FileName.ToUpperInvariant();
        }
    }
}
