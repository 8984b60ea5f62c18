/*
 * Holds one shared set of display strings for media lists and folders. Instance creates the object
 * on first read and again whenever the held one has been disposed; each new object starts with the
 * built-in strings, so any set through Strings is lost with it. LocalizedStrings is an immutable
 * bundle of eight values passed by position.
 */
namespace Torrora.Media
{
    /// <summary>
    /// Singleton that is populated at loadtime with its current localized strings.
    /// </summary>
    public  sealed class LocalizedResources : Torrora.Common.Utilities.DisposableBase
    {
        private static LocalizedResources __instance;
        private LocalizedStrings _strings;

        private LocalizedResources()
        {
            // Arguments map by position to the LocalizedStrings constructor, so the order here
            // decides which text lands in which property; the last argument becomes
            // VariousArtists.
            _strings = new LocalizedStrings("Autofill Tracks",
                                            "Unknown",
                                            "Compilations",
                                            "Discovered Tracks",
                                            "Wi-Fi music sync",
                                            "Unavailable",
                                            "All Music",
                                            "{22D46451-DE9B-483f-8B71-BCB76A2EB410}");
        }

        public static LocalizedResources Instance
        {
            get
            {
                // Checking IsDisposed lets a caller dispose the singleton and get a fresh default
                // instance on the next read.
                if (__instance == null || __instance.IsDisposed)
                {
                    __instance = new LocalizedResources();
                }
                return __instance;
            }
        }

        public LocalizedStrings Strings
        {
            get { return _strings; }
            // Replaces the whole bundle at once; the fields inside are read-only, so one string
            // cannot be changed alone.
            set { _strings = value; }
        }
    }

    /// <summary>
    /// Values are fixed at construction; changing text means building a new instance and assigning
    /// it to LocalizedResources.Strings.
    /// </summary>
    public class LocalizedStrings
    {
        private readonly string _autofillName;
        private readonly string _unknownFolder;
        private readonly string _compilationsFolder;
        private readonly string _discoveredTracksPlaylistName;
        private readonly string _deviceSelectedPlaylistName;
        private readonly string _unavailableFolder;
        private readonly string _allMusic;
        private readonly string _variousArtists;

        /// <summary>
        /// Parameter order must match the call in LocalizedResources; all eight are strings, so
        /// swapped arguments still compile.
        /// </summary>
        public LocalizedStrings (string autofillName,
                                string unknownFolder,
                                string compilationsFolder,
                                string discoveredTracksPlaylistName,
                                string deviceSelectedPlaylistName,
                                string unavailableFolder,
                                string allMusic,
                                string variousArtists)
        {
            _autofillName = autofillName;
            _unknownFolder = unknownFolder;
            _compilationsFolder = compilationsFolder;
            _discoveredTracksPlaylistName = discoveredTracksPlaylistName;
            _deviceSelectedPlaylistName = deviceSelectedPlaylistName;
            _unavailableFolder = unavailableFolder;
            _allMusic = allMusic;
            _variousArtists = variousArtists;
        }

        public string VariousArtists
        {
            get { return _variousArtists; }
        }

        public string AllMusic
        {
            get { return _allMusic; }
        }

        public string AutofillName
        {
            get { return _autofillName; }
        }

        public string DiscoveredTracksPlaylistName
        {
            get { return _discoveredTracksPlaylistName; }
        }

        public string UnknownFolder
        {
            get { return _unknownFolder; }
        }

        public string CompilationsFolder
        {
            get { return _compilationsFolder; }
        }

        public string DeviceSelectedPlaylistName
        {
            get { return _deviceSelectedPlaylistName; }
        }

        public string UnavailableFolder
        {
            get { return _unavailableFolder; }
        }
    }
}
