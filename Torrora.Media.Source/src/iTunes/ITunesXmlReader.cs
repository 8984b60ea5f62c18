/*
 * Reads a library XML export forward-only through one XmlReader, turning each track dictionary
 * into a MusicTrack and each playlist dictionary into an IMusicPlaylist. The reader's position is
 * shared state, so ReadLibraryID, ReadTracks and ReadPlaylists each continue from wherever the
 * previous call left the stream, and each may run only once. ReadPlaylists also refuses to start
 * until ReadTracks has been enumerated to its end, because playlists list tracks by local id and
 * rely on a resolver over tracks already loaded. Album art info loaded in the constructor is
 * attached to tracks as they are read. When that stored info is not the current version, a writer
 * collects re-measured entries, which UpgradeArtSettingsFile then saves.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Media.DataAccess.Accessors;
using Torrora.Media.Music;

namespace Torrora.Media.Source.iTunes
{
    public class ITunesXmlReader
    {
        /// <summary>
        /// Wraps the cause of a track that cannot be imported. ReadTracks catches it and carries on
        /// with the next track, because ReadTrack has already moved the reader there before
        /// throwing.
        /// </summary>
        public class UnsupportedTrackException : ApplicationException
        {
            public UnsupportedTrackException(Exception e)
                : base(null, e)
            {
            }
        }

        private const string Array = "array";
        private const string Dict = "dict";
        private const string Int = "integer";
        private const string Key = "key";
        private const string Playlists = "Playlists";
        private const string String = "string";
        private const string Tracks = "Tracks";
        private const string LibraryId = "Library Persistent ID";
        private const string True = "true";
        /// <summary>
        /// A "Track Type" value equal to this, compared case-sensitively, marks a track with no
        /// local file; see SetTrackType.
        /// </summary>
        private const string CloudTrackType = "Remote";
        /// <summary>
        /// Compared verbatim, including the embedded line breaks and tabs, against the raw text of
        /// a "Smart Criteria" value. A match flags that smart playlist as an all-items provider.
        /// </summary>
        private const string SignatureForMusicVideoBytes =
            "\r\n\t\t\tU0xzdAABAAEAAAABAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA" +
            "\r\n\t\t\tAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA" +
            "\r\n\t\t\tAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAADwAAAQAAAAAAAAAAAAAAAAAAAAAAAAA" +
            "\r\n\t\t\tAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAABEAAAAAAAAACAAAAAAAAAAAAAAAAAAAAAB" +
            "\r\n\t\t\tAAAAAAAAAACAAAAAAAAAAAAAAAAAAAAABAAAAAAAAAAAAAAAAAAAAAAAAAAA=" +
            "\r\n\t\t\t";

        /// <summary>
        /// Values of a playlist's "Distinguished Kind" integer that ReadNextPlaylistProperty acts
        /// on; any other value is read and ignored.
        /// </summary>
        private const int PodcastsDistinguishedKind = 10;
        private const int MusicDistinguishedKind = 4;
        /// <summary>
        /// The single cursor used by every read method. Its Depth and NodeType decide where each
        /// method starts, so the methods must run in an order that leaves it in the place the next
        /// one expects.
        /// </summary>
        private readonly XmlReader _xmlReader;

        private bool _haveAlreadyReadPlaylists;
        /// <summary>
        /// Set only after the track iterator runs to completion. Abandoning the enumeration early
        /// leaves it false, and ReadPlaylists then throws.
        /// </summary>
        private bool _haveAlreadyReadTracks;
        private bool _haveAlreadyReadLibraryID;

        private AlbumArtInfoReader _albumArtInfoReader;
        private AlbumArtInfoWriter _albumArtInfoWriter;
        /// <summary>
        /// Art records keyed by persistent track id, loaded once in the constructor and looked up
        /// for each track read.
        /// </summary>
        private IDictionary<IntegerTrackId, AlbumArtInfo> _artInfo;

        public ITunesXmlReader(XmlReader xmlReader)
            : this(xmlReader, new AccessorFactoryAlbumArt(new AccessorFilePaths()))
        {
        }

        /// <summary>
        /// Reads all stored art info eagerly. The writer is created only when that info is
        /// outdated, and its being non-null is what makes SetAlbumArtInfo re-measure art sizes and
        /// UpgradeArtSettingsFile save anything.
        /// </summary>
        public ITunesXmlReader(XmlReader xmlReader, AccessorFactoryAlbumArt albumArtAccessorFactory)
        {
            Validate.ParamNotNull(xmlReader, "xmlReader");
            _xmlReader = xmlReader;
            _albumArtInfoReader = albumArtAccessorFactory.GetAlbumArtInfoReader();
            _artInfo = _albumArtInfoReader.Read();
            if (!_albumArtInfoReader.IsCurrentVersion)
            {
                _albumArtInfoWriter = albumArtAccessorFactory.GetAlbumArtInfoWriter();
            }
        }

        /// <summary>
        /// Scans forward from the current position for the library id key. It throws
        /// InvalidOperationException on a second call, or from ReadLibraryId when the document ends
        /// without the key; in that case the flag stays unset.
        /// </summary>
        public IntegerLibraryId ReadLibraryID()
        {
            if (_haveAlreadyReadLibraryID)
            {
                throw new InvalidOperationException();
            }

            var libraryId = ReadLibraryId();
            _haveAlreadyReadLibraryID = true;

            return libraryId;
        }

        /// <summary>
        /// An iterator, so nothing runs, including the once-only guard, until the first MoveNext.
        /// If no Tracks key is found, it yields nothing but still marks tracks as read.
        /// </summary>
        public IEnumerable<MusicTrack> ReadTracks()
        {
            if (_haveAlreadyReadTracks)
            {
                throw new InvalidOperationException();
            }

            if (MoveToTracks())
            {
                while (true)
                {
                    MusicTrack track = null;
                    try
                    {
                        // ReadTrack returns null only when the reader is no longer on a depth-3
                        // track key, which ends the loop. After an UnsupportedTrackException,
                        // track stays null and the loop simply continues.
                        track = ReadTrack();
                        if (track == null)
                        {
                            break;
                        }
                    }
                    catch (UnsupportedTrackException)
                    {
                        // eat unsupported track exception below:
                        // if the track is not a supported type then move to next track
                    }
                    // jump out of the try/catch to yield otherwise compiler complains
                    // no yields in try/catch blocks
                    if (track != null)
                    {
                        yield return track;
                    }
                }
            }
            // Reached only when the loop has broken out, meaning the consumer enumerated every
            // track.
            _haveAlreadyReadTracks = true;
        }

        // NOTE: There is an assumption that all tracks are read before reading playlists
        // and the memory storage needs this behavior
        public IEnumerable<IMusicPlaylist> ReadPlaylists(IIdResolver<IntegerTrackLocalId, IMusicTrack> idResolver)
        {
            // Both conditions give the same exception, so a caller cannot tell "tracks not
            // finished" from "playlists already read".
            if (!_haveAlreadyReadTracks || _haveAlreadyReadPlaylists)
            {
                throw new InvalidOperationException();
            }

            if (MoveToPlaylists())
            {
                while (true)
                {
                    IMusicPlaylist playlist = null;
                    try
                    {
                        playlist = ReadPlaylist(idResolver);
                    }
                    catch (XmlException ex)
                    {
                        // An XML or IO failure is logged and swallowed. The playlist stays null,
                        // so the break below ends the sequence at that point.
                        LogManager.FENRETOLogger.WriteExceptionToLog(ex, LogConstants.LOG_ID_GENERAL_ERROR);
                    }
                    catch (IOException ioe)
                    {
                        LogManager.FENRETOLogger.WriteExceptionToLog(ioe, LogConstants.LOG_ID_GENERAL_ERROR);
                    }
                    catch (Exception ex)
                    {
                        // Any other failure is logged and rethrown, surfacing from the consumer's
                        // MoveNext.
                        LogManager.FENRETOLogger.WriteExceptionToLog(ex, LogConstants.LOG_ID_UNHANDLED_EXCEPTION);
                        throw;
                    }

                    // jump out of the try/catch to yield otherwise compiler complains
                    // no yields in try/catch blocks
                    if (playlist == null)
                    {
                        break;
                    }
                    yield return playlist;
                }
            }
            _haveAlreadyReadPlaylists = true;
        }

        /// <summary>
        /// Entries are appended as tracks are read, so this belongs after ReadTracks has been fully
        /// enumerated. It does nothing when the stored art info was already current.
        /// </summary>
        public void UpgradeArtSettingsFile()
        {
            if (_albumArtInfoWriter != null)
            {
                _albumArtInfoWriter.Save();
            }
        }

        #region Read Track
        /// <summary>
        /// On the first call the reader sits on the Tracks dict at depth 2. On later calls it sits
        /// on the depth-3 key of the next track, left there by MoveToNextElementAtDepth. Each track
        /// is a key, which is its id, followed by a sibling dict of properties at depth 3.
        /// </summary>
        private MusicTrack ReadTrack()
        {
            MusicTrack track = null;

            // since we only go to the outer dictionary once, we need to check 
            // for it to be there on each read
            if (IsElement(Dict, 2))
            {
                // First call only: step inside the Tracks dict onto its first track key.
                _xmlReader.ReadToDescendant(Key);
            }

            if (IsElement(Key, 3))
            {
                // Every failure in this block, including the UnsupportedTrackException thrown
                // inside it, is caught below and re-wrapped after repositioning. The next call
                // therefore always starts at the following track.
                try
                {
                    // Since the outer dict is actually the Tracks dict we need to look for
                    // the secondary track dict for the value pairs for the track properties
                    if (_xmlReader.ReadToNextSibling(Dict))
                    {
                        track = new MusicTrack();

                        // Loop through the track's properties and set each known property
                        if (_xmlReader.ReadToDescendant(Key))
                        {
                            // The loop body is empty because ReadNextTrackProperty does all the
                            // work. It returns false once the track dict has no further key.
                            do
                            {
                            } while (ReadNextTrackProperty(track));
                        }

                        // A track without a file path is rejected unless its type is Unknown,
                        // which SetTrackType assigns to remote tracks.
                        if (track.FilePath == null && track.TrackType != TrackType.Unknown)
                        {
                            // we can only deal with local tracks
                            throw new UnsupportedTrackException(
                                new Exception("Track Location not set"));
                        }

                        // copy album art if necessary
                        AlbumArtInfo trackArtInfo;
                        // Art is attached only to tracks that are not remote and have a stored
                        // record under their persistent id.
                        if (track.TrackType != TrackType.Unknown && _artInfo.TryGetValue(track.Id, out trackArtInfo))
                        {
                            SetAlbumArtInfo(track, trackArtInfo);
                        }

                        // move back to the track dict at depth 3
                        MoveToNextElementAtDepth(Key, 3);
                    }
                }
                catch (Exception ex)
                {
                    // move back to the track dict at depth 3
                    MoveToNextElementAtDepth(Key, 3);

                    // skip this track
                    throw new UnsupportedTrackException(ex);
                }
            }

            // Null here, with no exception, signals the end of the Tracks dict to ReadTracks.
            return track;
        }

        /// <summary>
        /// Builds the art cache path from the trimmed artist and album names, so a track missing
        /// either gets no art copying. When the constructor created a writer, the size is re-read
        /// from disk and the updated record is appended. CopyAlbumArt is the inverse of
        /// ArtEmbedded: embedded art gives false.
        /// </summary>
        private void SetAlbumArtInfo(MusicTrack track, AlbumArtInfo trackArtInfo)
        {
            if (track.Artist == null || track.Album == null)
            {
                // we don't have artist/album so can't look up art
                track.CopyAlbumArt = false;
            }
            else
            {
                track.ArtFilePath = MediaSyncConstantFolders.UserMediaSyncArtCache.Combine<IFilePath>(
                    ITunesHelper.GetArtFileName(track.Artist.Name, track.Album.Name));
                if (_albumArtInfoWriter != null)
                {
                    // We are re-initializing, so we need to recalculate art size
                    long artSize;
                    track.ArtFilePath.TryGetFileSizeInBytes(FileInfoRefreshPolicy.RefreshOnlyUnknown, out artSize);
                    trackArtInfo.ArtSize = artSize;

                    _albumArtInfoWriter.Append(track.Id,
                        trackArtInfo.ArtEmbedded,
                        trackArtInfo.SizeWithHeader,
                        trackArtInfo.ArtSize);
                }

                track.ArtSizeInBytes = trackArtInfo.ArtSize;
                track.CopyAlbumArt = !trackArtInfo.ArtEmbedded;
            }
        }

        /// <summary>
        /// Used to leave a track's properties. From inside the property dict at depth 4,
        /// MoveToDepth(3) lands on the dict's end tag at depth 3. The inner loop then skips
        /// non-element nodes to the next key at depth 3. The result is true only when the reader
        /// ends on the named element at that depth.
        /// </summary>
        private bool MoveToNextElementAtDepth(string elementName, int depth)
        {
            // Move to the next node of the given depth
            if (MoveToNextElementAtDepth(depth))
            {
                // if we have more elements at the same depth, move to one 
                // in the keyName we are looking for
                while (!IsElement(elementName, depth)
                       && (_xmlReader.Depth == depth))
                {
                    if (!_xmlReader.Read())
                    {
                        break;
                    }
                }
            }

            return IsElement(elementName, depth);
        }

        /// <summary>
        /// Returns false when the document ends, or when the reader climbs above the target depth
        /// before an element appears there.
        /// </summary>
        private bool MoveToNextElementAtDepth(int depth)
        {
            // Move to the next node of the given depth
            if (MoveToDepth(depth))
            {
                // if we have more nodes at the same depth, move to the next element
                while (!IsElement()
                    && (_xmlReader.Depth == depth))
                {
                    if (!_xmlReader.Read())
                    {
                        break;
                    }
                }
            }
            return IsElement(depth);
        }

        /// <summary>
        /// Always reads at least one node. It stops at the first node at the target depth. When the
        /// start is at or above the target, it also stops at the first node back at or above the
        /// start depth. Example: starting on a depth-2 node with target 3, an end tag at depth 2
        /// stops it and the result is false.
        /// </summary>
        private bool MoveToDepth(int depth)
        {
            // Move to the next node of the given depth, don't stop on ends
            var initialDepth = _xmlReader.Depth;
            while (_xmlReader.Read())
            {
                if (_xmlReader.Depth == depth ||
                    (initialDepth <= depth && _xmlReader.Depth <= initialDepth))
                {
                    break;
                }
            }

            if (_xmlReader.Depth == depth)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reads the key text and moves past it. MoveToContent then skips whitespace to the value
        /// element. String values are read here. For integer and true values the reader is left on
        /// the element, so the second overload can read or test it. Other value types, such as date
        /// or false, are ignored. The result is false when no further key sibling exists.
        /// </summary>
        private bool ReadNextTrackProperty(MusicTrack track)
        {
            var propertyName = _xmlReader.ReadElementString(Key);
            _xmlReader.MoveToContent();

            if (IsElement(String, 4))
            {
                var value = _xmlReader.ReadElementContentAsString();
                PopulateTrackProperty(track, propertyName, value);
            }
            else if (IsElement(Int, 4))
            {
                PopulateTrackProperty(track, propertyName);
            }
            else if (IsElement(True, 4))
            {
                PopulateTrackProperty(track, propertyName);
            }
            return _xmlReader.ReadToNextSibling(Key);
        }

        private static void PopulateTrackProperty(MusicTrack track, string propertyName, string value)
        {
            switch (propertyName)
            {
                case "Persistent ID":
                    // The value is hex. With NumberStyles.HexNumber, 16 digits with the top bit
                    // set parse as negative, so "FFFFFFFFFFFFFFFF" gives -1. A parse failure
                    // propagates to ReadTrack and makes the track unsupported.
                    var id = Int64.Parse(value, NumberStyles.HexNumber);
                    track.Id = new IntegerTrackId(id);
                    break;
                case "Name":
                    track.Title = value;
                    break;
                case "Artist":
                    // Names are trimmed. Note the differing argument positions: artist and genre
                    // take the name second, while album takes it first.
                    track.Artist = new MusicArtist(null, value.Trim());
                    break;
                case "Album":
                    track.Album = new MusicAlbum(value.Trim(), null);
                    break;
                case "Genre":
                    track.Genre = new MusicGenre(null, value.Trim());
                    break;
                case "Album Artist":
                    track.AlbumArtist = new MusicArtist(null, value.Trim());
                    break;
                case "Location":
                    SetTrackLocation(value, track);
                    break;
                case "Track Type":
                    SetTrackType(value, track);
                    break;
            }
        }

        /// <summary>
        /// Only the exact value "Remote" marks a track Unknown, with a NullPath location and
        /// irretrievable status. Every other value makes it Content.
        /// </summary>
        private static void SetTrackType(string trackType, MusicTrack track)
        {
            if (trackType.Equals(CloudTrackType))
            {
                track.TrackType = TrackType.Unknown;
                track.SetLocation(new NullPath());
                track.LastKnownExistenceStatus = MediaItemStatusExistence.Irretrievable;
            }
            else
            {
                track.TrackType = TrackType.Content;
            }
        }

        /// <summary>
        /// Accepts only absolute, well-formed file URIs whose host is "localhost". Anything else
        /// throws UnsupportedTrackException, which ReadTrack re-wraps after repositioning.
        /// </summary>
        private static void SetTrackLocation(string location, MusicTrack track)
        {
            Uri locationUri;
            if (Uri.IsWellFormedUriString(location, UriKind.Absolute))
            {
                locationUri = new Uri(location);
            }
            else
            {
                throw new UnsupportedTrackException(
                    new Exception("Invalid or non-existent location:" + location));
            }

            if (locationUri.IsFile && locationUri.Host.Equals("localhost"))
            {
                // remove the localhost
                var localPath = locationUri.LocalPath;

                // if the localhost text actually occurs more than once in the path then 
                // need to ensure that only the first occurrence is stripped
                var localhostPos = localPath.IndexOf("localhost\\");
                // Example: a local path of \\localhost\C:\Music\a.mp3 loses everything through the
                // first "localhost\", leaving C:\Music\a.mp3. Later occurrences are kept.
                if(localhostPos >= 0)
                    localPath = localPath.Substring(localhostPos + ("localhost\\").Length);
                
                string filePath;
                // A colon anywhere in the remainder is taken as a drive path. Otherwise the path
                // becomes UNC: "server\share\a.mp3" or "\server\share\a.mp3" both become
                // \\server\share\a.mp3.
                if (localPath.IndexOf(":") > -1)
                {
                    // Use a local drive path (c:\..., mapped drive letter)
                    filePath = localPath;
                }
                else
                {
                    // Assume unc path. On Mac and Linux systems we still want a windows style
                    // UNC path or other Windows systems won't be able to connect
                    localPath = localPath.TrimStart('\\');
                    filePath = @"\\" + localPath;
                }

                track.SetLocation(filePath);
                track.TrackType = TrackType.Content;
            }
            else
            {
                throw new UnsupportedTrackException(
                    new Exception("Invalid track path:" + locationUri));
            }
        }

        /// <summary>
        /// Reads the value itself, so the reader must be on the value element. Keys not listed here
        /// leave it there, and ReadNextTrackProperty's sibling move skips past it.
        /// </summary>
        private void PopulateTrackProperty(MusicTrack track, string propertyName)
        {
            switch (propertyName)
            {
                case "Track ID":
                    {
                        // this identifier is unique in the underlying library but not over iPhone and iPod 
                        // libraries too.   
                        var id = _xmlReader.ReadElementContentAsInt();
                        // This local id is what playlist "Track ID" entries refer to, and the
                        // resolver maps it back to the track.
                        track.LocalId = new IntegerTrackLocalId(id);
                        break;
                    }
                case "Size":
                    track.EstimatedSizeInBytes = _xmlReader.ReadElementContentAsLong();
                    break;
                case "Total Time":
                    try
                    {
                        var ms = _xmlReader.ReadElementContentAsInt();
                        // Integer division drops the fraction: 215999 ms gives 215 seconds.
                        track.LengthInSecs = ms/1000;
                    }
                    catch (Exception exception)
                    {
                        LogManager.FENRETOLogger.WriteExceptionToLog(exception,
                            LogConstants.LOG_ID_UNHANDLED_EXCEPTION);
                        // Rethrown to ReadTrack, which turns it into an UnsupportedTrackException,
                        // so a malformed duration skips the whole track.
                        throw;
                    }
                    break;
                case "Rating":
                    var rating = _xmlReader.ReadElementContentAsInt();
                    track.Rating = rating;
                    break;
                case "Play Count":
                    var playCount = _xmlReader.ReadElementContentAsInt();
                    track.PlayCount = playCount;
                    break;
                case "Track Number":
                    var trackNumber = _xmlReader.ReadElementContentAsInt();
                    track.TrackNumber = trackNumber;
                    break;
                case "Track Count":
                    var trackCount = _xmlReader.ReadElementContentAsInt();
                    track.TrackCount = trackCount;
                    break;
                case "Disc Number":
                    var discNumber = _xmlReader.ReadElementContentAsInt();
                    track.DiscNumber = discNumber;
                    break;
                case "Disc Count":
                    var discCount = _xmlReader.ReadElementContentAsInt();
                    track.DiscCount = discCount;
                    break;
                case "Compilation":
                    // Tests the element name without reading it: a true element sets the flag, and
                    // an integer value under this key leaves it false.
                    track.IsPartOfCompilation = IsElement(True, 4);
                    break;
            }
        }
        #endregion

        #region Read Playlist
        /// <summary>
        /// On the first call the reader sits on the Playlists array at depth 2. Each playlist is a
        /// dict at depth 3. The result is null, ending ReadPlaylists, when the reader is not on
        /// such a dict, the dict is empty, or it has no key.
        /// </summary>
        private IMusicPlaylist ReadPlaylist(IIdResolver<IntegerTrackLocalId, IMusicTrack> idResolver)
        {
            XmlPlaylist playlist = null;

            // since we only go to the outer dictionary (Playlists dictionary ) once, we need to check 
            // for it to be there on each read
            if (IsElement(Array, 2))
            {
                _xmlReader.ReadToDescendant(Dict);
            }

            // see if depth 3 is a dict then descend read to the first key
            if (IsElement(Dict, 3))
            {
                // An empty dict element ends the sequence, even if further dicts follow it.
                if (_xmlReader.IsEmptyElement)
                {
                    //no playlist remaining
                    return null;
                }

                if (_xmlReader.ReadToDescendant(Key))
                {
                    playlist = new XmlPlaylist();

                    // Loop through the playlist's properties and set each known property
                    do
                    {
                    } while (ReadNextPlaylistProperty(playlist));

                    // skip the track ID array etc.
                    MoveToNextElementAtDepth(3);
                }
            }

            if (playlist != null)
            {
                // Converts local track ids to persistent ids through tracks already loaded, which
                // is why ReadPlaylists requires all tracks to have been read first.
                playlist.ResolveIds(idResolver);
            }

            return playlist;
        }

        /// <summary>
        /// Handles two levels. Playlist properties are key/value pairs at depth 4. Track entries
        /// are keys at depth 6, inside dicts at depth 5 within the "Playlist Items" array. The
        /// result is true while there is more of this playlist to read.
        /// </summary>
        private bool ReadNextPlaylistProperty(XmlPlaylist playlist)
        {
            var more = false;

            if (IsElement(Key, 4))
            {
                var propertyName = _xmlReader.ReadElementString(Key);
                _xmlReader.MoveToContent();

                if (IsElement(String, 4) && propertyName == "Name")
                {
                    var value = _xmlReader.ReadElementContentAsString();
                    playlist.Name = value;

                    // since there are many key/value pairs to read, move to next node
                    more = _xmlReader.ReadToNextSibling(Key);
                }
                else if (IsElement(String, 4) && propertyName == "Playlist Persistent ID")
                {
                    var value = _xmlReader.ReadElementContentAsString();
                    var id = Int64.Parse(value, NumberStyles.HexNumber);
                    playlist.Id = new IntegerPlaylistId(id);

                    // since there are many key/value pairs to read, move to next node
                    more = _xmlReader.ReadToNextSibling(Key);
                }
                else if (IsElement(Array, 4) && propertyName == "Playlist Items")
                {
                    // read in the track IDs contained in the playlist
                    _xmlReader.ReadToDescendant(Key);
                }
                else if ((IsElement(True, 4) && propertyName == "Master") ||
                    (IsElement(True, 4) && propertyName == "Movies") ||
                    (IsElement(True, 4) && propertyName == "TV Shows"))
                {
                    // Built-in lists are read-only and flagged as all-items providers.
                    playlist.IsEditable = false;
                    playlist.IsAllItemsProvider = true;
                    more = _xmlReader.ReadToNextSibling(Key);
                }
                else if (propertyName == "Smart Criteria")
                {
                    playlist.IsEditable = false;
                    var criteriaValue = _xmlReader.ReadElementContentAsString();
                    // ReadElementContentAsString returns the text unchanged, so any difference in
                    // whitespace fails the comparison.
                    if (criteriaValue.Equals(SignatureForMusicVideoBytes))
                        // Smart playlists that include "All" items do not have the "Master=true" property in iTunes>=12  We need to include this list in the database and let the 
                        // compositor deal with the headers
                        playlist.IsAllItemsProvider = true;
                    more = _xmlReader.ReadToNextSibling(Key);
                }
                else if (propertyName == "Genius Track ID")
                {
                    // Only the key's presence matters. Its value is skipped by the sibling move.
                    playlist.IsEditable = false;
                    // still more playlists to read, move to the next node now
                    more = _xmlReader.ReadToNextSibling(Key);
                }
                else if (propertyName == "Distinguished Kind")
                {
                    var distinguishedKind = _xmlReader.ReadElementContentAsInt();

                    switch (distinguishedKind)
                    {
                        //Podcasts Not editable
                        case PodcastsDistinguishedKind:
                            playlist.IsEditable = false;
                            break;

                            // iTunes>=12 don't include the boolean values that identify the All- item playlist (from iTunes 10). 
                            // Instead there is a new property called "Distinguished Kind" to determine the list type. Music=4
                            // We don't currently add Movies, TV Shows here but if we did we need to add them 
                        case MusicDistinguishedKind:
                            // Also makes IsVirtual true and gives the playlist the fixed match
                            // signature below.
                            playlist.IsAllMediaList = true;
                            playlist.IsEditable = false;
                            break;
                    }

                    // still more playlists to read, move to the next node now
                    more = _xmlReader.ReadToNextSibling(Key);
                }
                else
                {
                    // still more playlists to read, move to the next node now
                    more = _xmlReader.ReadToNextSibling(Key);
                }
            }

            // a playlist can have multiple tracks, so the Track Id element 
            // needs to be enclosed in this check separately.
            if (IsElement(Key, 6))
            {
                var propertyName = _xmlReader.ReadElementContentAsString();
                _xmlReader.MoveToContent();

                // Other keys inside an item dict are ignored. Only integer "Track ID" values are
                // collected.
                if (propertyName == "Track ID" && IsElement(Int, 6))
                {
                    // Get the track id for this track
                    var id = _xmlReader.ReadElementContentAsInt();
                    _xmlReader.MoveToContent();
                    playlist.AddTrackId(new IntegerTrackLocalId(id));
                }

                // Advance to the next item dict in the array, then onto its first key at depth 6.
                if ((MoveToNextElementAtDepth(5)) && IsElement(Dict, 5))
                {
                    more = MoveToNextElementAtDepth(Key, 6);
                }
            }

            return more;
        }
        #endregion

        #region Read Library ID
        /// <summary>
        /// Scans from the current position. Each depth-2 key's text is read, which moves past it.
        /// On the id key, MoveToNextElement skips to the value element, whose hex text is parsed.
        /// If the document ends first, it throws InvalidOperationException.
        /// </summary>
        private IntegerLibraryId ReadLibraryId()
        {
            do
            {
                if (IsElement(Key, 2))
                {
                    var key = _xmlReader.ReadElementContentAsString();
                    if (key == LibraryId)
                    {
                        //ok to read value
                        MoveToNextElement();
                        key = _xmlReader.ReadElementContentAsString();
                        var id = Int64.Parse(key, NumberStyles.HexNumber);
                        return new IntegerLibraryId(id);
                    }
                }
            } while (_xmlReader.Read());

            throw new InvalidOperationException();
        }
        #endregion

        #region Utility
        private bool MoveToTracks()
        {
            return MoveToElementFollowingKey(Tracks, 2);
        }

        private bool MoveToPlaylists()
        {
            return MoveToElementFollowingKey(Playlists, 2);
        }

        /// <summary>
        /// After a depth-level key with the wanted text, the next element is examined. If it sits
        /// at the same depth, the reader stops on it and the result is true. Otherwise the match is
        /// forgotten and scanning continues. Example: a key with text "Tracks" followed by a dict
        /// at depth 2 stops on that dict. The result is false at document end.
        /// </summary>
        private bool MoveToElementFollowingKey(string keyName, int depth)
        {
            var ok = false;
            var foundKeyValue = false;
            do
            {
                if (IsElement(Key, depth))
                {
                    var valueKeyName = _xmlReader.ReadElementContentAsString();
                    if (valueKeyName == keyName)
                    {
                        foundKeyValue = true;
                    }
                }
                else if (foundKeyValue && IsElement())
                {
                    foundKeyValue = false;
                    if (IsElement(depth))
                    {
                        ok = true;
                        break;
                    }
                }
            } while (_xmlReader.Read());
            return ok;
        }

        private bool IsElement()
        {
            if (_xmlReader.NodeType == XmlNodeType.Element)
            {
                return true;
            }
            return false;
        }

        private bool IsElement(int depth)
        {
            if ((_xmlReader.Depth == depth) && IsElement())
            {
                return true;
            }
            return false;
        }

        private bool IsElement(string name, int depth)
        {
            if (IsElement(depth) && (_xmlReader.LocalName == name))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// IsStartElement moves to content first, so this stops on the current or next start tag.
        /// If none remains it returns quietly at end of document.
        /// </summary>
        private void MoveToNextElement()
        {
            do
            {
                if (_xmlReader.IsStartElement())
                {
                    return;
                }
            } while (_xmlReader.Read());
        }
        #endregion
        #region Support
        /// <summary>
        /// An in-memory playlist filled while parsing. It holds local track ids until ResolveIds
        /// turns them into persistent ids. Name, id, flags, count and resolved ids are served,
        /// while the item, location, file-type and indexer members throw InvalidOperationException.
        /// </summary>
        private class XmlPlaylist : IMusicPlaylist
        {
            private readonly List<IntegerTrackLocalId> _tracks;
            private IntegerPlaylistId _id;
            private bool _isAllTracks;
            private List<IntegerTrackId> _resolvedTracks;

            public XmlPlaylist()
            {
                Name = string.Empty;
                _tracks = new List<IntegerTrackLocalId>();
                // Editable by default. ReadNextPlaylistProperty clears it for built-in, smart,
                // Genius, podcast and music lists.
                IsEditable = true;
            }

            public bool IsAllItemsProvider
            {
                get { return _isAllTracks; }
                set { _isAllTracks = value; }
            }

            public int Count { get { return _tracks.Count; } }

            public IntegerPlaylistId Id
            {
                // Returns the value given to the internal setter, read back through the explicit
                // interface member. It is null when the playlist had no persistent id key.
                get { return (IntegerPlaylistId)((IMediaItem) this).Id; }
                internal set { _id = value; }
            }

            public IList<IntegerTrackId> TrackIds
            {
                get
                {
                    // Throws until ResolveIds has run. ReadPlaylist runs it before returning any
                    // playlist.
                    if (_resolvedTracks == null)
                    {
                        throw new InvalidOperationException();
                    }
                    return _resolvedTracks;
                }
            }

            public bool IsEditable
            {
                get; set;
            }


            public bool IsSupported
            {
                get
                {
                    throw new InvalidOperationException();
                }
                set
                {
                    throw new InvalidOperationException();
                }
            }

            public IEnumerable<IMusicTrack> Items
            {
                get
                {
                    throw new InvalidOperationException();
                }
            }


            public void AddTrackId(IntegerTrackLocalId trackId)
            {
                // Adding after resolution throws, since the resolved list would no longer match
                // the local ids.
                if (_resolvedTracks != null)
                {
                    throw new InvalidOperationException();
                }
                _tracks.Add(trackId);
            }

            /// <summary>
            /// Keeps order and duplicates, and drops ids the resolver cannot map. Example: local
            /// ids 5, 7, 9 where only 5 and 9 resolve give two persistent ids, in that order. A
            /// resolved track without a persistent id throws.
            /// </summary>
            public void ResolveIds(IIdResolver<IntegerTrackLocalId, IMusicTrack> idResolver)
            {
                var resolvedTracks = new List<IntegerTrackId>(_tracks.Count);
                foreach (var localTrackIdToResolve in _tracks)
                {
                    IMusicTrack resolvedTrack;
                    if (idResolver.TryResolve(localTrackIdToResolve, out resolvedTrack))
                    {
                        if (resolvedTrack.Id == null)
                        {
                            throw new InvalidOperationException();
                        }
                        resolvedTracks.Add(resolvedTrack.Id);
                    }
                }
                _resolvedTracks = resolvedTracks;
            }

            public IEnumerable<T> GetMediaItems<T>() where T : class, IMediaItem
            {
                throw new InvalidOperationException();
            }

            public IEnumerable<IDiscreteMediaItem> GetLeafMediaItems()
            {
                throw new InvalidOperationException();
            }

            public IEnumerable<string> FileTypes
            {
                get { throw new InvalidOperationException(); }
            }

            public string FilterText
            {
                get { return Name; }
            }

            IMediaItem IMediaItemProvider.this[IMediaRef mediaItemId]
            {
                get { throw new InvalidOperationException(); }
            }

            public IMusicTrack this[IMediaRef mediaItemId]
            {
                get { throw new InvalidOperationException(); }
            }

            IMediaRef IMediaItem.Id
            {
                get { return _id; }
            }

            public Torrora.Common.Filesystem.StreamBuilders.ILocation Location
            {
                get { throw new InvalidOperationException(); }
            }

            public string Name { get; set; }

            public bool IsAllMediaList { get; set; }

            // The later playlist members, as the library's playlist builder answers them.
            public bool IsVirtual { get { return IsAllMediaList; } }
            public IList<IMusicTrack> Tracks { get { throw new InvalidOperationException(); } }
            public DateTime LastModified { get; set; }
            /// <summary>
            /// The all-media list always gets the same signature. Other playlists match on their
            /// lower-cased name, so "Road Trip" and "road trip" match.
            /// </summary>
            public IMatchSignature MatchSignature { get { return new PlaylistMatchSignature(IsAllMediaList ? "AllMusicPlaylist" : Name.ToLowerInvariant()); } }
            /// <summary>
            /// A reference that is not an IntegerTrackId becomes null and is not found. Like
            /// TrackIds, this throws before ResolveIds has run.
            /// </summary>
            public bool ContainsKey(IMediaRef mediaItemId) { return TrackIds.Contains(mediaItemId as IntegerTrackId); }
        }
        #endregion
    }
}
