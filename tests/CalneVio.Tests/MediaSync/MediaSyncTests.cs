/*
 * Exercises syncing media between the desktop and a phone. Several tests build the phone's change
 * file in memory with Record and BigEndian, parse it with DeviceChanges and check the tracks and
 * playlists read back. Others write retained changes back out, or apply the changes to a Windows
 * Media Player library file named by the WMP_LIBRARY variable. The rest drive the path assigners,
 * the reduced library builder, music selectors, album art bookkeeping and the import services,
 * reaching private members through reflection and replacing interfaces with InterfaceDouble
 * objects or a RealProxy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using CalneVio.Tests.Shell;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Events;
using Microsoft.Practices.Unity;
using Torrora.Common.Filesystem;
using Torrora.Media;
using Torrora.Media.Device;
using Torrora.Media.Format;
using Torrora.Media.Music;
using Torrora.Media.Source;
using Torrora.Media.Source.WindowsMedia;
using Torrora.Media.Sync;
using Torrora.Media.Sync.MobileMediaSync;
using Torrora.Media.Sync.SyncControllers;
using Torrora.Media.Sync.SyncEngine;
using Torrora.Media.Sync.SyncNodes;
using Torrora.Media.Sync.SyncProviders;
using Torrora.Media.Sync.SyncProviders.Desktop.Source.Music;
using Torrora.Media.Sync.SyncProviders.Device.Destination;
using Torrora.Media.Sync.SyncProviders.Device.Destination.Music;
using Torrora.Media.Sync.SyncSets.Components.Filter.Music;
using Torrora.Media.Transport.Commands;
using WMPLib;
using Xunit;

namespace CalneVio.Tests.MediaSync
{
    public class MediaSyncTests
    {
        // The phone's change file: a one-byte tag, a compressed length, then a big-endian payload.
        private static void Record(Stream stream, byte tag, byte[] payload)
        {
            // Each record is the tag byte, one length byte and then the payload. A payload of 256
            // bytes or more would have its length cut to the low eight bits; none in this file is
            // longer than 9 bytes.
            stream.WriteByte(tag);
            stream.WriteByte((byte)payload.Length);
            stream.Write(payload, 0, payload.Length);
        }

        /// <summary>
        /// Writes value into size bytes, most significant first, by filling from the last index and
        /// shifting right eight bits on each pass: BigEndian(42, 8) gives seven zero bytes followed
        /// by 42. Higher bytes that do not fit are dropped.
        /// </summary>
        private static byte[] BigEndian(long value, int size)
        {
            var bytes = new byte[size];
            for (int i = size - 1; i >= 0; i--, value >>= 8)
            {
                bytes[i] = (byte)value;
            }
            return bytes;
        }

        [Fact]
        public void PhoneChangesGivePlayCountsRenamesAndPlaylistAdditions()
        {
            // Track records (tags 100, 129 and 136) come before playlist records (200, 209, 205,
            // 210 and 207); the asserts expect each record to apply to the track or playlist
            // record written before it.
            var file = new MemoryStream();
            Record(file, 100, BigEndian(42, 8));              // track 42
            Record(file, 129, BigEndian(3, 4));               // played 3 times before
            Record(file, 136, BigEndian(5, 4));               // now 5
            Record(file, 200, BigEndian(7, 8));               // playlist 7
            Record(file, 209, Encoding.UTF8.GetBytes("Old"));
            Record(file, 205, Encoding.UTF8.GetBytes("Road trip"));
            Record(file, 210, BigEndian(2, 4));               // at index 2
            Record(file, 207, BigEndian(42, 8));              // track 42 added
            Record(file, 99, new byte[] { 1, 2, 3 });          // a record of a later version is skipped
            // Rewinds the stream so ReadChanges starts at the first record.
            file.Position = 0;

            var changes = new DeviceChanges();
            changes.ReadChanges(file);

            // Changed tracks and playlists are keyed by the ids in their 100 and 200 records.
            DeviceTrackInfo track = changes.DeviceChangedTracks[42];
            Assert.Equal(3, track.OriginalPlayCount);
            Assert.Equal(5, track.NewPlayCount);
            DevicePlaylistInfo playlist = changes.DeviceChangedPlaylists[7];
            Assert.Equal("Old", playlist.OriginalName);
            Assert.Equal("Road trip", playlist.NewName);
            // The index record 210 and the add record 207 combine into one change: add track 42 at
            // index 2.
            DevicePlaylistChange added = playlist.Changes.Single();
            Assert.True(added.ChangeAdd);
            Assert.Equal(2, added.Index);
            Assert.Equal(42, added.TrackId);
        }

        [Fact]
        public void PlaylistRenamedOnThePhoneIsRenamedInWindowsMediaPlayer()
        {
            // Uses a unique temp file for each test, so two runs never share a library.
            var library = Path.Combine(Path.GetTempPath(), "wmp-" + Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(library, "<library version=\"12.0.7601.17514\"><playlist name=\"Old\" /></library>");
            Environment.SetEnvironmentVariable("WMP_LIBRARY", library);
            var file = new MemoryStream();
            Record(file, 200, BigEndian(7, 8));               // playlist 7
            Record(file, 209, Encoding.UTF8.GetBytes("Old"));
            Record(file, 205, Encoding.UTF8.GetBytes("Road trip"));
            file.Position = 0;
            var changes = new DeviceChanges();
            changes.ReadChanges(file);
            var music = new MusicLibrary();
            // The desktop music library holds playlist 7 under its old name, which matches the
            // change file's original name.
            music.AddPlaylist(new MusicPlaylist(new IntegerPlaylistId(7), "Old", true));

            // Nothing registers the player's listener, so the one the container makes hosts no player control and
            // the updater opens the player itself; the test gives none, as a WinForms control needs a display on Mono.
            var container = new UnityContainer();
            container.RegisterInstance<WindowsMediaPlayerListener>(null);
            // Applying the rename is expected to return an empty collection.
            Assert.Empty(new WmpUpdater().ApplySourceChanges(changes, music, container));

            // A new player object, created after the update, shows the player's playlists: none
            // named Old is left and one named Road trip exists.
            var wmp = new WindowsMediaPlayerClass();
            Assert.Equal(0, wmp.playlistCollection.getByName("Old").count);
            Assert.Equal(1, wmp.playlistCollection.getByName("Road trip").count);
            // Changes to a library of neither player are skipped.
            Assert.Null(MobileChangeHandler.ApplyMobileMediaChanges(changes, null, MediaSource.MusicDesktop, music, new UnityContainer()));
            Environment.SetEnvironmentVariable("WMP_LIBRARY", null);
            File.Delete(library);
        }

        [Fact]
        public void PlaysOnThePhoneAreAddedOnceToWindowsMediaPlayersPlayCount()
        {
            // The desktop track already counts 10 plays, the same as the WMP entry.
            MusicTrack track = Track(42);
            track.PlayCount = 10;
            string song = track.Location.FullPath.OriginalPath;
            var library = Path.Combine(Path.GetTempPath(), "wmp-" + Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(library, "<library version=\"12.0.7601.17514\"><media name=\"Track 42\" sourceURL=\"" + song +
                "\"><attribute name=\"MediaType\" value=\"audio\" /><attribute name=\"UserPlayCount\" value=\"10\" /></media></library>");
            Environment.SetEnvironmentVariable("WMP_LIBRARY", library);
            var file = new MemoryStream();
            Record(file, 100, BigEndian(42, 8));              // track 42
            Record(file, 129, BigEndian(10, 4));              // synced with the library's 10 plays
            Record(file, 136, BigEndian(13, 4));              // played 3 times on the phone since
            file.Position = 0;
            var changes = new DeviceChanges();
            changes.ReadChanges(file);
            var music = new MusicLibrary();
            music.AddTrack(track);

            var container = new UnityContainer();
            container.RegisterInstance<WindowsMediaPlayerListener>(null);
            // The phone's 3 new plays (13 minus the 10 it synced with) are added to the player's
            // 10, giving 13; counting them twice would give 16.
            Assert.Empty(new WmpUpdater().ApplySourceChanges(changes, music, container));

            var wmp = new WindowsMediaPlayerClass();
            // Looks the media up by its source URL, which is the track's file path, and reads the
            // play count back as a string.
            Assert.Equal("13", wmp.mediaCollection.getByAttribute("SourceURL", song)[0].getItemInfo("UserPlayCount"));
            Environment.SetEnvironmentVariable("WMP_LIBRARY", null);
            File.Delete(library);
        }

        [Fact]
        public void PictureSyncFindsNoImportMapOnceTheImportCoordinatorIsDisposed()
        {
            // The import service double is given each member the coordinator may use by name: null
            // for the event accessors and None for the failure reason.
            var import = InterfaceDouble<IFsdsImportService>.With(new Dictionary<string, object>
            {
                { "add_RefreshComplete", null }, { "add_RefreshFailed", null }, { "remove_RefreshComplete", null },
                { "remove_RefreshFailed", null }, { "ServiceRefreshFailureReason", ServiceRefreshFailedReason.None }
            });
            var coordinator = new FsdsServiceCoordinator(InterfaceDouble<IFsdsSyncService>.With(new Dictionary<string, object>()), import);
            // The coordinator is disposed before the query, so the call below runs against one
            // that has already shut down.
            coordinator.Dispose();

            // Asked on a thread of its own, so a call that never returns fails the test instead of stopping the run.
            IDictionary<IFilePath, IFilePath> map;
            // Passes 1000 as the call's own wait limit.
            var call = System.Threading.Tasks.Task.Run(() => coordinator.TryGetOriginalImportMap(out map, 1000));
            // Wait(10000) allows ten seconds before the test counts the call as hung.
            Assert.True(call.Wait(10000));
            // The disposed coordinator is expected to report that it has no import map.
            Assert.False(call.Result);
        }

        [Fact]
        public void TruncatedChangeFileIsRefused()
        {
            var file = new MemoryStream();
            // Tag 100 with a length of 8 promises an eight-byte track id.
            file.WriteByte(100);
            file.WriteByte(8);
            file.Write(BigEndian(42, 8), 0, 4);               // only half of the track id arrived
            file.Position = 0;

            // Reading runs out of data inside the record and must throw FileCorruptedException
            // instead of returning partial changes.
            Assert.Throws<FileCorruptedException>(() => new DeviceChanges().ReadChanges(file));
        }

        // A phone whose music folder leaves no room for the names of the playlist's tracks.
        private sealed class TrackPathTooLongAssigner : Torrora.Media.Device.PathAssignment.IPathAssigner
        {
            public IFullPath GetPathOnDevice(IMediaItem mediaItem, bool avoidDiskChecks, IFolderPath preferredParentFolder)
            {
                // Every music track fails path assignment with PathTooLongException; anything
                // else, such as the playlist, gets a fixed .m3u path under the temp Playlists
                // folder.
                if (mediaItem is IMusicTrack)
                {
                    throw new PathTooLongException();
                }
                return new FilePath(Path.Combine(Path.GetTempPath(), "Playlists", "Road trip.m3u"));
            }

            /// <summary>
            /// Records nothing, because the test does not look at used paths.
            /// </summary>
            public void SetUsedPath(IMediaItem item, IFullPath existingPath)
            {
            }
        }

        [Fact]
        public void DesktopPlaylistWithATrackTooLongForThePhoneIsWrittenWithoutIt()
        {
            var playlist = new MusicPlaylist(new IntegerPlaylistId(7), "Road trip", true);
            playlist.AddTrack(Track(42), true);
            // The phone's music data source is a double whose Library is an empty MusicLibrary,
            // and the phone node returns it from GetDataSource.
            var phoneMusic = InterfaceDouble<IDataSource>.With(new Dictionary<string, object> { { "Library", new MusicLibrary() } });
            var phone = InterfaceDouble<INode>.With(new Dictionary<string, object> { { "GetDataSource", phoneMusic } });
            var context = new SyncContext(null, phone, MediaSource.Music, MediaSource.MusicSynced, true);
            // One sync work item for the playlist, with the sync engine as its origin.
            var work = new ScheduledWork(MediaSource.Music, new[] { new NodeWorkItem(WorkType.Sync, playlist) }, null,
                WorkOrigin.SyncEngine, context);

            // The assigner above fails for the track, so only the playlist can get a path.
            work.GenerateCommands(new TrackPathTooLongAssigner(), null, null);

            // Single requires exactly one work description, so the failed track adds none and the
            // playlist is still written as a copy.
            Assert.IsType<CopyCommandEx>(work.WorkDescriptions.Single().Command);
        }

        [Fact]
        public void PlaylistDeleteKeptForTheNextSyncIsReadBackAsADelete()
        {
            var file = new MemoryStream();
            Record(file, 206, BigEndian(7, 8));               // playlist 7 deleted on the phone
            file.Position = 0;
            var changes = new DeviceChanges();
            changes.ReadChanges(file);
            // Marks the delete to be kept, so the retained-changes writer includes it.
            changes.DeviceDeletedPlaylists[7].RetainDeleteChange = true;
            var kept = new MemoryStream();
            // Writes the retained changes into a fresh stream.
            changes.WriteRetainedChangesToDevice(kept);

            var reread = new DeviceChanges();
            // ToArray copies the whole written buffer, so the reread starts at its first byte
            // whatever the writer's position was.
            reread.ReadChanges(new MemoryStream(kept.ToArray()));
            Assert.True(reread.DeviceDeletedPlaylists.ContainsKey(7));
            // The kept delete comes back as a delete and not as a changed playlist.
            Assert.Empty(reread.DeviceChangedPlaylists);
        }

        [Fact]
        public void PlaylistNameThatFitsOnlyUnderTheMusicFolderIsShortened()
        {
            var music = new FolderPath(Path.Combine(Path.GetTempPath(), "music"));
            var assigner = new DevicePlaylistPathAssigner(music, new IntegerLibraryId(42), new FileExistsFileIdentityDetector());
            // Under the music folder the path takes 244 characters; under Playlists\2a it would take 257.
            var playlist = new MusicPlaylist(new IntegerPlaylistId(7), new string('a', 239 - music.OriginalPath.Length), true);

            // The name length is tied to the music folder's length, so the expected totals hold
            // for any temp path: with a 30-character music folder the name is 209 characters long.
            IFullPath path = assigner.GetPathOnDevice(playlist, null, true);

            // The assigned path must not exceed 252 characters, so the name is shortened to fit
            // under Playlists\2a.
            Assert.InRange(path.OriginalPath.Length, 0, 252);
            Assert.StartsWith(music.Combine<IFolderPath>("Playlists", "2a").OriginalPath, path.OriginalPath);
        }

        [Fact]
        public void FolderPeekedAtBeforeItIsPlacedCountsAsUsed()
        {
            var device = new FolderPath(Path.Combine(Path.GetTempPath(), "device"));
            var assigner = new FsdsPathAssigner(device, false, MediaSource.Picture, new FileExistsFileIdentityDetector(), null, false);
            var holiday = new LibraryFolder(new FolderPath(Path.Combine(Path.GetTempPath(), "a", "Holiday")), true);

            // The peek comes first and the placement second; the test checks that this order still
            // marks the path as used.
            assigner.PeekGetPathOnDevice(holiday, null);
            IFullPath placed = assigner.GetPathOnDevice(holiday, null, false);

            // A used folder path is what keeps another folder of the same name from taking it.
            Assert.True(assigner.IsPathUsed(placed));
        }

        /// <summary>
        /// Builds a tagged track located at temp/music/id.mp3, with no play count set.
        /// </summary>
        private static MusicTrack Track(long id)
        {
            var track = new MusicTrack
            {
                Id = new IntegerTrackId(id),
                Title = "Track " + id,
                Artist = new MusicArtist("Band"),
                AlbumArtist = new MusicArtist("Band"),
                Album = new MusicAlbum("Album", "Band"),
                Genre = new MusicGenre("Rock"),
            };
            track.SetLocation(Path.Combine(Path.GetTempPath(), "music", id + ".mp3"));
            return track;
        }

        [Fact]
        public void PhoneLibraryKeepsTheSelectionWithinTheTrackLimit()
        {
            var library = new MusicLibrary();
            var tracks = Enumerable.Range(1, 8).Select(i => Track(i)).ToList();
            tracks.ForEach(library.AddTrack);
            // Selects the tracks with ids 2 and 7, which sit at list indexes 1 and 6.
            var selected = new List<IMusicTrack> { tracks[1], tracks[6] };

            // A limit of 4 tracks for a library of 8.
            var builder = new ReducedMusicLibraryBuilder(library, new MusicMediaCompatibility(DeviceCapability.Default),
                new TrackChooser(), 4);
            IMusicLibrary reduced = builder.Build(selected);

            // The reduced library keeps both selected tracks and may add more, up to the limit of
            // 4.
            Assert.InRange(reduced.TrackCount, 2, 4);
            var ids = reduced.Tracks.Select(t => t.Id.AsInt64).ToList();
            Assert.Contains(2L, ids);
            Assert.Contains(7L, ids);
            // With a limit of 8, the library's full track count, the builder returns the library
            // itself and not a reduced copy.
            Assert.Same(library, new ReducedMusicLibraryBuilder(library, new MusicMediaCompatibility(DeviceCapability.Default),
                new TrackChooser(), 8).Build(selected));
        }

        // A library of tracks 1 and 2 with playlist 7 holding track 1; the selector starts as a started selector
        // does, and the source reports the given change of playlist 7, which then holds the given tracks.
        private static SelectionChangedEventArgs ChangePlaylist(Func<DataSource, IUnityContainer, MusicSelector> newSelector,
            bool selectTrack, Torrora.Media.Library.ListChangeType type, long trackId, int refCountDiff, params long[] updatedTrackIds)
        {
            var source = new EmptyDataSource<MusicLibrary>(MediaSource.MusicDesktop);
            var library = (MusicLibrary)source.Library;
            library.AddTrack(Track(1));
            library.AddTrack(Track(2));
            var playlist = new MusicPlaylist(library, new IntegerPlaylistId(7), "Road trip", true, false);
            playlist.AddTrack(new IntegerTrackId(1), true);
            library.AddPlaylist(playlist);
            var container = new UnityContainer();
            container.RegisterInstance<IEventAggregator>(new EventAggregator());
            // The test's factory makes the selector, which selects playlist 7, and also track 1
            // when selectTrack is set.
            MusicSelector selector = newSelector(source, container);
            selector.SelectItem(playlist);
            if (selectTrack)
            {
                selector.SelectItem(library.Tracks.First(t => t.Id.AsInt64 == 1));
            }
            // Sets the private _isInitialized flag by reflection; if the field is renamed,
            // GetField returns null and the SetValue call throws a NullReferenceException.
            typeof(MusicSelector).GetField("_isInitialized", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(selector, true);
            SelectionChangedEventArgs reported = null;
            // Keeps the last SelectionChanged arguments; reported stays null if the event is not
            // raised.
            selector.SelectionChanged += (sender, e) => reported = e;

            var updated = new MusicLibrary();
            var updatedPlaylist = new MusicPlaylist(updated, new IntegerPlaylistId(7), "Road trip", true, false);
            // Union drops repeats and always adds track 2: ids 1, 2, 2 give tracks 1 and 2, and no
            // ids give track 2 alone.
            foreach (long id in updatedTrackIds.Union(new[] { 2L }))
            {
                updated.AddTrack(Track(id));
            }
            // The playlist, unlike the library, keeps repeated ids, so the ids 1, 2, 2 put track 2
            // in it twice.
            foreach (long id in updatedTrackIds)
            {
                updatedPlaylist.AddTrack(new IntegerTrackId(id), true);
            }
            updated.AddPlaylist(updatedPlaylist);
            var change = new Torrora.Media.Library.ListStructureChange { ChangeType = type, ListId = playlist.Id };
            change.MediaItemsRefCountDiff[new IntegerTrackId(trackId)] = refCountDiff;
            // The old provider is the library the selector started from, and the updated one is
            // the library just built.
            var args = new LibraryStructureChangeEventArgs { OldProvider = library, UpdatedProvider = updated };
            args.DetectedChanges.Add(change);
            // Invokes the non-public RaiseLibraryStructureChanged on the DataSource base, so the
            // selector hears the change as it would from the source.
            typeof(DataSource).GetMethod("RaiseLibraryStructureChanged", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(source, new object[] { args });
            return reported;
        }

        [Fact]
        public void TrackAddedTwiceToASelectedPlaylistIsReportedSelected()
        {
            // Playlist 7 goes from track 1 to tracks 1, 2, 2, reported as ContentsAdded with a
            // reference count diff of +2 for track 2, and track 2 is the one reported as newly
            // selected.
            SelectionChangedEventArgs reported = ChangePlaylist((source, container) => new MusicSelectorCollections(source, container),
                false, Torrora.Media.Library.ListChangeType.ContentsAdded, 2, 2, 1, 2, 2);

            Assert.Equal(new[] { 2L }, reported.SelectedItems<IMusicTrack>().Select(t => t.Id.AsInt64));
        }

        [Fact]
        public void SelectedTrackGoneFromTheLibraryIsReportedDeselected()
        {
            // Track 1 is selected both directly and through playlist 7; the updated playlist is
            // empty and the updated library holds only track 2.
            SelectionChangedEventArgs reported = ChangePlaylist((source, container) => new MusicSelectorTracks(source, container),
                true, Torrora.Media.Library.ListChangeType.ContentsRemoved, 1, -1);

            Assert.Equal(new[] { 1L }, reported.DeselectedItem<IMusicTrack>().Select(t => t.Id.AsInt64));
        }

        [Fact]
        public void AlbumArtStaysWhileAQualifyingTrackOfTheAlbumRemains()
        {
            // All three tracks share the album Album by Band; only the first two carry art to
            // copy, and both use the same file.
            MusicTrack first = Track(1), second = Track(2), withoutArt = Track(3);
            foreach (MusicTrack track in new[] { first, second })
            {
                track.CopyAlbumArt = true;
                track.ArtFilePath = new FilePath(Path.Combine(Path.GetTempPath(), "art.jpg"));
            }
            var candidates = new AlbumArtCandidates();
            IMusicTrack referenced;

            // The first qualifying track adds the album, the second finds it already there, and
            // the track without art to copy is turned away.
            Assert.True(candidates.TryAddAlbumForTrack(first));
            Assert.False(candidates.TryAddAlbumForTrack(second));
            Assert.False(candidates.TryAddAlbumForTrack(withoutArt));
            // Removing a track that never qualified, or removing the first while the second still
            // qualifies, keeps the album; removing the second then takes it out and hands back the
            // first track.
            Assert.False(candidates.TryRemoveAlbumForTrack(withoutArt, out referenced));
            Assert.False(candidates.TryRemoveAlbumForTrack(first, out referenced));
            Assert.True(candidates.TryRemoveAlbumForTrack(second, out referenced));
            Assert.Same(first, referenced);
        }

        // A drive whose every read fails as a drive that is not ready does.
        private sealed class NotReadyMediaPaths : System.Runtime.Remoting.Proxies.RealProxy
        {
            /// <summary>
            /// Passing IMediaPaths to the base makes the transparent proxy castable to that
            /// interface.
            /// </summary>
            public NotReadyMediaPaths() : base(typeof(IMediaPaths))
            {
            }

            public override System.Runtime.Remoting.Messaging.IMessage Invoke(System.Runtime.Remoting.Messaging.IMessage message)
            {
                // Every member call on the proxy, property reads included, ends here and throws.
                throw new CardNotReadyException();
            }
        }

        // The stand-in's throw passes through remoting, which carries only serializable exceptions.
        [Serializable]
        private sealed class CardNotReadyException : DriveNotReadyException
        {
            public CardNotReadyException()
            {
            }

            /// <summary>
            /// The serialization constructor lets the exception be rebuilt on the far side of the
            /// remoting call.
            /// </summary>
            private CardNotReadyException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            {
            }
        }

        [Fact]
        public void CameraItemOnACardAfterADriveNotReadyIsImportable()
        {
            // Paths answer themselves, as the Windows path calls are not here.
            var camera = InterfaceDouble<IFolderPath>.With(new Dictionary<string, object> { { "Equals", true } });
            // Every read of the first drive's media paths throws; the second drive, the card, has
            // camera picture and video folders that equal the camera double.
            var notReady = InterfaceDouble<IGallaViaDriveInfo>.With(new Dictionary<string, object>
                { { "MediaPaths", (IMediaPaths)new NotReadyMediaPaths().GetTransparentProxy() } });
            var card = InterfaceDouble<IGallaViaDriveInfo>.With(new Dictionary<string, object>
                { { "MediaPaths", InterfaceDouble<IMediaPaths>.With(new Dictionary<string, object> { { "CameraPictureFolderPath", camera }, { "CameraVideoFolderPath", camera } }) } });
            var device = InterfaceDouble<IGallaViaInfo>.With(new Dictionary<string, object>
                { { "AreCameraPicturesDiscoverable", true }, { "AreCameraVideosDiscoverable", true }, { "Drives", new[] { notReady, card } } });
            // The item sits directly in the camera folder, because its parent is the camera
            // double.
            var item = InterfaceDouble<IFsdsFileItem>.With(new Dictionary<string, object>
                { { "FilePath", InterfaceDouble<IFilePath>.With(new Dictionary<string, object> { { "IsRoot", false }, { "Parent", camera } }) } });

            foreach (var type in new[] { typeof(PictureImportService), typeof(VideoImportService) })
            {
                // Created without running a constructor; only the two fields set below hold
                // values.
                var service = (FsdsImportService)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(type);
                typeof(SyncService).GetField("_deviceManager", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(service,
                    InterfaceDouble<IDeviceService>.With(new Dictionary<string, object> { { "CurrentDevice", device } }));
                // The test expects the first drive, which is not ready, to be passed over and the
                // item to be found in the card's camera folder.
                typeof(FsdsImportService).GetField("_isOnlyCameraItemsVisible", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(service, true);

                // The type name is the failure message, so it shows which of the two services
                // refused the item.
                Assert.True(service.IsImportableItem(item), type.Name);
            }
        }

        [Fact]
        public void FreshServiceStateMachineCanStartOnce()
        {
            var machine = new SyncServiceStateMachine();

            // A new machine starts on the first attempt and refuses a second.
            Assert.True(machine.AttemptToStart());
            Assert.False(machine.AttemptToStart());
        }
    }
}
