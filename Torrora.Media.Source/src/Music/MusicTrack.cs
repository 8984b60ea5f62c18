/*
 * Holds the metadata and status for one music track. Numeric setters clamp out-of-range input to 0
 * and log the rejected value. Reference-typed metadata setters reject null through Validate. The
 * parameterless constructor fills placeholders and default statuses. The copy constructor builds a
 * detached copy with new artist, album and genre objects carrying only names. The overall status
 * is not stored but computed on each read from the four LastKnown statuses and the transform
 * policy.
 */
using System;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Media.Music;

namespace Torrora.Media.Source.Music
{
    public sealed class MusicTrack : MusicItem, IMusicTrack
    {
        private IMusicAlbum _album;
        private IMetadataObject _albumArt;
        private IFilePath _artFilePath;
        private IMusicArtist _artist;
        private long _artSizeInBytes;
        private bool _copyAlbumArt;
        private string _encoding;
        /// <summary>
        /// Nullable, and not set by the parameterless constructor, so a fresh track reports null.
        /// </summary>
        private long? _estimatedSizeInBytesNullable;
        private IMusicGenre _genre;
        /// <summary>
        /// Stays null on a fresh track until DRM status is recorded or copied.
        /// </summary>
        private bool? _isDrm;
        private uint _lengthInMilliSecs;
        private int _lengthInSecs;
        private IntegerTrackLocalId _localId;
        private IFilePath _location;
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
        /// No owner or id is passed to the base; Id can be assigned later through its setter.
        /// </summary>
        public MusicTrack() : base(null, null)
        {
            // Placeholder values. The title goes straight to the field, bypassing the trimming in
            // the Title setter.
            _title = "Unknown";
            _encoding = "Unknown";
            _localId = new IntegerTrackLocalId(0);
            _trackType = TrackType.MusicTrack;

            InitializeStatusProperties();
        }

        private void InitializeStatusProperties()
        {
            LastKnownSourceStatus = MediaItemStatusSource.Unknown;
            LastKnownTransformStatus = MediaItemStatusTransform.SameAsSource;
            LastKnownExistenceStatus = MediaItemStatusExistence.Exists;
            LastKnownDestinationStatus = MediaItemStatusDestination.Unknown;

            // TransformPolicy has a private setter and is assigned only here, so the copy
            // constructor, which does not call this method, leaves it at its enum default.
            TransformPolicy = MediaItemStatusTransformPolicy.LaissezFaire;
        }

        /// <summary>
        /// Members not assigned here keep their defaults, among them TransformPolicy,
        /// LengthInMilliSecs, AlbumArt and IsPartOfCompilation. The source track and its Artist,
        /// AlbumArtist, Album and Genre must be non-null.
        /// </summary>
        public MusicTrack(IMusicTrack track) : base(null, track.Id)
        {
            LocalId = track.LocalId;
            // New objects are created from names only, so the copy does not share the source's
            // artist, album or genre instances.
            Artist = new MusicArtist(null, track.Artist.Name);
            AlbumArtist = new MusicArtist(null, track.AlbumArtist.Name);
            Album = new MusicAlbum(track.Album.Name, track.Album.ArtistName, null);
            Genre = new MusicGenre(null, track.Genre.Name);
            Title = track.Title;
            TrackType = track.TrackType;
            // Values go through the range-checked setters, so an out-of-range value on the source
            // becomes 0 here and is logged.
            LengthInSecs = track.LengthInSecs;
            TrackNumber = track.TrackNumber;
            TrackCount = track.TrackCount;
            DiscNumber = track.DiscNumber;
            DiscCount = track.DiscCount;
            Rating = track.Rating;
            PlayCount = track.PlayCount;
            HasDRM = track.HasDRM;
            Encoding = track.Encoding;
            // Assigned to the field because Location has no setter.
            _location = track.Location;
            CopyAlbumArt = track.CopyAlbumArt;
            ArtSizeInBytes = track.ArtSizeInBytes;
            ArtFilePath = track.ArtFilePath;
            EstimatedSizeInBytes = track.EstimatedSizeInBytes;
            LastKnownDestinationStatus = track.LastKnownDestinationStatus;
            LastKnownExistenceStatus = track.LastKnownExistenceStatus;
            LastKnownSourceStatus = track.LastKnownSourceStatus;
            LastKnownTransformStatus = track.LastKnownTransformStatus;
        }

        public uint LengthInMilliSecs
        {
            get
            {
                return _lengthInMilliSecs;
            }
            set
            {
                // Values above 100000000 ms are stored as 0 and logged rather than throwing. For
                // example, 100000001 becomes 0.
                if (value < 0 || value > 100000000)
                {
                    _lengthInMilliSecs = 0;
                    LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_INVALID_VALUE, "Invalid LengthInMilliSecs value: ", value.ToString());
                }
                else
                {
                    _lengthInMilliSecs = value;
                }
            }
        }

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
            get
            {
                return _copyAlbumArt;
            }
            set
            {
                _copyAlbumArt = value;
            }
        }

        public IMetadataObject AlbumArt
        {
            get
            {
                return _albumArt;
            }
            internal set { _albumArt = value; }
        }

        public new IntegerTrackId Id
        {
            get { return (IntegerTrackId)base.Id; }
            // Writes the base class's id field directly, while the getter casts base.Id back to
            // IntegerTrackId.
            set { _id = value; }
        }

        public IntegerTrackLocalId LocalId
        {
            get { return _localId; }
            set { _localId = value; }
        }

        public string Title
        {
            get { return _title; }
            set
            {
                // Null is turned into an empty string before trimming, so Title never stores null
                // once this setter has run.
                if (value == null)
                {
                    value = string.Empty;
                }

                _title = StringUtils.TrimString(value);
            }
        }

        public TrackType TrackType
        {
            get { return _trackType; }
            set { _trackType = value; }
        }

        public IMusicArtist Artist
        {
            get { return _artist; }

            set
            {
                // Null is handed to Validate.ParamNotNull before assignment; the same check guards
                // Album, Genre and AlbumArtist.
                Validate.ParamNotNull(value, "value");
                _artist = value;
            }
        }

        public IMusicAlbum Album
        {
            get { return _album; }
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
                return _artFilePath;
            }
            set
            {
                _artFilePath = value;
            }
        }

        public IMusicGenre Genre
        {
            get { return _genre; }
            set
            {
                Validate.ParamNotNull(value, "value");
                _genre = value;
            }
        }

        public bool IsPartOfCompilation { get; set; }

        public IMusicArtist AlbumArtist
        {
            get { return _albumArtist; }
            set
            {
                Validate.ParamNotNull(value, "value");
                _albumArtist = value;
            }
        }

        public int LengthInSecs
        {
            get
            {
                return _lengthInSecs;
            }
            set
            {
                // Accepted range is 0 to 100000 inclusive. Anything else is stored as 0 and
                // logged; TrackNumber, TrackCount, DiscNumber and DiscCount use the same rule.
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

        public int TrackNumber
        {
            get
            {
                return _trackNumber;
            }
            set
            {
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
                // Accepted range is 0 to 100 inclusive; for example, 150 is stored as 0 and
                // logged.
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

        public override IFilePath Location
        {
            get
            {
                return _location;
            }
        }

        public override string Name
        {
            get
            {
                // Guards the null title a track could carry before any setter or constructor has
                // assigned it.
                return Title ?? String.Empty;
            }
        }

        public long SizeIncludingArt
        {
            get
            {
                long sizeInBytes;
                // Re-reads the file size with a forced refresh on every call. The success result
                // is not checked, so the sum uses whatever size the out parameter holds. Example:
                // a 4000000-byte file with 50000 bytes of art gives 4050000. Requires a non-null
                // location.
                _location.TryGetFileSizeInBytes(FileInfoRefreshPolicy.ForceRefresh, out sizeInBytes);

                return sizeInBytes + _artSizeInBytes;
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
            get { return _isDrm; }
            set { _isDrm = value; }
        }

        public string Encoding
        {
            get { return _encoding; }
            set { _encoding = value; }
        }

        public void SetLocation(string path)
        {
            try
            {
                // An ArgumentException from FilePath is logged, and the location is cleared to
                // null rather than kept.
                _location = new FilePath(path);
            }
            catch(ArgumentException e)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_FILE_NOT_FOUND);
                _location = null;
            }

        }

        public void SetLocation(IFilePath location)
        {
            _location = location;
        }

        public MediaItemStatus LastKnownStatus
        {
            get
            {
                // Not cached: resolved on every read from this track and its transform policy.
                return MediaItemStatusResolver.Resolve(this, TransformPolicy);
            }
        }

        public MediaItemStatusTransform LastKnownTransformStatus { get; set; }

        public MediaItemStatusSource LastKnownSourceStatus { get; set; }

        public MediaItemStatusDestination LastKnownDestinationStatus { get; set; }

        public MediaItemStatusExistence LastKnownExistenceStatus { get; set; }

        public MediaItemStatusTransformPolicy TransformPolicy { get; private set; }

        public string UnsupportedTransformReason { get; set; }
    }
}
