// Stand-in for the iTunes COM host program (iTunesLib). The running iTunes is a library kept in an XML file named by
// the setting "iTunes.Library" (appSettings key, or the ITUNES_LIBRARY environment variable):
//   <iTunes version="10.5.0.142">
//     <track id="7" persistentId="00000000000000A1" name=".." artist=".." album=".." genre=".." duration="200"
//            size="4000000" kind="File" video="None" location="C:\Music\a.mp3" artwork="C:\Art\a.jpg" />
//     <playlist id="9" name="Road"><item track="7" /></playlist>
//   </iTunes>
// Without that file iTunes is not there: creating the application fails as an unregistered COM class does.
// Play counts, new user playlists and the tracks added to or deleted from playlists are written back to that file
// (playedCount attribute, <playlist user="true">, <item>).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace iTunesLib
{
    public enum ITTrackKind { ITTrackKindUnknown, ITTrackKindFile, ITTrackKindCD, ITTrackKindURL, ITTrackKindDevice, ITTrackKindSharedLibrary }

    public enum ITVideoKind { ITVideoKindNone, ITVideoKindMovie, ITVideoKindMusicVideo, ITVideoKindTVShow }

    public enum ITSourceKind { ITSourceKindUnknown, ITSourceKindLibrary }

    public enum ITPlaylistKind { ITPlaylistKindUnknown, ITPlaylistKindLibrary, ITPlaylistKindUser }

    public enum ITArtworkFormat { ITArtworkFormatUnknown, ITArtworkFormatJPEG, ITArtworkFormatPNG, ITArtworkFormatBMP }

    public interface IITArtwork
    {
        ITArtworkFormat Format { get; }
        void SaveArtworkToFile(string filePath);
    }

    public interface IITArtworkCollection : IEnumerable
    {
        int Count { get; }
        IITArtwork this[int index] { get; }
    }

    public interface IITTrack
    {
        string Name { get; }
        string Artist { get; }
        string Album { get; }
        string Genre { get; }
        int Duration { get; }
        int Size { get; }
        int Index { get; }
        int TrackDatabaseID { get; }
        ITTrackKind Kind { get; }
        IITArtworkCollection Artwork { get; }
        int PlayedCount { get; set; }
        /// <summary>Removes the track from the playlist it was taken from (from the library: from every playlist).</summary>
        void Delete();
    }

    public interface IITFileOrCDTrack : IITTrack
    {
        string Location { get; }
        ITVideoKind VideoKind { get; }
    }

    public interface IITTrackCollection : IEnumerable
    {
        int Count { get; }
        IITTrack get_ItemByPersistentID(int highID, int lowID);
        /// <summary>Counts from 1, as iTunes collections do.</summary>
        IITTrack this[int index] { get; }
    }

    public interface IITPlaylist
    {
        string Name { get; set; }
        int playlistID { get; }
        IITTrackCollection Tracks { get; }
        ITPlaylistKind Kind { get; }
    }

    public interface IITLibraryPlaylist : IITPlaylist
    {
        /// <summary>Adds the file to the library as a new track.</summary>
        object AddFile(string filePath);
    }

    public interface IITUserPlaylist : IITPlaylist
    {
        /// <summary>Adds the file to the library (unless it is there) and to the playlist.</summary>
        object AddFile(string filePath);
        object AddTrack(ref object iTrackToAdd);
        void Delete();
        /// <summary>A smart playlist's tracks follow its rules.</summary>
        bool Smart { get; }
    }

    public interface IITPlaylistCollection : IEnumerable
    {
        int Count { get; }
        IITPlaylist get_ItemByPersistentID(int highID, int lowID);
    }

    public interface IITSource
    {
        IITPlaylistCollection Playlists { get; }
        ITSourceKind Kind { get; }
    }

    public interface IITBrowserWindow
    {
        bool Minimized { get; set; }
    }

    public interface IiTunes
    {
        string Version { get; }
        IITLibraryPlaylist LibraryPlaylist { get; }
        IITSource LibrarySource { get; }
        IITBrowserWindow BrowserWindow { get; }
        void GetITObjectPersistentIDs(ref object iObject, out int highID, out int lowID);
        object GetITObjectByID(int sourceID, int playlistID, int trackID, int databaseID);
        IEnumerable Sources { get; }
        /// <summary>Creates an empty user playlist.</summary>
        object CreatePlaylist(string playlistName);
        int get_ITObjectPersistentIDHigh(ref object iObject);
        int get_ITObjectPersistentIDLow(ref object iObject);
    }

    // "new iTunesApp()" creates the application, as the COM class does.
    [ComImport, Guid("6B1D3E6E-61A5-4F37-9C34-2C7E0E4A5D11"), CoClass(typeof(iTunesAppClass))]
    public interface iTunesApp : IiTunes
    {
    }

    public class iTunesAppClass : iTunesApp, IITSource, IITBrowserWindow
    {
        private readonly string _path;
        private readonly XDocument _document;
        private readonly string _version;
        private readonly Playlist _library;
        private readonly List<Playlist> _playlists = new List<Playlist>();

        public iTunesAppClass()
        {
            string path = Environment.GetEnvironmentVariable("ITUNES_LIBRARY");
            if (string.IsNullOrEmpty(path))
            {
                path = ConfigurationManager.AppSettings["iTunes.Library"];
            }
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                throw new COMException("Class not registered", unchecked((int)0x80040154));
            }
            _path = path;
            _document = XDocument.Load(path);
            XElement root = _document.Root;
            _version = (string)root.Attribute("version");
            var tracks = root.Elements("track").Select(t => new Track(t)).ToList();
            _library = new Playlist(this, root, 1, "Library", tracks, ITPlaylistKind.ITPlaylistKindLibrary);
            tracks.ForEach(t => t.Library = _library);
            _playlists.Add(_library);
            foreach (XElement p in root.Elements("playlist"))
            {
                var items = p.Elements("item").Select(i => tracks.First(t => t.TrackDatabaseID == (int)i.Attribute("track")));
                _playlists.Add(new Playlist(this, p, (int)p.Attribute("id"), (string)p.Attribute("name"), items.ToList(),
                    ITPlaylistKind.ITPlaylistKindUser));
            }
        }

        public string Version { get { return _version; } }
        public IITLibraryPlaylist LibraryPlaylist { get { return _library; } }
        public IITSource LibrarySource { get { return this; } }
        public IITBrowserWindow BrowserWindow { get { return this; } }
        /// <summary>
        /// Setting this only stores the flag in this stub. iTunes minimizes or restores its browser
        /// window.
        /// </summary>
        public bool Minimized { get; set; }
        public ITSourceKind Kind { get { return ITSourceKind.ITSourceKindLibrary; } }
        public IEnumerable Sources { get { return new IITSource[] { this }; } }

        IITPlaylistCollection IITSource.Playlists
        {
            get { return new PlaylistCollection(_playlists); }
        }

        public void GetITObjectPersistentIDs(ref object iObject, out int highID, out int lowID)
        {
            ulong id = PersistentIdOf(iObject);
            highID = (int)(id >> 32);
            lowID = (int)(id & 0xFFFFFFFF);
        }

        public int get_ITObjectPersistentIDHigh(ref object iObject)
        {
            return (int)(PersistentIdOf(iObject) >> 32);
        }

        public int get_ITObjectPersistentIDLow(ref object iObject)
        {
            return (int)(PersistentIdOf(iObject) & 0xFFFFFFFF);
        }

        public object GetITObjectByID(int sourceID, int playlistID, int trackID, int databaseID)
        {
            // Only databaseID is used in this stub: the source, playlist and track IDs are
            // ignored, and the result is always a library track or null. iTunes instead resolves
            // the object from all four IDs and can also return a source or a playlist.
            return _library.Items.FirstOrDefault(t => t.TrackDatabaseID == databaseID);
        }

        public object CreatePlaylist(string playlistName)
        {
            int id = _playlists.Max(p => p.playlistID) + 1;
            var element = new XElement("playlist", new XAttribute("id", id), new XAttribute("name", playlistName),
                new XAttribute("persistentId", NewPersistentId().ToString("X16", CultureInfo.InvariantCulture)));
            _document.Root.Add(element);
            var playlist = new Playlist(this, element, id, playlistName, new List<Track>(), ITPlaylistKind.ITPlaylistKindUser);
            _playlists.Add(playlist);
            Save();
            return playlist;
        }

        internal void Save()
        {
            _document.Save(_path);
        }

        internal static Track TrackOf(object item)
        {
            var entry = item as TrackEntry;
            return entry != null ? entry.Track : (Track)item;
        }

        private static ulong PersistentIdOf(object item)
        {
            var playlist = item as Playlist;
            return playlist != null ? playlist.PersistentId : TrackOf(item).PersistentId;
        }

        private ulong NewPersistentId()
        {
            return _library.Items.Select(t => t.PersistentId).Concat(_playlists.Select(p => p.PersistentId))
                .DefaultIfEmpty(0UL).Max() + 1;
        }

        /// <summary>The library's track of the file, added when the library has none.</summary>
        internal Track AddFile(string filePath)
        {
            Track track = _library.Items.FirstOrDefault(t => string.Equals(t.Location, filePath, StringComparison.OrdinalIgnoreCase));
            if (track == null)
            {
                int id = _library.Items.Select(t => t.TrackDatabaseID).DefaultIfEmpty(0).Max() + 1;
                var element = new XElement("track", new XAttribute("id", id),
                    new XAttribute("persistentId", NewPersistentId().ToString("X16", CultureInfo.InvariantCulture)),
                    new XAttribute("name", Path.GetFileNameWithoutExtension(filePath)), new XAttribute("kind", "File"),
                    new XAttribute("location", filePath));
                _document.Root.Add(element);
                track = new Track(element) { Library = _library };
                _library.Items.Add(track);
                Save();
            }
            return track;
        }

        internal void DeleteTrack(Track track)
        {
            foreach (Playlist playlist in _playlists)
            {
                playlist.RemoveItem(track);
            }
            track.Element.Remove();
            Save();
        }

        internal void DeletePlaylist(Playlist playlist)
        {
            _playlists.Remove(playlist);
            playlist.Element.Remove();
            Save();
        }
    }

    internal class Collection<T> : IITArtworkCollection
    {
        protected readonly List<T> Items;

        public Collection(List<T> items)
        {
            Items = items;
        }

        public int Count { get { return Items.Count; } }

        /// <summary>iTunes collections count from 1; there is no item past the end.</summary>
        public IITArtwork this[int index]
        {
            get { return index >= 1 && index <= Items.Count ? (IITArtwork)Items[index - 1] : null; }
        }

        public IEnumerator GetEnumerator()
        {
            return Items.GetEnumerator();
        }
    }

    internal sealed class PlaylistCollection : Collection<Playlist>, IITPlaylistCollection
    {
        public PlaylistCollection(List<Playlist> playlists) : base(playlists)
        {
        }

        public IITPlaylist get_ItemByPersistentID(int highID, int lowID)
        {
            ulong id = ((ulong)(uint)highID << 32) | (uint)lowID;
            return Items.FirstOrDefault(p => p.PersistentId == id);
        }
    }

    internal sealed class Playlist : IITLibraryPlaylist, IITUserPlaylist
    {
        private readonly iTunesAppClass _app;

        public Playlist(iTunesAppClass app, XElement element, int id, string name, List<Track> tracks, ITPlaylistKind kind)
        {
            _app = app;
            Element = element;
            playlistID = id;
            _name = name;
            Items = tracks;
            Kind = kind;
            var persistentId = (string)element.Attribute("persistentId");
            PersistentId = persistentId != null
                ? ulong.Parse(persistentId, NumberStyles.HexNumber, CultureInfo.InvariantCulture) : (ulong)id;
        }

        internal XElement Element { get; private set; }
        internal List<Track> Items { get; private set; }
        internal ulong PersistentId { get; private set; }
        private string _name;

        public string Name
        {
            get { return _name; }
            set { _name = value; Element.SetAttributeValue("name", value); if (Kind != ITPlaylistKind.ITPlaylistKindLibrary) _app.Save(); }
        }

        public bool Smart { get { return (bool?)Element.Attribute("smart") ?? false; } }
        public int playlistID { get; private set; }
        public ITPlaylistKind Kind { get; private set; }
        public IITTrackCollection Tracks { get { return new TrackCollection(this); } }

        public object AddFile(string filePath)
        {
            Track track = _app.AddFile(filePath);
            if (Kind == ITPlaylistKind.ITPlaylistKindUser)
            {
                AddItem(track);
            }
            // In this stub the track entry itself is returned. iTunes returns an operation status
            // whose Tracks collection holds the added tracks once adding has finished.
            return new TrackEntry(this, track);
        }

        public object AddTrack(ref object iTrackToAdd)
        {
            Track track = iTunesAppClass.TrackOf(iTrackToAdd);
            AddItem(track);
            return new TrackEntry(this, track);
        }

        public void Delete()
        {
            _app.DeletePlaylist(this);
        }

        /// <summary>A track leaves a user playlist; leaving the library it leaves every playlist.</summary>
        internal void Remove(Track track)
        {
            if (Kind == ITPlaylistKind.ITPlaylistKindLibrary)
            {
                _app.DeleteTrack(track);
            }
            else
            {
                RemoveItem(track);
                _app.Save();
            }
        }

        internal void RemoveItem(Track track)
        {
            if (Kind == ITPlaylistKind.ITPlaylistKindLibrary)
            {
                Items.Remove(track);
                return;
            }
            Items.Remove(track);
            XElement item = Element.Elements("item").FirstOrDefault(i => (int)i.Attribute("track") == track.TrackDatabaseID);
            if (item != null)
            {
                item.Remove();
            }
        }

        internal void Save()
        {
            _app.Save();
        }

        private void AddItem(Track track)
        {
            Items.Add(track);
            Element.Add(new XElement("item", new XAttribute("track", track.TrackDatabaseID)));
            _app.Save();
        }
    }

    internal sealed class TrackCollection : IITTrackCollection
    {
        private readonly Playlist _playlist;

        public TrackCollection(Playlist playlist)
        {
            _playlist = playlist;
        }

        public int Count { get { return _playlist.Items.Count; } }

        public IITTrack this[int index]
        {
            get { return index >= 1 && index <= Count ? new TrackEntry(_playlist, _playlist.Items[index - 1]) : null; }
        }

        public IITTrack get_ItemByPersistentID(int highID, int lowID)
        {
            ulong id = ((ulong)(uint)highID << 32) | (uint)lowID;
            Track track = _playlist.Items.FirstOrDefault(t => t.PersistentId == id);
            return track != null ? new TrackEntry(_playlist, track) : null;
        }

        public IEnumerator GetEnumerator()
        {
            return _playlist.Items.Select(t => new TrackEntry(_playlist, t)).ToList().GetEnumerator();
        }
    }

    /// <summary>A track as a playlist holds it: deleting it removes it from that playlist.</summary>
    internal sealed class TrackEntry : IITFileOrCDTrack
    {
        private readonly Playlist _playlist;

        public TrackEntry(Playlist playlist, Track track)
        {
            _playlist = playlist;
            Track = track;
        }

        internal Track Track { get; private set; }
        public string Name { get { return Track.Name; } }
        public string Artist { get { return Track.Artist; } }
        public string Album { get { return Track.Album; } }
        public string Genre { get { return Track.Genre; } }
        public int Duration { get { return Track.Duration; } }
        public int Size { get { return Track.Size; } }
        public int Index { get { return Track.Index; } }
        public int TrackDatabaseID { get { return Track.TrackDatabaseID; } }
        public ITTrackKind Kind { get { return Track.Kind; } }
        public IITArtworkCollection Artwork { get { return Track.Artwork; } }
        public string Location { get { return Track.Location; } }
        public ITVideoKind VideoKind { get { return Track.VideoKind; } }

        public int PlayedCount
        {
            get { return Track.PlayedCount; }
            set { Track.PlayedCount = value; }
        }

        public void Delete()
        {
            _playlist.Remove(Track);
        }
    }

    internal sealed class Track : IITFileOrCDTrack, IITArtwork
    {
        private readonly XElement _data;
        private readonly string _artwork;

        public Track(XElement data)
        {
            _data = data;
            _artwork = (string)data.Attribute("artwork");
            PersistentId = ulong.Parse((string)data.Attribute("persistentId"), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        }

        public ulong PersistentId { get; private set; }
        internal XElement Element { get { return _data; } }
        internal Playlist Library { get; set; }

        public int PlayedCount
        {
            get { return (int?)_data.Attribute("playedCount") ?? 0; }
            set { _data.SetAttributeValue("playedCount", value); Library.Save(); }
        }

        public void Delete()
        {
            Library.Remove(this);
        }

        public string Name { get { return (string)_data.Attribute("name"); } }
        public string Artist { get { return (string)_data.Attribute("artist"); } }
        public string Album { get { return (string)_data.Attribute("album"); } }
        public string Genre { get { return (string)_data.Attribute("genre"); } }
        public int Duration { get { return (int?)_data.Attribute("duration") ?? 0; } }
        public int Size { get { return (int?)_data.Attribute("size") ?? 0; } }
        public int TrackDatabaseID { get { return (int)_data.Attribute("id"); } }
        /// <summary>
        /// This stub gives the database ID. In iTunes, Index is the track's 1-based position in the
        /// playlist it was taken from.
        /// </summary>
        public int Index { get { return TrackDatabaseID; } }
        public string Location { get { return (string)_data.Attribute("location"); } }

        public ITTrackKind Kind
        {
            get { return (ITTrackKind)Enum.Parse(typeof(ITTrackKind), "ITTrackKind" + ((string)_data.Attribute("kind") ?? "File")); }
        }

        public ITVideoKind VideoKind
        {
            get { return (ITVideoKind)Enum.Parse(typeof(ITVideoKind), "ITVideoKind" + ((string)_data.Attribute("video") ?? "None")); }
        }

        /// <summary>A track's one artwork is the picture file its entry names.</summary>
        public IITArtworkCollection Artwork
        {
            get { return new Collection<Track>(_artwork == null ? new List<Track>() : new List<Track> { this }); }
        }

        public ITArtworkFormat Format
        {
            get
            {
                switch (Path.GetExtension(_artwork).ToLowerInvariant())
                {
                    case ".jpg": case ".jpeg": return ITArtworkFormat.ITArtworkFormatJPEG;
                    case ".png": return ITArtworkFormat.ITArtworkFormatPNG;
                    case ".bmp": return ITArtworkFormat.ITArtworkFormatBMP;
                    default: return ITArtworkFormat.ITArtworkFormatUnknown;
                }
            }
        }

        public void SaveArtworkToFile(string filePath)
        {
            File.Copy(_artwork, filePath, true);
        }
    }
}
