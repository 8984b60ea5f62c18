// Stand-in for the iTunes COM host program (iTunesLib). The running iTunes is a library kept in an XML file named by
// the setting "iTunes.Library" (appSettings key, or the ITUNES_LIBRARY environment variable):
//   <iTunes version="10.5.0.142">
//     <track id="7" persistentId="00000000000000A1" name=".." artist=".." album=".." genre=".." duration="200"
//            size="4000000" kind="File" video="None" location="C:\Music\a.mp3" artwork="C:\Art\a.jpg" />
//     <playlist id="9" name="Road"><item track="7" /></playlist>
//   </iTunes>
// Without that file iTunes is not there: creating the application fails as an unregistered COM class does.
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
    }

    public interface IITPlaylist
    {
        string Name { get; }
        int playlistID { get; }
        IITTrackCollection Tracks { get; }
    }

    public interface IITLibraryPlaylist : IITPlaylist
    {
    }

    public interface IITPlaylistCollection : IEnumerable
    {
        int Count { get; }
    }

    public interface IITSource
    {
        IITPlaylistCollection Playlists { get; }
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
    }

    public interface iTunesApp : IiTunes
    {
    }

    public class iTunesAppClass : iTunesApp, IITSource, IITBrowserWindow
    {
        private readonly string _version;
        private readonly Playlist _library;
        private readonly List<IITPlaylist> _playlists = new List<IITPlaylist>();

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
            XElement root = XDocument.Load(path).Root;
            _version = (string)root.Attribute("version");
            var tracks = root.Elements("track").Select(t => new Track(t)).ToList();
            _library = new Playlist(1, "Library", tracks);
            _playlists.Add(_library);
            foreach (XElement p in root.Elements("playlist"))
            {
                var items = p.Elements("item").Select(i => tracks.First(t => t.TrackDatabaseID == (int)i.Attribute("track")));
                _playlists.Add(new Playlist((int)p.Attribute("id"), (string)p.Attribute("name"), items.ToList()));
            }
        }

        public string Version { get { return _version; } }
        public IITLibraryPlaylist LibraryPlaylist { get { return _library; } }
        public IITSource LibrarySource { get { return this; } }
        public IITBrowserWindow BrowserWindow { get { return this; } }
        public bool Minimized { get; set; }

        IITPlaylistCollection IITSource.Playlists
        {
            get { return new Collection<IITPlaylist>(_playlists); }
        }

        public void GetITObjectPersistentIDs(ref object iObject, out int highID, out int lowID)
        {
            ulong id = ((Track)iObject).PersistentId;
            highID = (int)(id >> 32);
            lowID = (int)(id & 0xFFFFFFFF);
        }

        public object GetITObjectByID(int sourceID, int playlistID, int trackID, int databaseID)
        {
            return _library.Items.FirstOrDefault(t => t.TrackDatabaseID == databaseID);
        }
    }

    internal class Collection<T> : IITPlaylistCollection, IITArtworkCollection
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

    internal sealed class Playlist : Collection<Track>, IITLibraryPlaylist, IITTrackCollection
    {
        public Playlist(int id, string name, List<Track> tracks) : base(tracks)
        {
            playlistID = id;
            Name = name;
        }

        public string Name { get; private set; }
        public int playlistID { get; private set; }
        public IITTrackCollection Tracks { get { return this; } }
        internal new List<Track> Items { get { return base.Items; } }

        public IITTrack get_ItemByPersistentID(int highID, int lowID)
        {
            ulong id = ((ulong)(uint)highID << 32) | (uint)lowID;
            return Items.FirstOrDefault(t => t.PersistentId == id);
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
        public string Name { get { return (string)_data.Attribute("name"); } }
        public string Artist { get { return (string)_data.Attribute("artist"); } }
        public string Album { get { return (string)_data.Attribute("album"); } }
        public string Genre { get { return (string)_data.Attribute("genre"); } }
        public int Duration { get { return (int?)_data.Attribute("duration") ?? 0; } }
        public int Size { get { return (int?)_data.Attribute("size") ?? 0; } }
        public int TrackDatabaseID { get { return (int)_data.Attribute("id"); } }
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
