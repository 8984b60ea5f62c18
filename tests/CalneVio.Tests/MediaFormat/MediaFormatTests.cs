/*
 * Exercises the media format readers and writers against small files built in memory. Box
 * assembles big-endian MP4 boxes, Mp4 nests them into a one-track movie, and Write puts bytes into
 * a per-instance temp folder that Dispose deletes. Each test builds its input, runs one reader,
 * writer or comparer, and checks the decoded fields. The round-trip tests write with one class and
 * read back with another: KeyFile with itself, MetaDataFileWriter with ThumbsReader, and TLEWriter
 * with a hand-written field loop. xUnit creates a new instance for each test, so each test gets
 * its own folder.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using CalneVio.Services.Device.HttpControlChannel;
using CalneVio.Tests.Services;
using Torrora.Common.Filesystem;
using Torrora.Common.Filesystem.StreamBuilders;
using Torrora.Media;
using Torrora.Media.Device;
using Torrora.Media.Music;
using Torrora.Media.Format;
using Torrora.Media.Format.BBThumbsMetadata;
using Torrora.Media.Format.BbThumbsDriveDb;
using Torrora.Media.Format.JSON;
using Torrora.Media.Format.M4A;
using Torrora.Media.Format.MP3;
using Torrora.Media.Format.TLE;
using Torrora.Media.Format.WPL;
using Xunit;

namespace CalneVio.Tests.MediaFormat
{
    public class MediaFormatTests : IDisposable
    {
        /// <summary>
        /// Created once per test instance and removed, with everything in it, in Dispose.
        /// </summary>
        private readonly string _root = TempFolderFileSystem.CreateFolder();

        public void Dispose()
        {
            Directory.Delete(_root, true);
        }

        /// <summary>
        /// Builds one box: a 4-byte size that counts the 8-byte header plus the concatenated
        /// content, then the 4-character type, then the content. For example, Box("ilst") is 00 00
        /// 00 08 followed by "ilst".
        /// </summary>
        private static byte[] Box(string type, params byte[][] content)
        {
            var body = content.SelectMany(b => b).ToArray();
            var size = BitConverter.GetBytes(8 + body.Length);
            // BitConverter gives the host byte order, so reversing it yields the big-endian size
            // MP4 expects on a little-endian machine.
            Array.Reverse(size);
            return size.Concat(Encoding.ASCII.GetBytes(type)).Concat(body).ToArray();
        }

        private static byte[] Bytes(string text)
        {
            return Encoding.ASCII.GetBytes(text);
        }

        // An MP4 with one track: its handler and its one sample description entry (an avc1 entry
        // carries the visual fields and an avcC box naming the High profile).
        private static byte[] Mp4(string handler, string sampleEntry)
        {
            // The avc1 entry is 78 zero bytes of sample-entry and visual fields followed by avcC,
            // while any other entry gets only 8 zero bytes.
            var entry = sampleEntry == "avc1" ? Box(sampleEntry, new byte[78], Box("avcC", new byte[] { 1, 100, 0, 30 })) : Box(sampleEntry, new byte[8]);
            // The stsd body is 4 bytes of version and flags, then an entry count of 1, then the
            // entry.
            var sampleDescription = Box("stsd", new byte[4], new byte[] { 0, 0, 0, 1 }, entry);
            // hdlr holds 8 zero bytes before the 4-character handler type and 12 after it, which
            // places the handler at its usual offset.
            var mediaBox = Box("mdia", Box("hdlr", new byte[8], Bytes(handler), new byte[12]), Box("minf", Box("stbl", sampleDescription)));
            // ftyp carries the major brand, a zero minor version and one compatible brand, and
            // moov then holds the single track.
            return Box("ftyp", Bytes("M4A "), new byte[4], Bytes("isom")).Concat(Box("moov", Box("trak", mediaBox))).ToArray();
        }

        // FullPath.Parent asks Win32 (GetFullPathName); under Mono the reader finds the media file
        // beside BBThumbs.dat through System.IO instead.
        private class ThumbsReader : MetaDataFileReader
        {
            /// <summary>
            /// Resolves the entry's file name against the folder of the BBThumbs.dat path, using
            /// only System.IO path handling.
            /// </summary>
            protected override IFilePath GetSongFilePath(IFilePath path, string filename)
            {
                return new FilePath(Path.Combine(Path.GetDirectoryName(path.OriginalPath), filename));
            }
        }

        /// <summary>
        /// Writes the bytes under the temp folder, replacing any earlier file of that name, and
        /// returns a FilePath to it.
        /// </summary>
        private FilePath Write(string name, byte[] content)
        {
            string path = Path.Combine(_root, name);
            File.WriteAllBytes(path, content);
            return new FilePath(path);
        }

        [Fact]
        public void Mp4InfoNamesTheAudioCodecAndFlagsProtectedTracks()
        {
            var builder = new MediaFileInfoBuilder();

            var plain = builder.Build(Write("a.m4a", Mp4("soun", "mp4a")), false);
            Assert.Equal("mp4a", plain.AudioEncoding);
            Assert.False(plain.HasDRM);
            Assert.False(plain.IsCorrupt);

            // Only the sample entry type changes here, from mp4a to drms, and that alone sets
            // HasDRM.
            Assert.True(builder.Build(Write("b.m4a", Mp4("soun", "drms")), false).HasDRM);
            var video = builder.Build(Write("c.mp4", Mp4("vide", "avc1")), false);
            Assert.Equal("avc1", video.VideoEncoding);
            Assert.Equal(Torrora.Media.Format.MPEG4.Boxes.H264ProfileType.HighProfile, video.H264ProfileType);

            // ftyp takes the first 20 bytes, so cutting at 40 leaves a moov whose declared size
            // runs past the end of the file.
            var truncated = Mp4("soun", "mp4a").Take(40).ToArray();
            Assert.True(builder.Build(Write("d.m4a", truncated), false).IsCorrupt);
            // A last box of size zero runs to the end of the file.
            var openEnded = Mp4("soun", "mp4a").Concat(new byte[4]).Concat(Bytes("mdat")).Concat(new byte[16]).ToArray();
            Assert.False(builder.Build(Write("e.m4a", openEnded), false).IsCorrupt);
        }

        [Fact]
        public void Mp4ArtInjectionMovesTheChunkOffsetsOfEveryTrack()
        {
            // Writes an int as 4 big-endian bytes, the form used for stco counts and offsets.
            Func<int, byte[]> word = n => Enumerable.Reverse(BitConverter.GetBytes(n)).ToArray();
            // A minimal track whose stco table has version and flags, a count of 1 and one chunk
            // offset.
            Func<int, byte[]> track = offset => Box("trak", Box("mdia", Box("minf", Box("stbl", Box("stco", new byte[4], word(1), word(offset))))));
            // An audio track and a chapter track, then the metadata, with both tracks' chunks in mdat.
            Func<int, byte[]> file = audio => Box("ftyp", Bytes("M4A "), new byte[4], Bytes("isom"))
                .Concat(Box("moov", track(audio), track(audio + 4), Box("udta", Box("meta", new byte[4], Box("hdlr", new byte[25]), Box("ilst")))))
                .Concat(Box("mdat", new byte[8])).ToArray();
            // Offsets are fixed 4-byte words, so file(0) and file(start) have equal length. start
            // is therefore where mdat's 8 payload bytes begin, which puts the audio chunk at start
            // and the chapter chunk 4 bytes later.
            int start = file(0).Length - 8;
            var source = new StreamBuilder();
            source.AddSegment(new BufferSegment(file(start)));
            var artwork = new StreamBuilder();
            artwork.AddSegment(new BufferSegment(new byte[10]));

            // Inserts the artwork into the metadata inside moov, which sits before mdat, so every
            // chunk offset past it must grow by the inserted size.
            new MP4Injector().InjectIntoHeader(source, artwork);

            var output = new MemoryStream();
            // The injector edits the StreamBuilder in place, and copying it out gives the
            // rewritten file.
            source.CopyTo(output);
            var bytes = output.ToArray();
            // Each table's one offset follows its name, version and count; the cover atom adds 10 + 37 bytes.
            var offsets = Enumerable.Range(0, bytes.Length - 16).Where(i => Encoding.ASCII.GetString(bytes, i, 4) == "stco")
                .Select(i => BitConverter.ToInt32(bytes.Skip(i + 12).Take(4).Reverse().ToArray(), 0));
            // Both offsets move by the same 47 bytes, so the chapter track is adjusted as well as
            // the first track.
            Assert.Equal(new[] { start + 47, start + 51 }, offsets);
        }

        [Fact]
        public void ThumbsDriveKeyFileKeepsItsCollisionsAcrossSaveAndLoad()
        {
            // An existing key file as large as the new one is written over in place.
            var path = Write("thumbs80x60.key", new byte[64]);
            // Starts from an empty table, so only the two entries added below are saved.
            var saved = new KeyFile(path);
            saved.Clear();
            // The two names have one Java hash code, so the two files share an id.
            saved.Add("/BlackBerry/pictures/", "a@.jpg", 5UL);
            saved.Add("/BlackBerry/pictures/", "b!.jpg", 70UL);
            saved.Save();

            var loaded = new KeyFile(path);
            // A fresh instance reads back what Save wrote, so nothing held in memory by saved
            // affects the checks.
            loaded.Load();

            // The first name keeps the shared id, with its offset 5, in Offsets. The second name,
            // added later, is kept only as a collision carrying its folder, name and offset 70.
            var collision = Assert.Single(loaded.Collisions);
            Assert.Equal(new object[] { "/BlackBerry/pictures/", "b!.jpg", 70UL }, new object[] { collision.EncodedFolderPath, collision.FileName, collision.Offset });
            Assert.Equal(new[] { 5UL }, loaded.Offsets.Values);
        }

        [Fact]
        public void ThumbsMetadataWrittenForTheDeviceReadsBack()
        {
            // The media file is placed beside BBThumbs.dat, where ThumbsReader resolves each
            // entry's name.
            File.WriteAllText(Path.Combine(_root, "song.mp3"), "audio");
            // The second argument is the modification time, which is read back as
            // ModificationTime.
            var entry = new MetaDataFileEntry(Path.Combine(_root, "song.mp3"), 1234567890000UL, 0);
            // The non-ASCII character checks that the title survives writing and reading intact.
            entry.Title = "Title é";
            entry.Artist = "Artist";
            entry.Duration = 215000UL;
            // Track 3 of 12 is read back as the text "3/12".
            entry.SetTrackNumber(3, 12);
            entry.Geotag = "43.4,-80.5";
            entry.ImageWidth = 320;
            var file = new FilePath(Path.Combine(_root, "BBThumbs.dat"));

            // Entries are keyed by the upper-case file name, and the reader returns them under the
            // same key.
            Assert.True(new MetaDataFileWriter(MetaDataConstants.CurrentVersion).WriteEntriesToFile(new Dictionary<string, MetaDataFileEntry> { { "SONG.MP3", entry } }, file));
            var read = new ThumbsReader().ReadMetaDataFile(file)["SONG.MP3"];

            string title, trackNumber, geotag;
            ulong duration;
            uint width;
            Assert.True(read.TryGetTitle(out title));
            Assert.True(read.TryGetTrackNumber(out trackNumber));
            Assert.True(read.TryGetGeotag(out geotag));
            Assert.True(read.TryGetDuration(out duration));
            Assert.True(read.TryGetImageWidth(out width));
            // Each TryGet above had to return true, so a default value left by a failed read
            // cannot pass this comparison.
            Assert.Equal(new object[] { "Title é", "3/12", "43.4,-80.5", 215000UL, 320U, 1234567890000UL },
                         new object[] { title, trackNumber, geotag, duration, width, read.ModificationTime });
        }

        [Fact]
        public void ThumbsEntryForAThreeLetterLanguageGetsTheEnUsLocale()
        {
            var culture = CultureInfo.CurrentCulture;
            // A culture whose language code has three letters, for which the entry falls back to
            // enUS.
            CultureInfo.CurrentCulture = new CultureInfo("fil-PH");
            try
            {
                var entry = new MetaDataFileEntry(Path.Combine(_root, "song.mp3"), 1234567890000UL, 0);
                // Takes the locale from the culture set above.
                entry.SetCurrentLocale();

                byte[] locale;
                Assert.True(entry.TryGetLocale(out locale));
                Assert.Equal("enUS", Encoding.UTF8.GetString(locale));
            }
            finally
            {
                // Restores the culture even when an assertion fails, so later tests on this thread
                // see the original one.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ThumbsMetadataOfAnotherFormatGivesNoEntries()
        {
            File.WriteAllText(Path.Combine(_root, "song.mp3"), "audio");
            // A header that the reader does not accept as its format yields an empty dictionary
            // rather than an exception.
            var file = Write("BBThumbs.dat", new byte[] { 0x24, 0x05, 0x20, 3, 0x07, 1 });
            Assert.Empty(new ThumbsReader().ReadMetaDataFile(file));
        }

        [Fact]
        public void DeviceMetadataResponseStreamsPicturesOneByOne()
        {
            // The JSON sits in CDATA inside Metadata. The second file name contains a closing
            // brace, a space and escaped quotes, so the reader must not split objects on braces
            // inside strings.
            const string response = "<Result><Metadata><![CDATA[[{\"filename\":\"a.jpg\",\"basepath\":\"/camera/2012\",\"filesize\":10}," +
                                    "{\"filename\":\"b} \\\"x\\\".jpg\",\"basepath\":\"/pictures\",\"filesize\":20}]]]></Metadata></Result>";
            // Unwraps the XML envelope and exposes the CDATA content as a stream for the JSON
            // reader.
            using (var reader = new MetadataResultReader(new MemoryStream(Encoding.UTF8.GetBytes(response))))
            {
                var pictures = new JsonMediaReader<JsonPicture>().ReadList(reader).ToList();

                Assert.Equal(new[] { "a.jpg", "b} \"x\".jpg" }, pictures.Select(p => p.FileName));
                // The leading slash is dropped and the remaining slashes become backslashes, so
                // "/camera/2012" reads as camera\2012.
                Assert.Equal(new[] { @"camera\2012", "pictures" }, pictures.Select(p => p.BasePath));
            }
        }

        [Fact]
        public void MediaCountSummaryReadsFromTheDeviceList()
        {
            var json = Encoding.UTF8.GetBytes("[{\"pictureCount\":5,\"videoCount\":2,\"musicCount\":40}]");
            var summary = new JsonMediaReader<JsonMediaCountSummary>().ReadList(new MemoryStream(json))[0];
            // The device's musicCount is exposed as TrackCount.
            Assert.Equal(new[] { 5, 2, 40 }, new[] { summary.PictureCount, summary.VideoCount, summary.TrackCount });
        }

        [Fact]
        public void WplSmartPlaylistSortedOnlyCountsAsAllMusic()
        {
            // A smart playlist whose only source filter is one fragment, with {0} naming that
            // fragment.
            const string smart = "<smil><body><seq><smartPlaylist><querySet><sourceFilter><fragment name=\"{0}\"/></sourceFilter></querySet></smartPlaylist></seq></body></smil>";
            // A fragment named "Sort by" only orders the music, so the playlist still covers all
            // of it.
            var allMusic = new WPLBuilder().Build(Write("all.wpl", Encoding.UTF8.GetBytes(string.Format(smart, "Sort by"))));
            var filtered = new WPLBuilder().Build(Write("rock.wpl", Encoding.UTF8.GetBytes(string.Format(smart, "Genre"))));
            // A plain sequence of media entries with no smartPlaylist element.
            var plain = new WPLBuilder().Build(Write("list.wpl", Encoding.UTF8.GetBytes("<smil><body><seq><media src=\"a.mp3\"/></seq></body></smil>")));

            Assert.True(allMusic.IsSmartPlaylist && allMusic.IsAllMusic);
            Assert.True(filtered.IsSmartPlaylist && !filtered.IsAllMusic);
            Assert.False(plain.IsSmartPlaylist || plain.IsAllMusic);
        }

        [Fact]
        public void TleLibraryDumpListsTracksByTitleWithTheirDeviceStatus()
        {
            var library = new MusicLibrary(new IntegerLibraryId(7));
            // IsAllMediaList marks the list holding every track, and the dump writes no
            // PlaylistName for it, only for Mix.
            var all = new MusicPlaylist(new IntegerPlaylistId(1), "All", false) { IsAllMediaList = true };
            var mix = new MusicPlaylist(new IntegerPlaylistId(2), "Mix", true);
            // Track 11 is "Zebra", stored as mp3, and track 12 is "Apple", stored as ogg. Both
            // share one artist, album and genre.
            foreach (var id in new[] { 11, 12 })
            {
                var track = new MusicTrack { Id = new IntegerTrackId(id), Title = id == 11 ? "Zebra" : "Apple" };
                track.Artist = new MusicArtist("Band");
                track.Album = new MusicAlbum("Record", "Band");
                track.Genre = new MusicGenre("Rock");
                track.FilePath = new FilePath(Path.Combine(_root, id == 11 ? "zebra.mp3" : "apple.ogg"));
                library.AddTrack(track);
                all.AddTrack(track, true);
                mix.AddTrack(track, true);
            }
            library.AddPlaylist(all);
            library.AddPlaylist(mix);

            var stream = new MemoryStream();
            // Serialises the library, its playlists and a status for each track under the default
            // device capability into the stream.
            new TLEWriter(library, library.Id, MediaSource.iTunes, DeviceCapability.Default).WriteToTLE(stream, TlePrintOptions.Default);

            var fields = new List<KeyValuePair<TLEFieldId, byte[]>>();
            var buffer = new Torrora.Media.Format.TLE.DataBuffer();
            buffer.setData(stream.ToArray(), 0, (int)stream.Length);
            // Each field is a one-byte tag, a compressed length and that many value bytes, and a
            // zero tag ends the dump.
            for (int tag = buffer.readUnsignedByte(); tag != 0; tag = buffer.readUnsignedByte())
            {
                var value = new byte[buffer.readCompressedInt()];
                buffer.readFully(value);
                fields.Add(new KeyValuePair<TLEFieldId, byte[]>((TLEFieldId)tag, value));
            }
            Func<TLEFieldId, IEnumerable<string>> texts = id => fields.Where(f => f.Key == id).Select(f => Encoding.UTF8.GetString(f.Value));
            // Takes only the last byte of each value, which is enough for the small ids and
            // statuses used here.
            Func<TLEFieldId, IEnumerable<int>> numbers = id => fields.Where(f => f.Key == id).Select(f => (int)f.Value.Last());

            // Tracks are written in title order, so Apple comes before Zebra even though it was
            // added second.
            Assert.Equal(new[] { "Apple", "Zebra" }, texts(TLEFieldId.TrackTitle));
            // TrackStart carries each track's id, so the title order shows up as 12 then 11.
            Assert.Equal(new[] { 12, 11 }, numbers(TLEFieldId.TrackStart));
            // The artist shared by both tracks is written once.
            Assert.Equal(new[] { "Band" }, texts(TLEFieldId.ArtistName));
            Assert.Equal(new[] { "Mix" }, texts(TLEFieldId.PlaylistName));
            // Playlist entries keep the order in which the tracks were added to Mix, not title
            // order.
            Assert.Equal(new[] { 11, 12 }, numbers(TLEFieldId.PlaylistTrackId));
            // The device capability marks the ogg track as one the device cannot play.
            var supported = numbers(TLEFieldId.TrackStatus).Select(n => TleMediaItemStatusConverter.ToMediaItemStatus(n) == MediaItemStatus.SUPPORTED);
            // Statuses follow title order: Apple, the ogg file, is not supported, and Zebra, the
            // mp3, is.
            Assert.Equal(new[] { false, true }, supported);
        }

        [Fact]
        public void TleFileReadThroughOpenReadIsFreeAgainOnceTheReaderIsDisposed()
        {
            var file = Write("library.tle", new byte[] { 5, 0, 0, 0, 1, 42 });

            using (var reader = TleFormat.OpenRead(file))
            {
                Assert.True(reader.NextField());
                Assert.Equal(5, reader.FieldKind);
            }

            // Opening with FileShare.None throws an IOException while any other handle is open, so
            // this line fails the test if disposing the reader left the file open.
            File.Open(file.OriginalPath, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
        }

        [Fact]
        public void LargeMp3sOfOneLengthCompareByTheirTagBlock()
        {
            // Builds an mp3 from an ID3v2.3 header, a 20-byte tag body holding the padded text,
            // and 12001 audio bytes, so every file it makes is 12031 bytes long.
            Func<string, string, byte, FileLocation> mp3 = (name, tagText, audioByte) =>
            {
                // The header is "ID3", version 3.0, no flags, and a syncsafe size of 20.
                var tag = Bytes("ID3").Concat(new byte[] { 3, 0, 0, 0, 0, 0, 20 }).Concat(Bytes(tagText.PadRight(20))).ToArray();
                // Audio starts with a frame sync byte.
                var audio = new byte[] { 0xFF }.Concat(Enumerable.Repeat(audioByte, 12000)).ToArray();
                return new FileLocation(Write(name, tag.Concat(audio).ToArray()));
            };
            var comparer = new TrackComparer();
            var original = mp3("a.mp3", "TIT2 Song", 1);

            // The same tag and the same length with different audio bytes still count as
            // identical.
            Assert.True(comparer.MediaItemsAreIdentical(original, mp3("b.mp3", "TIT2 Song", 2), "mp3"));
            // Changed tag text makes the files differ even though the audio is the same.
            Assert.False(comparer.MediaItemsAreIdentical(original, mp3("c.mp3", "TIT2 Other", 1), "mp3"));
            // A 100-byte file of zeros, with another length and no tag, is not identical.
            Assert.False(comparer.MediaItemsAreIdentical(original, new FileLocation(Write("d.mp3", new byte[100])), "mp3"));
        }

        [Fact]
        public void Mp3TagRangeTakesInAnId3v1TagAtTheEndOfAFileWithNoId3v2Footer()
        {
            var file = new byte[12000];
            // Puts "TAG" exactly 128 bytes before the end, where an ID3v1 tag lives. The rest
            // stays zero, so there is no ID3v2 header at the start.
            Bytes("TAGSong").CopyTo(file, file.Length - 128);

            long tagStart, tagEnd;
            MP3Comparer.FindID3Tags(new MemoryStream(file), out tagStart, out tagEnd);

            // The range is inclusive: for 12000 bytes it runs from 11872 to 11999.
            Assert.Equal(new[] { file.Length - 128L, file.Length - 1L }, new[] { tagStart, tagEnd });
        }
    }
}
