/*
 * Holds one music track's metadata, file path, album-art details and sync status. Most integer
 * setters clamp out-of-range input to 0 and log it instead of throwing. Two signatures are built
 * lazily and cached: the match signature from file name, name and album signature, and the
 * metadata signature from title plus album, artist and genre signatures. The copy constructor
 * rebuilds artist, album and genre objects from their names. LastKnownStatus is recomputed on
 * every read by MediaItemStatusResolver from the three status properties.
 */
using Torrora.Common.Filesystem.StreamBuilders;

namespace Torrora.Media.Music
{
    using System;
    using System.Runtime.Serialization;

    using Torrora.Application.Logging;
    using Torrora.Application.Utilities.Constants;
    using Torrora.Common.Filesystem;
    using Torrora.Common.Utilities;
    using Torrora.Media.Library;

    /// <summary>
    /// Only EstimatedSizeInBytes is marked as a DataMember, under the name "filesize".
    /// </summary>
    [DataContract]
    public class MusicTrack : MusicItem, IMusicTrack
    {
        private IMusicAlbum _album;
        private IMetadataObject _albumArt;
        private IFilePath _artFilePath;
        private IMusicArtist _artist;
        private long _artSizeInBytes;
        private bool _copyAlbumArt;
        private string _encoding;
        /// <summary>
        /// Null means the size is unknown. FileSize reads null as 0, and it is the only member
        /// serialized as "filesize".
        /// </summary>
        private long? _estimatedSizeInBytesNullable;
        private IMusicGenre _genre;
        private bool? _isDrm;
        /// <summary>
        /// Milliseconds and seconds are stored separately. Neither setter converts into or updates
        /// the other.
        /// </summary>
        private uint _lengthInMilliSecs;
        private int _lengthInSecs;
        private IntegerTrackLocalId _localId;
        private IFilePath _filePath;
        private int _playCount;
        private int _rating;
        private string _title;
        private int _trackCount;
        private int _trackNumber;
        private int _discCount;
        private int _discNumber;
        private IMusicArtist _albumArtist;
        private TrackType _trackType;
        /// <summary>
        /// Cache for MatchSignature. It is null until first read and never cleared afterwards.
        /// </summary>
        private MatchSignature _matchSignature;
        /// <summary>
        /// Cache for MetadataSignature. Like the match cache, it is filled once on first read.
        /// </summary>
        private MatchSignature _metadataSignature;
        /// <summary>
        /// Null until the date is set or first read. The getter then stores DateTime.MinValue.
        /// </summary>
        private DateTime? _lastModifiedDate;
        private DateTime? _dateAdded;


        /// <summary>
        /// Default values; artist, album and genre stay null, so the signatures below throw until
        /// those are set.
        /// </summary>
        public MusicTrack() : base(null)
        {
            // Default text for a track with no title. It is stored directly, so it skips the
            // trimming done by the Title setter.
            _title = "Unknown";
            _encoding = "Unknown";
            _localId = new IntegerTrackLocalId(0);
            _trackType = TrackType.File;
            // New tracks start with source Supported, existence Found and destination Unknown. The
            // copy constructor does not call this; it copies the three values from the source
            // instead.
            InitializeStatusProperties();
        }

        private void InitializeStatusProperties()
        {
            LastKnownSourceStatus = MediaItemStatusSource.Supported;
            LastKnownExistenceStatus = MediaItemStatusExistence.Found;
            LastKnownDestinationStatus = MediaItemStatusDestination.Unknown;
        }

        /// <summary>
        /// Copy constructor that builds new artist, album and genre objects from their names; the
        /// source track must have all four set.
        /// </summary>
        public MusicTrack(IMusicTrack track) : base(track.Id)
        {
            // Only these members are copied. LengthInMilliSecs, AlbumArt, IsPartOfCompilation,
            // GenerateAlbumArtPath, the two dates and the transform properties keep their
            // defaults.
            LocalId = track.LocalId;
            // New objects are made from names, so the copy shares no artist, album or genre
            // instance with the source.
            Artist = new MusicArtist(track.Artist.Name);
            AlbumArtist = new MusicArtist(track.AlbumArtist.Name);
            Album = new MusicAlbum(track.Album.Name, track.Album.ArtistName);
            Genre = new MusicGenre(track.Genre.Name);

            // Title and the numeric values go through their setters, so trimming and the
            // 0-clamping apply again to the copied values.
            Title = track.Title;
            TrackType = track.TrackType;
            LengthInSecs = track.LengthInSecs;
            TrackNumber = track.TrackNumber;
            TrackCount = track.TrackCount;
            DiscNumber = track.DiscNumber;
            DiscCount = track.DiscCount;
            Rating = track.Rating;
            PlayCount = track.PlayCount;
            HasDRM = track.HasDRM;
            Encoding = track.Encoding;

            _filePath = track.FilePath;
            CopyAlbumArt = track.CopyAlbumArt;
            ArtSizeInBytes = track.ArtSizeInBytes;
            // This reads the source through its getter. If the source derives its art path from
            // the album Id, that derived path is copied as a fixed path, because this copy's
            // GenerateAlbumArtPath stays false.
            ArtFilePath = track.ArtFilePath;
            EstimatedSizeInBytes = track.EstimatedSizeInBytes;

            // Status values are copied as they are rather than reset to the constructor defaults.
            LastKnownDestinationStatus = track.LastKnownDestinationStatus;
            LastKnownExistenceStatus = track.LastKnownExistenceStatus;
            LastKnownSourceStatus = track.LastKnownSourceStatus;
        }

        public uint LengthInMilliSecs
        {
            get
            {
                return _lengthInMilliSecs;
            }
            set
            {
                // A uint can never be below zero, so only values above 100000000 ms are logged and
                // stored as 0.
                if (value < 0 || value > 100000000)
                {
                    _lengthInMilliSecs = 0;
                    // For example, 150000000 is logged and stored as 0. The setter does not throw.
                    LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_INVALID_VALUE, "Invalid LengthInMilliSecs value: ", value.ToString());
                }
                else
                {
                    _lengthInMilliSecs = value;
                }
            }
        }

        [DataMember(Name = "filesize")]
        public long? EstimatedSizeInBytes
        {
            get
            {
                return _estimatedSizeInBytesNullable;
            }
            set
            {
                _estimatedSizeInBytesNullable = value;
            }
        }

        public bool CopyAlbumArt
        {
            get { return _copyAlbumArt; }
            set { _copyAlbumArt = value; }
        }

        public IMetadataObject AlbumArt
        {
            get { return _albumArt; }
            set { _albumArt = value; }
        }

        /// <summary>
        /// Hides the base Id with a typed view. The getter casts base.Id, so it throws if the base
        /// holds a different id type. The setter writes the base _id field directly.
        /// </summary>
        public new IntegerTrackId Id
        {
            get
            {
                return (IntegerTrackId)base.Id;
            }
            set
            {
                _id = value;
            }
        }

        public IntegerTrackLocalId LocalId
        {
            get
            {
                return _localId;
            }
            set
            {
                _localId = value;
            }
        }

        /// <summary>
        /// Title contains the name of the song. This property can 
        /// never contain null.
        /// </summary>
        public string Title
        {
            get { return _title; }
            set
            {
                if (value == null)
                {
                    value = string.Empty;
                }

                // Null has already become an empty string, so TrimString always receives a
                // non-null value.
                _title = value.TrimString();
            }
        }

        public TrackType TrackType
        {
            get { return _trackType; }
            set { _trackType = value; }
        }

        public IMusicArtist Artist
        {
            get
            {
                return _artist;
            }
            set
            {
                Validate.ParamNotNull(value, "value");
                _artist = value;
            }
        }

        public IMusicAlbum Album
        {
            get
            {
                return _album;
            }
            set
            {
                Validate.ParamNotNull(value, "value");
                _album = value;
            }
        }

        public IFilePath ArtFilePath
        {
            get
            {
                // Album-derived paths win only while GenerateAlbumArtPath is true and an album is
                // set. Otherwise the stored _artFilePath is returned. The setter always writes the
                // field, even while the derived path hides it.
                if (GenerateAlbumArtPath && _album != null)
                {
                    // The cache file is named by the album Id in hexadecimal, so for example Id
                    // 255 gives "FF.jpg", and all tracks of one album share one file.
                    return MediaSyncConstantFolders.UserMediaSyncArtCache.ChildFileWithExtension(_album.Id.AsInt64.ToString("X"), "jpg");
                }

                return _artFilePath;
            }
            set
            {
                _artFilePath = value;
            }
        }

        public IMusicGenre Genre
        {
            get
            {
                return _genre;
            }
            set
            {
                Validate.ParamNotNull(value, "value");
                _genre = value;
            }
        }

        public bool IsPartOfCompilation { get; set; }

        public IMusicArtist AlbumArtist
        {
            get
            {
                return _albumArtist;
            }
            set
            {
                Validate.ParamNotNull(value, "value");
                _albumArtist = value;
            }
        }

        /// <summary>
        /// Length of the track in seconds.
        /// </summary>
        public int LengthInSecs
        {
            get
            {
                return _lengthInSecs;
            }
            set
            {
                // Out-of-range values are logged and stored as 0 and do not throw; the limit here
                // is 100000 seconds.
                if (value < 0 || value > 100000)
                {
                    _lengthInSecs = 0;
                    LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_INVALID_VALUE, "Invalid LengthInSecs value: ", value.ToString());
                }
                else
                {
                    _lengthInSecs = value;
                }
            }
        }

        /// <summary>
        /// The track number of the song within the album  
        /// This property should never be set to null
        /// </summary>
        public int TrackNumber
        {
            get
            {
                return _trackNumber;
            }
            set
            {
                // Accepts 0 to 100000 inclusive. For example, -1 is logged and stored as 0.
                // TrackCount, DiscNumber and DiscCount use the same range and the same rule.
                if (value < 0 || value > 100000)
                {
                    _trackNumber = 0;
                    LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_INVALID_VALUE, "Invalid TrackNumber value: ", value.ToString());
                }
                else
                {
                    _trackNumber = value;
                }
            }
        }

        public int TrackCount
        {
            get
            {
                return _trackCount;
            }
            set
            {
                if (value < 0 || value > 100000)
                {
                    _trackCount = 0;
                    LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_INVALID_VALUE, "Invalid TrackCount value: ", value.ToString());
                }
                else
                {
                    _trackCount = value;
                }
            }
        }

        /// <summary>
        /// The disc number of the song within the album  
        /// This property should never be set to null
        /// </summary>
        public int DiscNumber
        {
            get
            {
                return _discNumber;
            }
            set
            {
                if (value < 0 || value > 100000)
                {
                    _discNumber = 0;
                    LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_INVALID_VALUE, "Invalid DiscNumber value: ", value.ToString());
                }
                else
                {
                    _discNumber = value;
                }
            }
        }

        public int DiscCount
        {
            get
            {
                return _discCount;
            }
            set
            {
                if (value < 0 || value > 100000)
                {
                    _discCount = 0;
                    LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_INVALID_VALUE, "Invalid DiscCount value: ", value.ToString());
                }
                else
                {
                    _discCount = value;
                }
            }
        }

        public int Rating
        {
            get
            {
                return _rating;
            }
            set
            {
                // Ratings run from 0 to 100; any value outside that range is stored as 0.
                if (value < 0 || value > 100)
                {
                    _rating = 0;
                    LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_INVALID_VALUE, "Invalid Rating value: ", value.ToString());
                }
                else
                {
                    _rating = value;
                }
            }
        }

        public int PlayCount
        {
            get
            {
                return _playCount;
            }
            set
            {
                // An int can never exceed int.MaxValue, so only negative values are rejected.
                if (value < 0 || value > int.MaxValue)
                {
                    _playCount = 0;
                    LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_INVALID_VALUE, "Invalid PlayCount value: ", value.ToString());
                }
                else
                {
                    _playCount = value;
                }
            }
        }

        public IFilePath FilePath
        {
            get
            {
                return _filePath;
            }
            set
            {
                _filePath = value;
            }
        }

       public long FileSize
        {
            // Reads only the stored estimate and never touches the disk, unlike SizeIncludingArt.
            // A null estimate gives 0.
            get { return EstimatedSizeInBytes.GetValueOrDefault(0); }
        }

        public DateTime LastModified 
        {
            get
            {
                // An unset date reads as DateTime.MinValue and is stored as such from then on.
                if (!_lastModifiedDate.HasValue)
                {
                    // for the first time
                    _lastModifiedDate = DateTime.MinValue;
                }

                return _lastModifiedDate.Value;
            }

            set
            {
                _lastModifiedDate = value;                
            }
        }

        public DateTime DateAdded
        {
            get
            {
                // Same lazy default as LastModified. An unset date reads as DateTime.MinValue and
                // is kept from then on.
                if (!_dateAdded.HasValue)
                {
                    // for the first time
                    _dateAdded = DateTime.MinValue;
                }

                return _dateAdded.Value;
            }

            set
            {
                _dateAdded = value;
            }
        }

        public override ILocation Location
        {
            get
            {
                // A new FileLocation is created on every read. FilePath may be null after a failed
                // SetLocation(string).
                return new FileLocation(FilePath);
            }
        }

        public override string Name
        {
            // Title is normally non-null through its setter. However, the Name setter below can
            // store null, and the fallback covers that case.
            get { return Title ?? string.Empty; }
            // Unlike Title, this setter neither trims nor replaces null, so a null name is shown
            // here as an empty string.
            set { _title = value; }
        }

        public long SizeIncludingArt
        {
            get
            {
                long size;
                // force refresh, because we include art asize.
                _filePath.TryGetFileSizeInBytes(FileInfoRefreshPolicy.PerformImmediateUpdate, out size);
                return size + _artSizeInBytes;
            }
        }

        public long ArtSizeInBytes
        {
            get
            {
                return _artSizeInBytes;
            }
            set
            {
                _artSizeInBytes = value;
            }
        }

        public bool? HasDRM
        {
            get
            {
                return _isDrm;
            }
            set
            {
                _isDrm = value;
            }
        }

        public String Encoding
        {
            get
            {
                return _encoding;
            }
            set
            {
                _encoding = value;
            }
        }

        public IMediaItem SupportingItem
        {
            // Each read builds a new MusicAlbumArt from the current Album. When CopyAlbumArt is
            // false, it returns null.
            get { return CopyAlbumArt ? new MusicAlbumArt(Album) : null; }
        }

        public bool GenerateAlbumArtPath { get; set; }

        public void SetLocation(string path)
        {
            try
            {
                // Only ArgumentException from the FilePath constructor is caught. In that case the
                // failure is logged and the path is cleared to null, so later reads of FilePath,
                // Location or the match signature must cope with null. Other exceptions propagate.
                _filePath = new FilePath(path);
            }
            catch (ArgumentException ex)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(ex, LogConstants.LOG_ID_FILE_NOT_FOUND);
                _filePath = null;
            }
        }

        public void SetLocation(IFilePath location)
        {
            // Sets the path without validation. Replacing the path does not refresh an already
            // cached MatchSignature.
            _filePath = location;
        }

        public bool HasMatchingMetaData(IMusicTrack otherTrack)
        {
            // Both sides use their cached metadata signatures, so each comparison reflects each
            // track's values at its first signature read. A null otherTrack throws.
            return (MetadataSignature.Equals(otherTrack.MetadataSignature));
        }

        #region IMatchableMediaItem

        public IMatchSignature MetadataSignature
        {
            get
            {
                // Cached after first use; later changes to title, album, artist or genre do not
                // update it.
                return _metadataSignature ?? (_metadataSignature = GenerateMetadataSignature());
            }
        }

        private TrackMatchSignature GenerateMetadataSignature()
        {
            // For example, title "Song" with album, artist and genre signatures A, B and C gives
            // "Song__A__B__C". The title is not lower-cased here, so title case matters for
            // metadata matching, unlike the match signature.
            string signatureText = string.Format("{0}__{1}__{2}__{3}", Title, Album.MatchSignature, Artist.MatchSignature, Genre.MatchSignature);
            return new TrackMatchSignature(signatureText);
        }

        #endregion

        #region IMediaItemStatus

        public MediaItemStatus LastKnownStatus
        {
            get
            {
                // Recomputed on every read from the current status properties. Nothing is cached.
                return MediaItemStatusResolver.Resolve(this);
            }
        }

        public MediaItemStatusTransformPolicy TransformPolicy { get; set; }

        public MediaItemStatusTransform LastKnownTransformStatus { get; set; }

        public string UnsupportedTransformReason { get; set; }

        public MediaItemStatusSource LastKnownSourceStatus
        {
            get;
            set;
        }

        public MediaItemStatusDestination LastKnownDestinationStatus
        {
            get;
            set;
        }

        public MediaItemStatusExistence LastKnownExistenceStatus
        {
            get;
            set;
        }

        #endregion

        #region IMatchableMediaItem Members

        public IMatchSignature MatchSignature
        {
            get
            {
                // Cached after first use; the file path, name and album signature at first use
                // decide all later matches.
                return _matchSignature ?? (_matchSignature = GenerateMatchSignature());
            }
        }

        /// <summary>
        /// For example, file "Track01.MP3" with name "Hello" gives "track01.mp3__hello__" followed
        /// by the album signature. Only the file name and name are lower-cased; the album signature
        /// is inserted as it is.
        /// </summary>
        private TrackMatchSignature GenerateMatchSignature()
        {
            // Matching ignores case; this throws when FilePath or Album is null.
            string signatureText = string.Format("{0}__{1}__{2}", FilePath.FileName.ToLowerInvariant(), Name.ToLowerInvariant(), Album.MatchSignature);
            return new TrackMatchSignature(signatureText);
        }

        #endregion        
    }
}
