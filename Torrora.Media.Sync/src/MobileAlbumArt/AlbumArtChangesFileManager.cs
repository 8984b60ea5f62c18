/*
 * Keeps one AlbumArtChangesFile per Wi-Fi-enabled device pin for a library and records album art
 * additions and removals in each. The map is rebuilt from the configuration on construction and at
 * the start of every UpdateChangesFiles call, so devices added or removed since then are picked
 * up. GetChangesFile looks entries up by a hex pin string.
 */
using System.Collections.Generic;
using System.Globalization;
using Torrora.Media.Music;
using Torrora.Media.Sync.MobileMediaSync;

namespace Torrora.Media.Sync.MobileAlbumArt
{
    public class AlbumArtChangesFileManager
    {
        private readonly IMobileMediaSyncDisconnectedConfigurationManager _configurationManager;
        private readonly IntegerLibraryId _libraryId;
        /// <summary>
        /// Keyed by numeric device pin. Each changes file is created with the pin as unpadded
        /// uppercase hex, e.g. 0x1A2B gives "1A2B".
        /// </summary>
        private readonly Dictionary<uint, AlbumArtChangesFile> _changesFiles = new Dictionary<uint, AlbumArtChangesFile>();

        public AlbumArtChangesFileManager(IMobileMediaSyncDisconnectedConfigurationManager configurationManager, IntegerLibraryId libraryId)
        {
            _configurationManager = configurationManager;
            _libraryId = libraryId;
            RefreshChangesFiles();
        }

        public void RefreshChangesFiles()
        {
            _changesFiles.Clear();
            var devicePins = _configurationManager.GetWifiEnabledDevicePins();
            foreach (var devicePin in devicePins)
            {
                var changesFile = new AlbumArtChangesFile(devicePin.ToString("X"), _libraryId);
                // Dictionary.Add throws if the configuration lists the same pin twice.
                _changesFiles.Add(devicePin, changesFile);
            }
        }

        /// <summary>
        /// For each device file, deletions are applied before additions, so an album in both lists
        /// ends up recorded as changed. A file is saved only when at least one id was processed.
        /// Null or empty lists leave it untouched.
        /// </summary>
        public void UpdateChangesFiles(IEnumerable<IntegerAlbumId> deletedAlbums, IEnumerable<IntegerAlbumId> updatedAlbums)
        {
            RefreshChangesFiles();

            foreach (var changesFilePair in _changesFiles)
            {
                var modified = false;

                if (deletedAlbums != null)
                {
                    foreach (var albumId in deletedAlbums)
                    {
                        changesFilePair.Value.ClearChange(albumId);
                        modified = true;
                    }
                }

                if (updatedAlbums != null)
                {
                    foreach (var albumId in updatedAlbums)
                    {
                        changesFilePair.Value.AddAlbumArtChange(albumId);
                        modified = true;
                    }
                }

                if (modified)
                {
                    changesFilePair.Value.Save();
                }
            }
        }

        public AlbumArtChangesFile GetChangesFile(string devicePin)
        {
            uint key;
            AlbumArtChangesFile changesFile = null;
            // Parsing as hex lets "1A2B" and "00001A2B" reach the same entry. A non-hex string or
            // an unknown pin returns null.
            if (uint.TryParse(devicePin, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out key))
            {
                _changesFiles.TryGetValue(key, out changesFile);
            }

            return changesFile;
        }
    }
}
