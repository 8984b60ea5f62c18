// Stand-in for the Windows Media Player COM host program (WMPLib). The player's library is kept in an XML file named
// by the setting "WindowsMediaPlayer.Library" (appSettings key, or the WMP_LIBRARY environment variable):
//   <library version="12.0.7601.17514">
//     <media name="Song" sourceURL="C:\Music\a.mp3" duration="215">
//       <attribute name="MediaType" value="audio" /> <attribute name="TrackingID" value="{...}" /> ...
//     </media>
//     <playlist name="Road" sourceURL="C:\Music\Playlists\Road.wpl">
//       <attribute name="PlaylistType" value="Static" /> ... <item sourceURL="C:\Music\a.mp3" />
//     </playlist>
//   </library>
// A playlist is also a library item of media type "playlist", whose Title is its name. Without that file the player
// is not installed: creating it fails as an unregistered COM class does. Media added, item info set (a playlist's
// Title renames it) and playlists made, filled, cleared or removed are written back to that file.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace WMPLib
{
    /// <summary>
    /// WindowsMediaPlayerClass reads the library file once, at construction, into Media and
    /// Playlist objects; each playlist also joins the media list through its Info item. The player
    /// then serves as its own media collection and playlist collection. Media objects hold the
    /// player as Owner, and a Playlist reaches it through its Info item. Both edit their own XML
    /// element and call Save, so changes reach the file as soon as they are made. Attribute atoms
    /// are numbered in one static list shared by all players and guarded by a lock.
    /// </summary>
    public delegate void _WMPOCXEvents_MediaCollectionChangeEventHandler();

    public delegate void _WMPOCXEvents_PlaylistCollectionChangeEventHandler();

    public delegate void _WMPOCXEvents_PlaylistChangeEventHandler(object Item, WMPPlaylistChangeEventType change);

    public delegate void _WMPOCXEvents_MediaChangeEventHandler(object Item);

    public enum WMPPlaylistChangeEventType { wmplcUnknown, wmplcClear, wmplcInfoChange, wmplcMove, wmplcDelete, wmplcInsert, wmplcAppend }

    public interface IWMPMedia
    {
        string name { get; }
        string sourceURL { get; }
        double duration { get; }
        string getItemInfo(string bstrItemName);
        string getItemInfoByAtom(int lAtom);
        bool get_isIdentical(IWMPMedia pIWMPMedia);
        void setItemInfo(string bstrItemName, string bstrVal);
    }

    public interface IWMPPlaylist
    {
        string name { get; }
        int count { get; }
        IWMPMedia this[int lIndex] { get; }
        string getItemInfo(string bstrName);
        void setItemInfo(string bstrName, string bstrValue);
        void clear();
        void appendItem(IWMPMedia pIWMPMedia);
    }

    public interface IWMPPlaylistArray
    {
        int count { get; }
        IWMPPlaylist Item(int lIndex);
    }

    public interface IWMPMediaCollection
    {
        int getMediaAtom(string bstrItemName);
        IWMPPlaylist getByAttribute(string bstrAttribName, string bstrAttribVal);
        /// <summary>The library's item of the file, added when the library has none.</summary>
        IWMPMedia add(string bstrURL);
    }

    public interface IWMPPlaylistCollection
    {
        IWMPPlaylistArray getByName(string bstrName);
        IWMPPlaylistArray getAll();
        IWMPPlaylist newPlaylist(string bstrName);
        void remove(IWMPPlaylist pItem);
    }

    // "new WindowsMediaPlayer()" creates the player, as the COM class does.
    [ComImport, Guid("0B7D2E61-3C2F-4A8E-9E4B-5F1C6A7D8E90"), CoClass(typeof(WindowsMediaPlayerClass))]
    public interface WindowsMediaPlayer
    {
        void close();
        string versionInfo { get; }
        IWMPMediaCollection mediaCollection { get; }
        IWMPPlaylistCollection playlistCollection { get; }
        event _WMPOCXEvents_MediaCollectionChangeEventHandler MediaCollectionChange;
        event _WMPOCXEvents_PlaylistCollectionChangeEventHandler PlaylistCollectionChange;
        event _WMPOCXEvents_PlaylistChangeEventHandler PlaylistChange;
        event _WMPOCXEvents_MediaChangeEventHandler MediaChange;
    }

    public class WindowsMediaPlayerClass : WindowsMediaPlayer, IWMPMediaCollection, IWMPPlaylistCollection
    {
        /// <summary>Attribute names by atom; atom 0 names no attribute.</summary>
        private static readonly List<string> Atoms = new List<string> { string.Empty };

        private readonly string _path;
        private readonly XDocument _document;
        private readonly string _version;
        private readonly List<Media> _media = new List<Media>();
        private readonly List<Playlist> _playlists = new List<Playlist>();

        public WindowsMediaPlayerClass()
        {
            string path = Environment.GetEnvironmentVariable("WMP_LIBRARY");
            if (string.IsNullOrEmpty(path))
            {
                path = ConfigurationManager.AppSettings["WindowsMediaPlayer.Library"];
            }
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                throw new COMException("Class not registered", unchecked((int)0x80040154));
            }
            _path = path;
            _document = XDocument.Load(path);
            XElement root = _document.Root;
            _version = (string)root.Attribute("version");
            foreach (XElement m in root.Elements("media"))
            {
                _media.Add(new Media(m, null) { Owner = this });
            }
            foreach (XElement p in root.Elements("playlist"))
            {
                var items = p.Elements("item").Select(i => _media.First(m => m.sourceURL == (string)i.Attribute("sourceURL")));
                var playlist = new Playlist((string)p.Attribute("name"), items.ToList(), new Media(p, "playlist") { Owner = this });
                _playlists.Add(playlist);
                _media.Add(playlist.Info);
            }
        }

        /// <summary>The player holds nothing open between calls; its changes are already written.</summary>
        public void close()
        {
        }

        public IWMPMedia add(string bstrURL)
        {
            Media media = _media.FirstOrDefault(m => string.Equals(m.sourceURL, bstrURL, StringComparison.OrdinalIgnoreCase));
            if (media == null)
            {
                var element = new XElement("media", new XAttribute("name", Path.GetFileNameWithoutExtension(bstrURL)),
                    new XAttribute("sourceURL", bstrURL), new XElement("attribute", new XAttribute("name", "MediaType"),
                        new XAttribute("value", "audio")));
                _document.Root.Add(element);
                media = new Media(element, null) { Owner = this };
                _media.Add(media);
                Save();
            }
            return media;
        }

        public IWMPPlaylistArray getAll()
        {
            return new PlaylistArray(_playlists.ToList());
        }

        public IWMPPlaylist newPlaylist(string bstrName)
        {
            var element = new XElement("playlist", new XAttribute("name", bstrName),
                new XElement("attribute", new XAttribute("name", "TrackingID"), new XAttribute("value", Guid.NewGuid().ToString("B"))));
            _document.Root.Add(element);
            var playlist = new Playlist(bstrName, new List<Media>(), new Media(element, "playlist") { Owner = this });
            _playlists.Add(playlist);
            _media.Add(playlist.Info);
            Save();
            return playlist;
        }

        public void remove(IWMPPlaylist pItem)
        {
            var playlist = (Playlist)pItem;
            _playlists.Remove(playlist);
            _media.Remove(playlist.Info);
            playlist.Info.Element.Remove();
            Save();
        }

        internal void Save()
        {
            _document.Save(_path);
        }

        public string versionInfo { get { return _version; } }
        public IWMPMediaCollection mediaCollection { get { return this; } }
        public IWMPPlaylistCollection playlistCollection { get { return this; } }

        /// <summary>
        /// This stub never raises any of these four events, unlike the real player, which raises
        /// them when its library or playlists change, so handlers attached here never run.
        /// </summary>
        public event _WMPOCXEvents_MediaCollectionChangeEventHandler MediaCollectionChange;
        public event _WMPOCXEvents_PlaylistCollectionChangeEventHandler PlaylistCollectionChange;
        public event _WMPOCXEvents_PlaylistChangeEventHandler PlaylistChange;
        public event _WMPOCXEvents_MediaChangeEventHandler MediaChange;

        public int getMediaAtom(string bstrItemName)
        {
            lock (Atoms)
            {
                int atom = Atoms.FindIndex(a => string.Equals(a, bstrItemName, StringComparison.OrdinalIgnoreCase));
                if (atom < 0)
                {
                    Atoms.Add(bstrItemName);
                    atom = Atoms.Count - 1;
                }
                return atom;
            }
        }

        public IWMPPlaylist getByAttribute(string bstrAttribName, string bstrAttribVal)
        {
            var found = _media.Where(m => string.Equals(m.getItemInfo(bstrAttribName), bstrAttribVal, StringComparison.OrdinalIgnoreCase));
            return new Playlist(string.Empty, found.ToList(), null);
        }

        public IWMPPlaylistArray getByName(string bstrName)
        {
            return new PlaylistArray(_playlists.Where(p => p.name == bstrName).ToList());
        }

        internal static string AtomName(int atom)
        {
            lock (Atoms)
            {
                return atom >= 0 && atom < Atoms.Count ? Atoms[atom] : string.Empty;
            }
        }
    }

    internal sealed class Media : IWMPMedia
    {
        private readonly Dictionary<string, string> _attributes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        internal XElement Element { get; private set; }
        internal WindowsMediaPlayerClass Owner { get; set; }

        public Media(XElement data, string mediaType)
        {
            Element = data;
            foreach (XElement a in data.Elements("attribute"))
            {
                _attributes[(string)a.Attribute("name")] = (string)a.Attribute("value");
            }
            _attributes["Name"] = (string)data.Attribute("name");
            _attributes["SourceURL"] = (string)data.Attribute("sourceURL");
            if (mediaType != null)
            {
                _attributes["MediaType"] = mediaType;
            }
            duration = double.Parse((string)data.Attribute("duration") ?? "0", CultureInfo.InvariantCulture);
        }

        public string name { get { return getItemInfo("Name"); } }
        public string sourceURL { get { return getItemInfo("SourceURL"); } }
        public double duration { get; private set; }

        public string getItemInfo(string bstrItemName)
        {
            string value;
            return _attributes.TryGetValue(bstrItemName, out value) && value != null ? value : string.Empty;
        }

        public string getItemInfoByAtom(int lAtom)
        {
            return getItemInfo(WindowsMediaPlayerClass.AtomName(lAtom));
        }

        public bool get_isIdentical(IWMPMedia pIWMPMedia)
        {
            return ReferenceEquals(this, pIWMPMedia);
        }

        public void setItemInfo(string bstrItemName, string bstrVal)
        {
            _attributes[bstrItemName] = bstrVal;
            if (string.Equals(bstrItemName, "Name", StringComparison.OrdinalIgnoreCase))
            {
                Element.SetAttributeValue("name", bstrVal);
            }
            else
            {
                XElement attribute = Element.Elements("attribute").FirstOrDefault(a =>
                    string.Equals((string)a.Attribute("name"), bstrItemName, StringComparison.OrdinalIgnoreCase));
                if (attribute == null)
                {
                    Element.Add(attribute = new XElement("attribute", new XAttribute("name", bstrItemName)));
                }
                attribute.SetAttributeValue("value", bstrVal);
            }
            Owner.Save();
        }
    }

    internal sealed class Playlist : IWMPPlaylist
    {
        private readonly List<Media> _items;

        public Playlist(string name, List<Media> items, Media info)
        {
            this.name = name;
            _items = items;
            Info = info;
        }

        /// <summary>The playlist as a library item (its attributes); none for a query's result.</summary>
        public Media Info { get; private set; }
        public string name { get; private set; }
        public int count { get { return _items.Count; } }
        public IWMPMedia this[int lIndex] { get { return _items[lIndex]; } }

        public string getItemInfo(string bstrName)
        {
            return Info == null ? string.Empty : Info.getItemInfo(Key(bstrName));
        }

        public void setItemInfo(string bstrName, string bstrValue)
        {
            Info.setItemInfo(Key(bstrName), bstrValue);
            name = Info.name;
        }

        /// <summary>A playlist's title is its name.</summary>
        private static string Key(string bstrName)
        {
            return string.Equals(bstrName, "Title", StringComparison.OrdinalIgnoreCase) ? "Name" : bstrName;
        }

        public void clear()
        {
            _items.Clear();
            Info.Element.Elements("item").Remove();
            Info.Owner.Save();
        }

        public void appendItem(IWMPMedia pIWMPMedia)
        {
            _items.Add((Media)pIWMPMedia);
            Info.Element.Add(new XElement("item", new XAttribute("sourceURL", pIWMPMedia.sourceURL)));
            Info.Owner.Save();
        }
    }

    internal sealed class PlaylistArray : IWMPPlaylistArray
    {
        private readonly List<Playlist> _playlists;

        public PlaylistArray(List<Playlist> playlists)
        {
            _playlists = playlists;
        }

        public int count { get { return _playlists.Count; } }

        public IWMPPlaylist Item(int lIndex)
        {
            return _playlists[lIndex];
        }
    }
}
