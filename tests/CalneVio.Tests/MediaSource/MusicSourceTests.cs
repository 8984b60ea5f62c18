/*
 * Exercises the desktop music and picture sources. The iTunes and Windows Media Player tests write
 * a small library file into a temp folder made for each test and point the code at it through the
 * ITUNES_LIBRARY, WMP_LIBRARY or XDG_DATA_HOME variable, which Dispose puts back before deleting
 * the folder. Other tests build MusicLibrary objects in memory to check a TLE write and read round
 * trip and playlist change detection. The rest drive PictureLibrary through a folder session with
 * no folders, including one test that adds pictures from another thread while the library's items
 * are enumerated.
 */
using System;
using System.IO;
using System.Linq;
using CalneVio.Services.Tasks;
using CalneVio.Tests.Services;
using Torrora.Common.Filesystem;
using Torrora.Media;
using Torrora.Media.Library;
using Torrora.Media.Music;
using Torrora.Media.Format.TLE;
using Torrora.Media.Source;
using Torrora.Media.Source.iTunes;
using Torrora.Media.Source.Pictures;
using Torrora.Media.Source.TLE;
using Torrora.Media.Source.WindowsMedia;
using Microsoft.Practices.Composite.Presentation.Events;
using Xunit;

namespace CalneVio.Tests.MediaSources
{
    public class MusicSourceTests : IDisposable
    {
        /// <summary>
        /// Each test gets its own temp folder, because xUnit builds a new instance of the class for
        /// every test, and Dispose deletes the folder with everything in it.
        /// </summary>
        private readonly string _root = TempFolderFileSystem.CreateFolder();
        /// <summary>
        /// The XDG_DATA_HOME value from before the test, which Dispose restores because one test
        /// redirects it into the temp folder.
        /// </summary>
        private readonly string _dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

        public void Dispose()
        {
            // Environment variables are process-wide, so the library paths a test set are cleared
            // before the next test can read them.
            Environment.SetEnvironmentVariable("WMP_LIBRARY", null);
            Environment.SetEnvironmentVariable("ITUNES_LIBRARY", null);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _dataHome);
            Directory.Delete(_root, true);
        }

        /// <summary>
        /// Builds one plist track entry: the track id as the key, then a dict with a fixed album, a
        /// fixed genre and a Total Time of 215000. A null location leaves the Location key out,
        /// which is how a track with no local file is written.
        /// </summary>
        private static string Track(int id, string persistentId, string name, string artist, string location)
        {
            return "<key>" + id + "</key><dict><key>Track ID</key><integer>" + id + "</integer><key>Name</key><string>" + name +
                   "</string><key>Artist</key><string>" + artist + "</string><key>Album</key><string>First</string>" +
                   "<key>Genre</key><string>Rock</string><key>Total Time</key><integer>215000</integer>" +
                   "<key>Persistent ID</key><string>" + persistentId + "</string><key>Track Type</key><string>File</string>" +
                   (location == null ? "" : "<key>Location</key><string>" + location + "</string>") + "</dict>";
        }

        /// <summary>
        /// Builds one plist playlist dict. The extra text is placed verbatim after the persistent
        /// id, and each id in trackIds becomes one item, repeats included, so Road can list track
        /// 102 twice.
        /// </summary>
        private static string Playlist(string name, string persistentId, string extra, params int[] trackIds)
        {
            return "<dict><key>Name</key><string>" + name + "</string><key>Playlist Persistent ID</key><string>" + persistentId +
                   "</string>" + extra + "<key>Playlist Items</key><array>" +
                   string.Concat(trackIds.Select(id => "<dict><key>Track ID</key><integer>" + id + "</integer></dict>")) + "</array></dict>";
        }

        [Fact]
        public void ITunesXmlLibraryIsLoadedIntoTheMusicLibrary()
        {
            var xml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><plist version=\"1.0\"><dict>" +
                      "<key>Major Version</key><integer>1</integer><key>Library Persistent ID</key><string>00000000000ABCDE</string>" +
                      "<key>Tracks</key><dict>" +
                      Track(101, "00000000000000A1", "Song A", "Band", "file://localhost/C:/Music/a.mp3") +
                      Track(102, "00000000000000A2", "Song B", "Other", "file://localhost/C:/Music/b.mp3") +
                      Track(103, "00000000000000A3", "No file", "Band", null) +
                      "</dict><key>Playlists</key><array>" +
                      Playlist("Music", "0000000000000F01", "<key>Distinguished Kind</key><integer>4</integer>", 101, 102) +
                      Playlist("Road", "0000000000000F02", "", 102, 103, 102) +
                      "</array></dict></plist>";
            // iTunes writes its library one element a line.
            var file = Path.Combine(_root, "iTunes Music Library.xml");
            // Putting a line break between every pair of adjacent tags turns the one-line string
            // into that layout, so the loader is tested on the format it meets.
            File.WriteAllText(file, xml.Replace("><", ">\n<"));

            var library = (IMusicLibrary)new ITunesXmlDataSourceLoader(new FilePath(file)).LoadLibrary(new CancelToken());

            // The library's persistent id string is read as hexadecimal, so 00000000000ABCDE
            // becomes 0xABCDE.
            Assert.Equal(0xABCDEL, library.Id.AsInt64);
            // The track without a location is not a local file and stays out.
            Assert.Equal(new[] { "Song A", "Song B" }, library.Tracks.Select(t => t.Title).OrderBy(t => t));
            IMusicTrack songA;
            // Tracks are resolved by their Persistent ID and not by their Track ID: 0xA1 is Song
            // A's persistent id, while its Track ID is 101.
            Assert.True(library.TryResolve(new IntegerTrackId(0xA1), out songA));
            Assert.Equal("Band", songA.Artist.Name);
            // Total Time is in milliseconds, so 215000 becomes 215 seconds.
            Assert.Equal(215, songA.LengthInSecs);
            var road = library.Playlists.Single(p => p.Name == "Road");
            // Road lists 102, 103, 102. Track 103 was left out of the library, so the list keeps
            // only the two entries for 102, each under its persistent id 0xA2, with the duplicate
            // and the order kept.
            Assert.Equal(new[] { 0xA2L, 0xA2L }, road.TrackIds.Select(id => id.AsInt64));
            // The Music playlist, the one carrying Distinguished Kind 4, is flagged as the list of
            // all media.
            Assert.True(library.Playlists.Single(p => p.Name == "Music").IsAllMediaList);
        }

        private static string Media(string name, string mediaType)
        {
            // Builds one media element of the WMP library file, with a C:\Music source URL and its
            // MediaType set to audio or video.
            return "<media name=\"" + name + "\" sourceURL=\"C:\\Music\\" + name + "\"><attribute name=\"MediaType\" value=\"" + mediaType + "\" /></media>";
        }

        [Fact]
        public void WindowsMediaPlayerIsDetectedWithItsVersionAndLibraryInfo()
        {
            var file = Path.Combine(_root, "wmp.xml");
            // The variable points at a file that is not written yet, so the first detector finds
            // nothing and reports NotInstalled.
            Environment.SetEnvironmentVariable("WMP_LIBRARY", file);
            Assert.Equal(DataSourceStatus.NotInstalled, new WMPDetector(new EventAggregator()).Status);

            // Two audio items and one video item under a version 12 library element.
            File.WriteAllText(file, "<library version=\"12.0.7601.17514\">" + Media("a.mp3", "audio") + Media("b.wma", "audio") + Media("c.avi", "video") + "</library>");
            using (var detector = new WMPDetector(new EventAggregator()))
            {
                // The track count below is asserted only after InitializeLibraryInfo has run on
                // this detector.
                detector.InitializeLibraryInfo();

                Assert.Equal(DataSourceStatus.VersionSupported, detector.Status);
                // Only the major part of 12.0.7601.17514 is kept as the integer version.
                Assert.Equal(12, detector.VersionAsInteger);
                // Only the audio items count as the library's tracks.
                Assert.Equal(2, detector.LibraryInfo.NumberOfTracks);
            }
        }

        /// <summary>
        /// Builds a fully tagged track; SetLocation gives it the file path that the TLE round trip
        /// below compares as OriginalPath.
        /// </summary>
        private static MusicTrack LibraryTrack(long id, string title, string artist, string file)
        {
            var track = new MusicTrack
            {
                Id = new IntegerTrackId(id),
                Title = title,
                Artist = new MusicArtist(artist),
                AlbumArtist = new MusicArtist(artist),
                Album = new MusicAlbum("Album", artist),
                Genre = new MusicGenre("Rock"),
                LengthInSecs = 200,
            };
            track.SetLocation(file);
            return track;
        }

        [Fact]
        public void LibrarySnapshotIsReadBackAsItWasWritten()
        {
            var library = new MusicLibrary(new IntegerLibraryId(77));
            library.AddTrack(LibraryTrack(1, "One", "Band", Path.Combine(_root, "one.mp3")));
            library.AddTrack(LibraryTrack(2, "Two", "Other", Path.Combine(_root, "two.mp3")));
            var all = new MusicPlaylist(new IntegerPlaylistId(42), "All", false) { IsAllMediaList = true };
            all.SetTracks(library.Tracks.ToList());
            library.AddPlaylist(all);
            var road = new MusicPlaylist(new IntegerPlaylistId(7), "Road", true);
            // Road holds track 2 before track 1, the reverse of library order, so the assert on
            // the read-back order shows that playlist order survives the TLE format.
            road.SetTracks(new[] { library.Resolve(new IntegerTrackId(2)), library.Resolve(new IntegerTrackId(1)) });
            library.AddPlaylist(road);

            TLEReaderMetaResult result;
            using (var stream = new MemoryStream())
            {
                // The options the data source snapshot writes with.
                new TLEWriter(library, library.Id, Torrora.Media.MediaSource.WMP).WriteToTLE(stream, TlePrintOptions.Hashes | TlePrintOptions.LastUpdated);
                // Rewinds the stream so the reader sees the TLE data from its first byte.
                stream.Position = 0;
                result = new TLEReadOnlyLibrary().ReadFromTLE(stream);
            }

            // The source passed to the writer comes back with the read result.
            Assert.Equal(Torrora.Media.MediaSource.WMP, result.Source);
            var read = result.MusicLibrary;
            var two = read.Resolve(new IntegerTrackId(2));
            // Every field is compared through one array, so a failure shows all the fields side by
            // side.
            Assert.Equal(new object[] { "Two", "Other", "Album", "Rock", 200, Path.Combine(_root, "two.mp3") },
                new object[] { two.Title, two.Artist.Name, two.Album.Name, two.Genre.Name, two.LengthInSecs, two.FilePath.OriginalPath });
            Assert.Equal(new[] { 2L, 1L }, read.Playlists.Single(p => p.Name == "Road").TrackIds.Select(id => id.AsInt64));
        }

        /// <summary>
        /// Each call makes its own track objects with ids 1 and 2, separate from the objects the
        /// playlists were built from.
        /// </summary>
        private static MusicLibrary LibraryWithPlaylists(params MusicPlaylist[] playlists)
        {
            var library = new MusicLibrary(new IntegerLibraryId(77));
            library.AddTrack(LibraryTrack(1, "One", "Band", "/music/one.mp3"));
            library.AddTrack(LibraryTrack(2, "Two", "Other", "/music/two.mp3"));
            foreach (var playlist in playlists)
            {
                library.AddPlaylist(playlist);
            }
            return library;
        }

        private static MusicPlaylist Playlist(long id, string name, params IMusicTrack[] tracks)
        {
            var playlist = new MusicPlaylist(new IntegerPlaylistId(id), name, true);
            playlist.SetTracks(tracks);
            return playlist;
        }

        [Fact]
        public void MusicChangeDetectorReportsPlaylistChangesWithTrackReferenceCounts()
        {
            var one = LibraryTrack(1, "One", "Band", "/music/one.mp3");
            var two = LibraryTrack(2, "Two", "Other", "/music/two.mp3");
            // Old library: Road (7) holds one, Gone (8) holds one, and Same (9) holds two.
            var oldLibrary = LibraryWithPlaylists(Playlist(7, "Road", one), Playlist(8, "Gone", one), Playlist(9, "Same", two));
            // New library: Road holds one, one, two; Gone is missing; Same is unchanged; and New
            // (10) is empty.
            var newLibrary = LibraryWithPlaylists(Playlist(7, "Road", one, one, two), Playlist(9, "Same", two), Playlist(10, "New"));

            var args = (Torrora.Media.Source.LibraryStructureChangeEventArgs)new Torrora.Media.Source.Music.MusicLibraryChangeDetector().Diff(oldLibrary, newLibrary);

            Assert.True(args.ChangesFound());
            var changes = args.DetectedChanges.ToDictionary(c => c.ListId.AsInt64);
            // Same (9) has equal contents in both libraries and so gets no change entry.
            Assert.Equal(new[] { 7L, 8L, 10L }, changes.Keys.OrderBy(k => k));
            Assert.Equal(ListChangeType.UpdateList, changes[7].ChangeType);
            // Reference counts are compared track by track: in Road, one goes from 1 entry to 2
            // and two from 0 to 1, so each diff is +1.
            Assert.Equal(1, changes[7].MediaItemsRefCountDiff[one.Id]);
            Assert.Equal(1, changes[7].MediaItemsRefCountDiff[two.Id]);
            Assert.Equal(ListChangeType.RemovedList, changes[8].ChangeType);
            Assert.Equal(ListChangeType.NewList, changes[10].ChangeType);
        }

        /// <summary>Resolves each iTunes database id to a track with that id, as the library model does.</summary>
        private class TrackIdsByLocalId : IIdResolver<IntegerTrackLocalId, IMusicTrack>
        {
            public IMusicTrack Resolve(IntegerTrackLocalId id)
            {
                // A new track is built on each call, with the same numeric value as its id, so an
                // unknown id never fails.
                return new MusicTrack { Id = new IntegerTrackId(id.AsInt64) };
            }

            public bool TryResolve(IntegerTrackLocalId id, out IMusicTrack item)
            {
                item = Resolve(id);
                // Resolution never fails, so every local id the loader asks about is accepted.
                return true;
            }
        }

        [Fact]
        public void RunningITunesLibraryIsReadWithATrackThatHasNoArtistAlbumOrGenre()
        {
            var file = Path.Combine(_root, "iTunes.xml");
            // The second track has only a name and a location, with no artist, album or genre
            // attributes.
            File.WriteAllText(file, "<iTunes version=\"10.5.0.142\">" +
                "<track id=\"7\" persistentId=\"00000000000000A1\" name=\"Tagged\" artist=\"Band\" album=\"First\" genre=\"Rock\" location=\"" + Path.Combine(_root, "a.mp3") + "\" />" +
                "<track id=\"8\" persistentId=\"00000000000000A2\" name=\"Untagged\" location=\"" + Path.Combine(_root, "b.mp3") + "\" /></iTunes>");
            // Points the iTunes code at the XML file written above.
            Environment.SetEnvironmentVariable("ITUNES_LIBRARY", file);
            // The reader makes sure of its art cache folder, which is kept in the test's folder.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _root);
            // The art cache folder under the redirected data home is created before the loader
            // runs.
            Directory.CreateDirectory(Path.Combine(_root, "AlbumArtCache", "LibraryId"));

            using (var loader = new ITunesApiDataSourceLoader(new TrackIdsByLocalId()))
            {
                var library = (IMusicLibrary)loader.LoadLibrary(new CancelToken());

                // Both tracks load, so the untagged one is not dropped for its missing fields.
                Assert.Equal(new[] { "Tagged", "Untagged" }, library.Tracks.Select(t => t.Title).OrderBy(t => t));
            }
        }

        [Theory]
        [InlineData(null, DataSourceStatus.NotInstalled)]
        [InlineData("10.5.0.142", DataSourceStatus.VersionSupported)]
        [InlineData("5.0.1.4", DataSourceStatus.VersionNotSupported)]
        public void ITunesIsDetectedByItsVersion(string version, DataSourceStatus status)
        {
            var file = Path.Combine(_root, "iTunes.xml");
            if (version != null)
            {
                File.WriteAllText(file, "<iTunes version=\"" + version + "\" />");
            }
            Environment.SetEnvironmentVariable("ITUNES_LIBRARY", file);

            using (var detector = new ITunesDetector(new EventAggregator()))
            {
                Assert.Equal(status, detector.Status);
                Assert.Equal(version ?? "0.0.0.0", detector.Version.ToString());
            }
        }

        /// <summary>
        /// A session with no folders whose Add, Remove and Commit succeed without doing anything;
        /// it records whether Dispose was called.
        /// </summary>
        private class EmptyFolderSession : IFolderLibrarySession
        {
            public MediaSource MediaSource { get { return MediaSource.Pictures; } }
            public IntegerLibraryId LibraryId { get { return new IntegerLibraryId(5); } }
            public System.Collections.Generic.ICollection<ILibraryFolder> GetSessionFolders() { return new ILibraryFolder[0]; }
            public bool Add(Torrora.Media.Common.IntegerMediaId mediaId, IFolderPath folderPath, bool includeSubfolders, bool isShared) { return true; }
            public bool Remove(Torrora.Media.Common.IntegerMediaId mediaId) { return true; }
            public void Commit() { }
            public bool Disposed;
            public void Dispose() { Disposed = true; }
        }

        [Fact]
        public void CopiedPictureLibraryHasTheListsOfTheLibraryItCopies()
        {
            // A picture library with no folders chosen yet.
            var library = PictureLibrary.GetLibrary(new EmptyFolderSession(), new CancelToken());

            var copy = new PictureLibrary(library);

            Assert.Equal(library.Lists, copy.Lists);
        }

        [Fact]
        public void DisposingACopiedPictureLibraryLeavesTheSessionOfTheLibraryItCopies()
        {
            var session = new EmptyFolderSession();
            var library = PictureLibrary.GetLibrary(session, new CancelToken());

            // Only the copy is disposed; the flag shows whether that disposal reached the shared
            // session.
            new PictureLibrary(library).Dispose();

            Assert.False(session.Disposed);
        }

        /// <summary>
        /// FullPath.IsRoot resolves the path through kernel32, which Mono on Linux does not have;
        /// here the folder is no root.
        /// </summary>
        private class PictureFolder : LibraryFolder, IFolderPath
        {
            public PictureFolder(string path) : base(new FolderPath(path), true) { }

            /// <summary>
            /// Implemented explicitly, so this answer applies only when the folder is used through
            /// the IFullPath interface.
            /// </summary>
            bool IFullPath.IsRoot
            {
                get { return false; }
            }
        }

        [Fact]
        public void AddingAndRemovingAPictureFolderMovesItsPicturesInAndOutOfTheLibrary()
        {
            var file = new FilePath(Path.Combine(_root, "one.jpg"));
            // A three-byte file, so the library's size in bytes is 3 after the file is added.
            File.WriteAllBytes(file.OriginalPath, new byte[] { 1, 2, 3 });
            var library = new PictureLibrary(new EmptyFolderSession());
            var list = new PictureList(library, new PictureFolder(_root));
            var folder = new FsdsAddFolderResult(list);
            // The file item's id is derived from the file and from the list's id.
            folder.FileItems.Add(new Torrora.Media.FileSystem.FsdsFileItem(list, file, list.FolderPath, IntegerFsdsFileItemId.GetMediaFolderItemIdFromFile(file, list.Id)));
            Assert.Equal(0, library.SizeInBytes);
            // The size stays 0 until the validated list, with its file item, is added to the
            // library.
            library.AddValidatedList(folder);
            Assert.Equal(3, library.SizeInBytes);

            // Removing the list also takes out its file items and their bytes.
            library.RemoveList(list);

            Assert.Empty(library.FileItems);
            Assert.Equal(0, library.SizeInBytes);
        }

        [Fact]
        public void PictureFileItemsCanBeEnumeratedWhileAnotherThreadAddsPictures()
        {
            var library = new PictureLibrary(new EmptyFolderSession());
            var list = new PictureList(library, new PictureFolder(_root));
            library.AddValidatedList(new FsdsAddFolderResult(list));
            // Makes 2000 one-byte pictures, enough that adding them lasts long enough for many
            // enumerations to overlap it.
            var files = Enumerable.Range(0, 2000).Select(i => new FilePath(Path.Combine(_root, i + ".jpg"))).ToList();
            files.ForEach(file => File.WriteAllBytes(file.OriginalPath, new byte[] { 1 }));

            // The background task adds the pictures one at a time, each in its own
            // AddFileItemsToLibraryAndList call.
            var adding = System.Threading.Tasks.Task.Run(() => files.ForEach(file => library.AddFileItemsToLibraryAndList(list,
                new[] { new Torrora.Media.FileSystem.FsdsFileItem(list, file, list.FolderPath, IntegerFsdsFileItemId.GetMediaFolderItemIdFromFile(file, list.Id)) })));
            while (!adding.IsCompleted)
            {
                // Enumerates the file items again and again while adds are under way; any
                // exception thrown by enumeration here fails the test.
                foreach (var item in library.FileItems) { }
            }

            // Wait rethrows any exception from the adding task, wrapped in an AggregateException.
            adding.Wait();
            // Every picture added in the background is present once all the adds finish.
            Assert.Equal(2000, library.FileItems.Count());
        }
    }
}
