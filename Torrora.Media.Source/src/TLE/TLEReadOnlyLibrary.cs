/*
 * Parses a TLE binary stream into tracks, playlists and artist, album-artist, album and genre
 * tables, then exposes them through IReadOnlyLibrarySimple so MusicLibrary.GetLibrary can build a
 * music library from them. ReadFromTLE loads the whole stream into one DataBuffer, ParseBuffer
 * walks it as type-length-value fields, and ProcessField handles each known field against shared
 * cursor state: the current track, the current playlist, the prior field and a running table
 * index. Order matters: table entries must come before the track fields that refer to them or the
 * reference is dropped, ExpectedNumberOfTracks must precede any Track, and Version, Source and
 * LibraryNumber must appear in that order. State accumulates per instance, so each instance parses
 * one stream.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using CalneVio.Services.Tasks;
using Torrora.Media.Common;
using Torrora.Media.Format.TLE;
using Torrora.Media.Music;
using Torrora.Media.Source.Music;


namespace Torrora.Media.Source.TLE
{
  // The native device stand-in declares a DataBuffer struct in the global namespace; the buffer here is the TLE one.
  using DataBuffer = Torrora.Media.Format.TLE.DataBuffer;

  public class TLEReadOnlyLibrary : IReadOnlyLibrarySimple
  {
    public TLEReadOnlyLibrary()
    {
    }

    /// <summary>
    /// Tracks are kept in file order. Each Track field appends one, and the track fields after it
    /// fill in that most recent entry.
    /// </summary>
    private readonly IList<MusicTrack> _trackList = new List<MusicTrack>();    
    private readonly IList<PlaylistBuilder> _playlistBuilderList = new List<PlaylistBuilder>();
    private readonly IDictionary<long, IMusicAlbum> _albums = new Dictionary<long, IMusicAlbum>();
    private readonly IDictionary<long, IMusicArtist> _artists = new Dictionary<long, IMusicArtist>();
    private readonly IDictionary<long, IMusicArtist> _albumArtists = new Dictionary<long, IMusicArtist>();
    private readonly IDictionary<long, IMusicGenre> _genres = new Dictionary<long, IMusicGenre>();

    /// <summary>
    /// _track and _playlistBuilder point at the most recently started track and playlist; later
    /// fields apply to that entry until another one starts.
    /// </summary>
    private MusicTrack _track = null;
    private PlaylistBuilder _playlistBuilder = null;
    /// <summary>
    /// Set by ExpectedNumberOfTracks and decremented by each Track field, so it caps how many
    /// tracks the stream may declare.
    /// </summary>
    private int _expectedTrackCount = 0;

    /// <summary>
    /// Holds the last field that ProcessField handled. Unknown fields return early and leave it
    /// unchanged, so an unrecognised field between a Number and its table entries does not break
    /// the ordering checks.
    /// </summary>
    protected TLEFieldId _priorFieldId;
    /// <summary>
    /// The ID given to the next table entry. A Number field sets it, and each Artist, AlbumArtist,
    /// Album or Genre entry takes it and then increments it.
    /// </summary>
    private long _tableIndex;

    private string _version = null;
    private MediaSource _source;
    private IntegerLibraryId _libraryId;

    /// <summary>
    /// Reads the stream to its end into one buffer, then parses it and builds the music library. On a
    /// seekable stream a zero-byte read before the expected end throws ArgumentException.
    /// </summary>
    public TLEReaderMetaResult ReadFromTLE(Stream tleStream)
    {
      Validate.ParamNotNull(tleStream, "tleStream");

      // The whole stream is copied into this buffer before any parsing, so parse errors surface
      // only after the full read.
      var buffer = new DataBuffer();
      var tempBytes = new byte[4096];

      int byteCount = 0;
      int maxBytesToRead;

      if (tleStream.CanSeek)
      {
        // The checked context also covers the casts, so a stream length or position beyond
        // int.MaxValue throws OverflowException instead of wrapping.
        maxBytesToRead = checked((int)tleStream.Length - (int)tleStream.Position);
        buffer.ensureLength(maxBytesToRead);
      }
      else
      {
        // With no known length, the loop's count cannot reach zero in practice; only a zero-byte
        // read ends it, and the buffer is merely pre-sized.
        maxBytesToRead = int.MaxValue;
        buffer.ensureLength(1024 * 1024);
      }

      int remainingBytes = maxBytesToRead;
      while (remainingBytes > 0)
      {
        // Reads at most 4096 bytes per call. For example, a seekable stream with 10000 bytes left
        // reads 4096, 4096 and 1808, and the remaining count goes 5904, 1808, 0.
        int chunkSize = tleStream.Read(tempBytes, 0, tempBytes.Length);
        if (chunkSize > 0)
        {
          buffer.write(tempBytes, 0, chunkSize);
          byteCount += chunkSize;
        }
        else if (!tleStream.CanSeek)
        {
          // A non-seekable stream has no known length, so a zero-byte read marks its end.
          break;
        }
        else
        {
          string message = string.Format("Read {0}, expected {1}. Exiting.", byteCount, maxBytesToRead);
          System.Console.Out.WriteLine(message);
          throw new ArgumentException(message, "tleStream");
        }
        remainingBytes -= chunkSize;

        // A read past the expected length leaves nothing more to read.
        if (remainingBytes < 0)
        {
          remainingBytes = 0;
        }
      }

      // Rewinds to the start, because the writes left the position at the end of the data.
      buffer.setPosition(0);
      ParseBuffer(buffer);
      // Passes this parsed object as the library source, so ParseBuffer must have finished before
      // this call.
      var musicLibrary = MusicLibrary.GetLibrary(this, System.Threading.CancellationToken.None);
      return new TLEReaderMetaResult(musicLibrary, _version, _source);
    }

    public void ParseBuffer(DataBuffer db)
    {
      // Each field is a type byte, then a compressed-int length, then its payload. A type of 0 or
      // the end of the buffer stops the walk.
      while (!db.eof())
      {
        var type = db.readUnsignedByte();
        if (type == 0)
          break;

        var length = db.readCompressedInt();
        if (!ProcessField(type, length, db))
        {
          // Unknown types are skipped by their declared length, so newer field kinds do not derail
          // parsing.
          db.skipBytes(length);
        }
      }
    }

    protected virtual bool ProcessField(int type, int length, DataBuffer buffer)
    {
      Validate.ParamNotNull(buffer, "buffer");

      // Any byte value is cast; values with no matching case reach the default branch and are
      // skipped.
      var fieldId = (TLEFieldId)type;

      switch (fieldId)
      {
        // Those are numbers that are not any particular table ID. These are numbers encoded as the file is written.
        case TLEFieldId.ExpectedNumberOfTracks:
          {
            // This case reads a compressed int directly and does not use the declared length.
            long expectedTrackCount = buffer.readCompressedInt();
            if (expectedTrackCount < 0 || expectedTrackCount > 1000000)
              throw new InvalidOperationException(fieldId.ToString());
            _expectedTrackCount = (int)expectedTrackCount;
            break;
          }

        // Those are numbers that are not any particular table ID. These are numbers encoded as the file is written.
        case TLEFieldId.Number:
          {
            // Starts a run of table entries; their IDs count up from this value.
            _tableIndex = ReadLong(buffer, length);
            break;
          }

        // Playlist
        case TLEFieldId.Playlist:
          {
            var playlistId = ReadLong(buffer, length);
            // Becomes the current playlist, and the PlaylistName, flag and PlaylistTrackId fields
            // that follow apply to it.
            _playlistBuilder = new PlaylistBuilder();
            _playlistBuilder.Id = new IntegerPlaylistId(playlistId);
            _playlistBuilderList.Add(_playlistBuilder);
            break;
          }

        // Playlist name
        case TLEFieldId.PlaylistName:
          {
            if (_playlistBuilder == null)
            {
              throw new InvalidOperationException(fieldId.ToString());
            }
            var playlistName = ReadString(buffer, length);
            _playlistBuilder.Name = playlistName;
            break;
          }

        case TLEFieldId.PlaylistIsAllMediaList:
          {
            var isAllMediaList = ReadBool(buffer, length);
            _playlistBuilder.IsAllMediaList = isAllMediaList;
            break;
          }

        // Playlist isEditable
        case TLEFieldId.PlaylistIsEditable:
          {
            var isEditable = ReadBool(buffer, length);
            _playlistBuilder.IsEditable = isEditable;
            break;
          }

        // Playlist track ID
        case TLEFieldId.PlaylistTrackId:
          {
            if (_playlistBuilder == null)
            {
              throw new InvalidOperationException(fieldId.ToString());
            }
            var trackId = ReadLong(buffer, length);
            _playlistBuilder.AddTrack(new IntegerTrackId(trackId), true);
            break;
          }

        // Track
        case TLEFieldId.Track:
          {
            // Throws once more Track fields arrive than ExpectedNumberOfTracks announced, or when
            // no count came first.
            if (_expectedTrackCount < 1)
              throw new InvalidOperationException(fieldId.ToString());

            _track = new MusicTrack();
            _expectedTrackCount--;
            _track.Id = new IntegerTrackId(ReadLong(buffer, length));
            _trackList.Add(_track);
            break;
          }

        case TLEFieldId.Artist:
          {
            // An Artist entry may follow only a Number or another Artist. For example, Number 5
            // followed by Artist "A" and Artist "B" gives IDs 5 and 6.
            if (_priorFieldId != TLEFieldId.Number && _priorFieldId != TLEFieldId.Artist)
            {
              throw new InvalidOperationException(fieldId + " cannot follow " + _priorFieldId);
            }
            var name = ReadString(buffer, length).Trim();
            var artist = new MusicArtist(null, name, new IntegerArtistId(_tableIndex));
            // Dictionary.Add throws ArgumentException if this ID was already used, for example
            // when two Number fields restart a run at the same value.
            _artists.Add(artist.Id.AsInt64, artist);
            _tableIndex++;
            break;
          }
        case TLEFieldId.AlbumArtist:
          {
            if (_priorFieldId != TLEFieldId.Number && (int)_priorFieldId != (int)TLEFieldId.AlbumArtist)
            {
              throw new InvalidOperationException(fieldId + " cannot follow " + _priorFieldId);
            }
            var name = ReadString(buffer, length).Trim();
            var albumArtist = new MusicArtist(null, name, new IntegerArtistId(_tableIndex));
            _albumArtists.Add(albumArtist.Id.AsInt64, albumArtist);
            _tableIndex++;
            break;
          }

        case TLEFieldId.Album:
          {
            if (_priorFieldId != TLEFieldId.Number && _priorFieldId != TLEFieldId.Album)
            {
              throw new InvalidOperationException(fieldId + " cannot follow " + _priorFieldId);
            }
            var name = ReadString(buffer, length).Trim();
            var album = new MusicAlbum(name, null, new IntegerAlbumId(_tableIndex), null);
            _albums.Add(album.Id.AsInt64, album);
            _tableIndex++;
            break;
          }

        case TLEFieldId.Genre:
          {
            if (_priorFieldId != TLEFieldId.Number && _priorFieldId != TLEFieldId.Genre)
            {
              throw new InvalidOperationException(fieldId + " cannot follow " + _priorFieldId);
            }
            var name = ReadString(buffer, length).Trim();
            var genre = new MusicGenre(null, name, new IntegerGenreId(_tableIndex));
            _genres.Add(genre.Id.AsInt64, genre);
            _tableIndex++;
            break;
          }

        case TLEFieldId.Name:
          {
            // Track fields require a started track. Each one writes to the latest track, so a
            // field placed after the next Track lands on that next track.
            if (_track == null)
              throw new InvalidOperationException(fieldId.ToString());
            var name = ReadString(buffer, length);
            _track.Title = name;
            break;
          }

        // Acceptable values:
        // server:
        //    server: \\server\folder\tracks\01_name.mp3
        //    network: \\ServerName\Share 2\tracks\01_name.mp3
        case TLEFieldId.Location:
          {
            if (_track == null)
              throw new InvalidOperationException(fieldId.ToString());
            var location = ReadString(buffer, length);
            // sometimes, thanks to .net, you get an extra slash in the beginning, so lets trim it if necessary
            if (location.StartsWith("\\\\\\", StringComparison.Ordinal))
            {
              // Three leading backslashes are cut to two, so "\\\server\x" becomes "\\server\x".
              // Two or fewer are left as they are.
              location = location.Substring(1);
            }
            _track.SetLocation(location);
            break;
          }

        // The track length in seconds.
        case TLEFieldId.LengthInSecs:
          {
            if (_track == null)
              throw new InvalidOperationException(fieldId.ToString());
            int lengthInSecs = ReadInteger(buffer, length);
            if (lengthInSecs < 0 || lengthInSecs > 1000000)
              throw new InvalidOperationException(fieldId.ToString());
            _track.LengthInSecs = lengthInSecs;
            break;
          }

        // The track size on disk in bytes.
        case TLEFieldId.EstimatedSize:
          {
            if (_track == null)
              throw new InvalidOperationException(fieldId.ToString());
            int size = ReadInteger(buffer, length);

            // -1 means the size was not successfully detected.
            if (size < 0)
              _track.EstimatedSizeInBytes = null;
            else
              _track.EstimatedSizeInBytes = size;
            break;
          }

        // Track Artist: reference to an artist ID.
        case TLEFieldId.TrackArtistId:
          {
            if (_track == null)
              throw new InvalidOperationException(fieldId.ToString());
            // The ID is looked up in the artist table parsed so far. An unknown ID leaves the
            // track's artist unchanged and raises no error.
            var artistId = ReadLong(buffer, length);
            IMusicArtist artist;
            if (_artists.TryGetValue(artistId, out artist))
              _track.Artist = artist;
            break;
          }

        // Track Album: reference to a title ID.
        case TLEFieldId.TrackAlbumId:
          {
            if (_track == null)
              throw new InvalidOperationException(fieldId.ToString());
            var albumId = ReadLong(buffer, length);
            IMusicAlbum album;
            // Same lookup rule as the artist reference: an album ID not yet in the table is
            // dropped silently.
            if (_albums.TryGetValue(albumId, out album))
              _track.Album = album;
            break;
          }

        case TLEFieldId.AlbumArtistId:
          {
            if (_track == null)
              throw new InvalidOperationException(fieldId.ToString());
            var artistId = ReadLong(buffer, length);
            IMusicArtist albumArtist;
            // This looks up the album-artist table, not the artist table, so the two ID spaces
            // stay separate.
            if (_albumArtists.TryGetValue(artistId, out albumArtist))
              _track.AlbumArtist = albumArtist;
            break;
          }

        // Track Genre: reference to a genre ID.
        case TLEFieldId.TrackGenreId:
          {
            if (_track == null)
              throw new InvalidOperationException(fieldId.ToString());
            long genreId = ReadLong(buffer, length);
            IMusicGenre genre;
            if (_genres.TryGetValue(genreId, out genre))
              _track.Genre = genre;
            break;
          }

        // The track encoding format.
        // Acceptable: "\"", no encoding at all!! Required for track upload to be able to check which video codec is used before uploading see DataSource.EditTrackGetTrackUploadSettings
        // Acceptable: MPEG-1 audio layer-3, MPEG-4 audio
        case TLEFieldId.Encoding:
          {
            if (_track == null)
              throw new InvalidOperationException(fieldId.ToString());
            var encoding = ReadString(buffer, length);
            _track.Encoding = encoding;
            break;
          }

        // This field is no longer needed. Just read it and discard it.
        case TLEFieldId.Category:
          {
            if (_track == null)
              throw new InvalidOperationException(fieldId.ToString());
            // The payload is still consumed, which keeps the buffer aligned for the next field.
            ReadString(buffer, length);
            break;
          }

        // Is this a DRM track that may fail playback.
        case TLEFieldId.HasDRM:
          {
            if (_track == null)
              throw new InvalidOperationException(fieldId.ToString());
            int drmValue = ReadInteger(buffer, length);
            // Accepts only -1, 0 and 1, which ConvertToNullableBool turns into null, false and
            // true.
            if (drmValue < -1 || drmValue > 1)
              throw new InvalidOperationException(fieldId.ToString());
            _track.HasDRM = ConvertToNullableBool(drmValue);
            break;
          }

        // Track IsPartOfCompilation.
        case TLEFieldId.TrackHasCompilation:
          {
            if (_track == null)
              throw new InvalidOperationException(fieldId.ToString());
            bool isPartOfCompilation = ReadBool(buffer, length);
            _track.IsPartOfCompilation = isPartOfCompilation;
            break;
          }

        // Track Last Played Time in seconds since java epoch.
        case TLEFieldId.TrackLastPlayedTime:
          {
            if (_track == null)
              throw new InvalidOperationException(fieldId.ToString());
            // The value is in milliseconds; it is read and not stored as the track length.
            ReadLong(buffer, length);
            break;
          }

        // Track Play count.
        case TLEFieldId.TrackPlayCount:
          {
            if (_track == null)
              throw new InvalidOperationException(fieldId.ToString());
            int playCount = ReadInteger(buffer, length);
            if (playCount < 0 || playCount > 1000000)
              throw new InvalidOperationException(fieldId.ToString());
            _track.PlayCount = playCount;
            break;
          }

        // Track Rating.
        case TLEFieldId.TrackRating:
          {
            if (_track == null)
              throw new InvalidOperationException(fieldId.ToString());
            var rating = ReadInteger(buffer, length);
            if (rating < 0 || rating > 1000000)
              throw new InvalidOperationException(fieldId.ToString());
            _track.Rating = rating;
            break;
          }

        // Time to skip into the track in seconds.
        case TLEFieldId.TrackStartPlayAtInSecs:
          {
            if (_track == null)
              throw new InvalidOperationException(fieldId.ToString());
            // The value is range-checked at -1 and above, then discarded.
            var startPlayAtSecs = ReadLong(buffer, length);
            if (startPlayAtSecs < -1)
              throw new InvalidOperationException(fieldId.ToString());
            break;
          }

        // Track Status.
        case TLEFieldId.TrackStatus:
          {
            if (_track == null)
              throw new InvalidOperationException(fieldId.ToString());
            int status = ReadInteger(buffer, length);
            if (status < 0 || status > 1000000)
              throw new InvalidOperationException(fieldId.ToString());
            // Raw values from 0 to 1000000 pass; TleMediaItemStatusConverter decides what each one
            // means.
            _track.InitializeStatus(TleMediaItemStatusConverter.ToMediaItemStatus(status));
            break;
          }

        // Track count in the album.
        case TLEFieldId.TrackCount:
          {
            if (_track == null)
              throw new InvalidOperationException(fieldId.ToString());
            int trackCount = ReadInteger(buffer, length);
            if (trackCount < 0 || trackCount > 1000000)
              throw new InvalidOperationException(fieldId.ToString());
            _track.TrackCount = trackCount;
            break;
          }

        // Track number in the album.
        case TLEFieldId.TrackNumber:
          {
            if (_track == null)
              throw new InvalidOperationException(fieldId.ToString());
            int trackNumber = ReadInteger(buffer, length);
            if (trackNumber < 0 || trackNumber > 1000000)
              throw new InvalidOperationException(fieldId.ToString());
            _track.TrackNumber = trackNumber;
            break;
          }

        // Track count of discs in the album.
        case TLEFieldId.DiscCount:
          {
            if (_track == null)
              throw new InvalidOperationException(fieldId.ToString());
            int diskCount = ReadInteger(buffer, length);
            if (diskCount < 0 || diskCount > 1000000)
              throw new InvalidOperationException(fieldId.ToString());
            _track.DiscCount = diskCount;
            break;
          }

        // The disc number of the disc that contains this track in the album.
        case TLEFieldId.DiscNumber:
          {
            if (_track == null)
              throw new InvalidOperationException(fieldId.ToString());
            int diskNumber = ReadInteger(buffer, length);
            if (diskNumber < 0 || diskNumber > 1000000)
              throw new InvalidOperationException(fieldId.ToString());
            _track.DiscNumber = diskNumber;
            break;
          }

        // Artwork size in bytes.
        case TLEFieldId.ArtSize:
          {
            if (_track == null)
              throw new InvalidOperationException(fieldId.ToString());
            var trackArtSize = ReadInteger(buffer, length);
            if (trackArtSize < 0 || trackArtSize > 100000000)
              throw new InvalidOperationException(fieldId.ToString());
            _track.ArtSizeInBytes = (long)trackArtSize;
            break;
          }

        // This flag determines if artwork for this track can be inherited from the album.
        case TLEFieldId.CopyAlbumArt:
          {
            if (_track == null)
              throw new InvalidOperationException(fieldId.ToString());
            int copyArt = ReadInteger(buffer, length);
            if (copyArt < 0 || copyArt > 1000000)
              throw new InvalidOperationException(fieldId.ToString());
            // Negative values throw above, so the null case of ConvertToNullableBool never occurs
            // here: 0 gives false and any positive value gives true.
            _track.CopyAlbumArt = ConvertToNullableBool(copyArt).GetValueOrDefault();
            break;
          }

        // File path to the artwork.
        case TLEFieldId.ArtPath:
          {
            if (_track == null)
              throw new InvalidOperationException(fieldId.ToString());
            var artPath = ReadString(buffer, length);
            // The path is wrapped as read, with no leading-slash trimming like Location gets.
            _track.ArtFilePath = new FilePath(artPath);
            break;
          }

        case TLEFieldId.Version:
          {
            var version = ReadString(buffer, length);
            _version = version;
            break;
          }

        case TLEFieldId.Source:
          {
            // Source must come directly after Version, and LibraryNumber directly after Source, so
            // the header is a fixed three-field sequence.
            if (_priorFieldId != TLEFieldId.Version)
              throw new InvalidOperationException(fieldId + " cannot follow " + _priorFieldId);
            var sourceVal = ReadInteger(buffer, length);
            _source = (MediaSource)sourceVal;
            break;
          }

        case TLEFieldId.LibraryNumber:
          {
            if (_priorFieldId != TLEFieldId.Source)
              throw new InvalidOperationException(fieldId + " cannot follow " + _priorFieldId);
            var libraryNumber = ReadLong(buffer, length);
            // The raw number is passed through LibraryIdVersionManager, and the result is stored
            // as the library ID.
            _libraryId = LibraryIdVersionManager.GetLibraryId(new IntegerLibraryId(libraryNumber));
            break;
          }

        case TLEFieldId.EndOfBinaryStream:
          {
            // This field type is rejected outright. A stream normally ends with a 0 type byte or
            // at the end of the buffer.
            throw new InvalidOperationException();
          }
        default:
          // Returning false makes ParseBuffer skip the payload and leaves _priorFieldId untouched.
          return false;
      }
      // Only handled fields reach this point, so the next ordering check sees the last field this
      // method understood.
      _priorFieldId = fieldId;
      return true;
    }
    
    private bool ReadBool(DataBuffer buffer, int length)
    {
      return TLEUtilities.readBoolFieldWithLength(buffer, length);
    }

    /// <summary>
    /// Maps -1 to null, 0 to false and every other value to true.
    /// </summary>
    private static bool? ConvertToNullableBool(int value)
    {
      if (value == -1)
        return null;
      return value != 0;
    }

    public int ReadInteger(DataBuffer buffer, int length)
    {
      return TLEUtilities.readIntegerFieldWithLength(buffer, length);
    }

    public long ReadLong(DataBuffer buffer, int length)
    {
      return TLEUtilities.readLongFieldWithLength(buffer, length);
    }

    public string ReadString(DataBuffer buffer, int length)
    {
      return buffer.ReadString(length);
    }

    public IntegerTrackId GetTrackIdFromSerialized(string serializedTrackId)
    {
      // Trailing NUL characters are stripped before the directory and extension are removed, so
      // "C:\lib\1234.mp3\0" yields 1234. Text that does not parse as a whole number yields -1.
      serializedTrackId = serializedTrackId.TrimEnd('\0');
      var result = Path.GetFileNameWithoutExtension(serializedTrackId);
      long trackId;
      if (!long.TryParse(result, NumberStyles.Integer, CultureInfo.InvariantCulture, out trackId))
        trackId = -1L;

      return new IntegerTrackId(trackId);
    }

    public string GetSerializedTrackId(long trackId, string location)
    {
      // The reverse of GetTrackIdFromSerialized: track 1234 with location "\\srv\a\song.mp3" gives
      // "1234.mp3". A location without an extension gives just "1234".
      var fileExtension = Path.GetExtension(location);
      var serializedTrackId = string.Format(CultureInfo.InvariantCulture, "{0}{1}", trackId, fileExtension);
      return serializedTrackId;
    }

    #region IReadOnlyLibrarySimple Members

    public string Version
    {
      get { return _version; }
    }

    public MediaSource Source
    {
      get { return _source; }
    }

    public IntegerLibraryId Id
    {
      get { return _libraryId; }
    }

    public IEnumerable<IMusicTrack> Tracks
    {
      // Enumerates the live list lazily, so tracks added after enumeration begins are not isolated
      // from it.
      get { foreach (var track in _trackList) { yield return track; }}
    }

    public bool IsCached
    {
      // Always true, because every entry is already in memory once parsing ends.
      get { return true; }
    }

    public IEnumerable<IMusicPlaylist> Playlists
    {
      // Playlists named exactly "Unknown" are left out; every other playlist is yielded in file
      // order.
      get { foreach (var builder in _playlistBuilderList) { if (builder.Name != "Unknown") { yield return builder; }}}
    }

    public IDictionary<long, IMusicAlbum> Albums
    {
      // Returns the internal dictionary itself, so a caller's changes alter this library's table.
      get { return _albums; }
    }

    public IDictionary<long, IMusicArtist> Artists
    {
      get { return _artists; }
    }

    public IDictionary<long, IMusicArtist> AlbumArtists
    {
      get { return _albumArtists; }
    }

    public IDictionary<long, IMusicGenre> Genres
    {
      get { return _genres; }
    }

    #endregion
  }
}
