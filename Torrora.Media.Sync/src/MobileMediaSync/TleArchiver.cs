using System.Collections.Generic;
using System.IO;
using Torrora.Application.Utilities.Constants;
using Torrora.Media.Format.TLE;
using Torrora.Media.Music;
using Torrora.Media.Source.TLE;
using CalneVio.Services.Tasks;

namespace Torrora.Media.Sync.MobileMediaSync
{
    /// <summary>
    /// Keeps the library files (TLE) sent to one device for Wi-Fi music sync, so a later sync can diff against the
    /// library the device last received. Each file is named by the checksum of the device's library file and the
    /// archive kind, under the user's TLE archive folder for the device and library.
    /// </summary>
    public class TleArchiver
    {
        private readonly string _folder;

        public TleArchiver(uint devicePin, IntegerLibraryId libraryId)
        {
            _folder = Path.Combine(MediaSyncConstantFolders.UserMobileTleArchive.NativePath, devicePin.ToString("X8"),
                libraryId.ToFileNameString());
        }

        public void ArchiveTle(IMusicLibrary library, IntegerLibraryId libraryId, MediaSource mediaSource,
            IDictionary<IntegerAlbumId, int> albumsWithArt, string md5, TleArchiveType archiveType)
        {
            Directory.CreateDirectory(_folder);
            using (var stream = new FileStream(GetPath(md5, archiveType), FileMode.Create, FileAccess.ReadWrite))
            {
                new TLEWriter(library, libraryId, mediaSource)
                    .WriteToTLE(stream, TlePrintOptions.PrintMobileApp, albumsWithArt, new CancelToken(), TleVideoInclusion.All);
            }
        }

        public bool IsTleArchived(string md5, TleArchiveType archiveType)
        {
            return File.Exists(GetPath(md5, archiveType));
        }

        public IMusicLibrary LoadArchivedTle(string md5, TleArchiveType archiveType)
        {
            using (var stream = File.OpenRead(GetPath(md5, archiveType)))
            {
                return new TLEReadOnlyLibrary().ReadFromTLE(stream).MusicLibrary;
            }
        }

        /// <summary>Deletes the archived files of every checksum but md5.</summary>
        public void ClearTles(string md5)
        {
            if (!Directory.Exists(_folder))
            {
                return;
            }
            foreach (string file in Directory.GetFiles(_folder, "*.tle"))
            {
                if (!Path.GetFileName(file).StartsWith(md5 + "."))
                {
                    File.Delete(file);
                }
            }
        }

        private string GetPath(string md5, TleArchiveType archiveType)
        {
            return Path.Combine(_folder, string.Format("{0}.{1}.tle", md5, archiveType));
        }
    }
}
