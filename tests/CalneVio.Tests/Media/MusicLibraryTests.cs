/*
 * Checks the music model: how MusicLibrary files tracks under artists and resolves ids, how an
 * FsdsList tells its listeners about an added item, how a copied FsdsLibrary keeps its lists, what
 * MusicLibraryChangeDetector reports between two libraries, how a track survives a
 * DataContractSerializer round trip, and what GetLibrary returns when cancelled. The tests build
 * small libraries from the Track and Library helpers. They reach the abstract folder library
 * through two minimal subclasses, whose overrides throw NotSupportedException, so a test that
 * reaches one of them fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using CalneVio.Tests.Shell;
using Torrora.Common.Filesystem;
using Torrora.Media;
using Torrora.Media.FileSystem;
using Torrora.Media.Music;
using Xunit;

namespace CalneVio.Tests.Media
{
    public class MusicLibraryTests
    {
        /// <summary>
        /// The numeric id is what the diff test reads back through AsInt64. Artist and album artist
        /// share one name, and the file sits under a "music" folder in the temp path.
        /// </summary>
        private static MusicTrack Track(long id, string title, string artist, string file)
        {
            var track = new MusicTrack
            {
                Id = new IntegerTrackId(id),
                Title = title,
                Artist = new MusicArtist(artist),
                AlbumArtist = new MusicArtist(artist),
                Album = new MusicAlbum("Album", artist),
                Genre = new MusicGenre("Rock"),
            };
            track.SetLocation(Path.Combine(Path.GetTempPath(), "music", file));
            return track;
        }

        /// <summary>
        /// Tracks are added in the order given to a new, empty MusicLibrary.
        /// </summary>
        private static MusicLibrary Library(params MusicTrack[] tracks)
        {
            var library = new MusicLibrary();
            foreach (var track in tracks)
            {
                library.AddTrack(track);
            }
            return library;
        }

        [Fact]
        public void LibraryFilesTracksUnderTheirListsAndResolvesThem()
        {
            // Track 2 has an empty artist, which the library files under the artist named
            // "Unknown".
            IMusicLibrary library = Library(Track(1, "One", "Band", "one.mp3"), Track(2, "Two", "", "two.mp3"));

            IMusicTrack two;
            Assert.True(library.TryResolve(new IntegerTrackId(2), out two));
            Assert.Equal("Unknown", two.Artist.Name);
            Assert.Equal(new[] { "Band", "Unknown" }, library.Artists.Select(a => a.Name).OrderBy(n => n));
            // TryResolve of an artist that is not in the library returns false, yet the out value
            // is still set to an artist named "Unknown".
            IMusicArtist missing;
            Assert.False(library.TryResolve(new MusicArtist("Nobody").Id, out missing));
            Assert.Equal("Unknown", missing.Name);
            // Unlike TryResolve, Resolve throws KeyNotFoundException for an id that is not in the
            // library (3 here).
            Assert.Throws<System.Collections.Generic.KeyNotFoundException>(() => library.Resolve(new IntegerTrackId(3)));
        }

        /// <summary>
        /// The session double answers only LibraryId (4), and the base is given an empty array and
        /// nulls. Every abstract member throws NotSupportedException, so items can only get in
        /// through Put.
        /// </summary>
        private class FolderLibrary : FsdsLibrary
        {
            public FolderLibrary()
                : base(InterfaceDouble<IFolderLibrarySession>.With(new Dictionary<string, object> { { "LibraryId", new IntegerLibraryId(4) } }),
                       new string[0], null, null, null, null, null)
            {
            }

            /// <summary>
            /// This is the copy constructor the copy test compares against.
            /// </summary>
            public FolderLibrary(IFsdsLibrary libraryToClone) : base(libraryToClone) { }
            /// <summary>
            /// Writes straight into the base's protected _fileItems dictionary. This keyed
            /// assignment replaces an item that has the same id, and no scanning override is
            /// reached.
            /// </summary>
            public void Put(IFsdsFileItem item) { _fileItems[item.Id] = item; }
            protected override IFilePath GetRecentlyAddedFilePath(IFolderPath folderPath) { throw new NotSupportedException(); }
            protected override string CreateAllItemsListName() { throw new NotSupportedException(); }
            public override void ForceAddThumbnail(IFilePath filePath, IThumbnail thumbnail) { throw new NotSupportedException(); }
            protected override IFsdsList GetNewListFromLibraryFolder(ILibraryFolder libraryFolder) { throw new NotSupportedException(); }
            protected override bool IsSupportedFileItemType(IFilePath filePath) { throw new NotSupportedException(); }
            protected override IEnumerable<string> GetSupportedExtensions() { throw new NotSupportedException(); }
            protected override void SetFileItemStatusInformation(IFsdsFileItem fileItem, IFsdsList list, bool forceRescan) { throw new NotSupportedException(); }
            protected override IFsdsFileItem GetNewFileItem(IFilePath filePath, IFsdsList list, IntegerFsdsFileItemId id) { throw new NotSupportedException(); }
        }

        /// <summary>
        /// A list with id 1 named "Folder"; cloning and child lists throw NotSupportedException.
        /// </summary>
        private class FolderList : FsdsList
        {
            public FolderList(IFsdsLibrary owner) : base(owner, new IntegerFsdsListId(1), "Folder") { }
            public override IFsdsList GetClone() { throw new NotSupportedException(); }
            public override IFsdsList GetClone(IFsdsLibrary owner) { throw new NotSupportedException(); }
            protected override IFsdsList CreateChildList(IFolderPath folderPath) { throw new NotSupportedException(); }
        }

        [Fact]
        public void FolderListListenersSeeTheItemJustAdded()
        {
            var library = new FolderLibrary();
            var list = new FolderList(library);
            var item = new FsdsFileItem(library, new FilePath(Path.Combine(Path.GetTempPath(), "music", "one.mp3")), null, new IntegerFsdsFileItemId(1));
            library.Put(item);
            // Putting the item into the library does not put it in the list.
            Assert.Empty(list.Items);

            // seen starts at -1, so if the event is never raised the assertion fails. The handler
            // counts Items inside the event, so a 1 means the item was already in the list when it
            // fired.
            int seen = -1;
            list.NodeItemsChanged += (sender, e) => seen = list.Items.Count();
            list.AddFileItem(item.Id, false);
            Assert.Equal(1, seen);
        }

        [Fact]
        public void CopiedFolderLibraryHasTheListsOfTheLibraryItCopies()
        {
            var library = new FolderLibrary();

            // Assert.Equal compares the two Lists collections element by element.
            Assert.Equal(library.Lists, new FolderLibrary(library).Lists);
        }

        [Fact]
        public void DiffReportsAddedRemovedAndRetitledTracks()
        {
            // Worked case: the old library holds {1 "One", 2 "Two"} and the new one {1 "One
            // (live)", 3 "Three"}. That should give 2 removed, 3 added, and 1 updated for its new
            // title.
            var oldLibrary = Library(Track(1, "One", "Band", "one.mp3"), Track(2, "Two", "Band", "two.mp3"));
            var newLibrary = Library(Track(1, "One (live)", "Band", "one.mp3"), Track(3, "Three", "Band", "three.mp3"));
            foreach (var library in new[] { oldLibrary, newLibrary })
            {
                // Both libraries get playlist 9 holding all their tracks, so its membership
                // changes the way the artist's list does.
                var playlist = new MusicPlaylist(new IntegerPlaylistId(9), "Mix", true);
                playlist.SetTracks(library.Tracks.ToList());
                library.AddPlaylist(playlist);
            }

            var diff = new MusicLibraryChangeDetector().Diff(oldLibrary, newLibrary);
            var changes = diff.DetectedItemsChanges;

            Assert.Equal(new long[] { 2 }, changes.RemovedItems.Select(i => i.Id.AsInt64));
            Assert.Equal(new long[] { 3 }, changes.AddedItems.Select(i => i.Id.AsInt64));
            Assert.Equal(new long[] { 1 }, changes.UpdatedItems.Select(i => i.Id.AsInt64));
            // The artist's list and the playlist both gained track 3 and lost track 2.
            foreach (var listId in new IMediaRef[] { new MusicArtist("Band").Id, new IntegerPlaylistId(9) })
            {
                // Single also checks that each list id shows up exactly once among the list
                // changes.
                var listDifference = diff.DetectedListChanges.Single(c => c.ListId.Equals(listId)).ListDifference;
                Assert.Equal(new long[] { 3 }, listDifference.AddedItems.Select(i => i.Id.AsInt64));
                Assert.Equal(new long[] { 2 }, listDifference.RemovedItems.Select(i => i.Id.AsInt64));
            }
        }

        [Fact]
        public void TrackCrossesTheHelperChannelWithItsMetadata()
        {
            var track = Track(7, "Seven", "Band", "seven.mp3");
            track.HasDRM = true;
            // Serializes the SerializableMusicTrack form rather than the MusicTrack itself, then
            // turns the copy back with ToMusicTrack.
            var serializer = new DataContractSerializer(typeof(SerializableMusicTrack));
            var stream = new MemoryStream();
            serializer.WriteObject(stream, track.ToSerializableMusicTrack());
            // The stream is rewound after writing, or ReadObject would start at its end.
            stream.Position = 0;

            var copy = ((SerializableMusicTrack)serializer.ReadObject(stream)).ToMusicTrack();

            Assert.Equal(track.Id, copy.Id);
            Assert.Equal("Seven", copy.Title);
            Assert.Equal("Band", copy.Artist.Name);
            Assert.Equal(track.FilePath, copy.FilePath);
            // HasDRM is read through .Value on the copy, so the flag comes back set and not null.
            Assert.True(copy.HasDRM.Value);
            Assert.Equal("Album", copy.Album.Name);
        }

        [Fact]
        public void CancelledLoadGivesNoLibrary()
        {
            var source = Library(Track(1, "One", "Band", "one.mp3"));
            Assert.Equal(1, MusicLibrary.GetLibrary(source, CancellationToken.None).TrackCount);
            // A token that is already cancelled gives null rather than a partial library.
            Assert.Null(MusicLibrary.GetLibrary(source, new CancellationToken(true)));
        }
    }
}
