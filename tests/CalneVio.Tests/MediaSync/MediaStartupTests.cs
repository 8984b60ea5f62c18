/*
 * Runs the media start-up task that BBMusicSyncAPI's constructor builds, inside a Unity container
 * holding a configuration service, an event aggregator and a device manager double, then inspects
 * the music and video services the API returns. The tests point the library lookups at files in a
 * temporary folder through the WMP_LIBRARY and ITUNES_LIBRARY variables. Dispose clears both
 * variables, resets the stored default music source to 0 and deletes the folder, so no setting
 * carries over to the next test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using CalneVio.Services.Configuration;
using CalneVio.Services.Device;
using CalneVio.Services.DeviceManager;
using CalneVio.Tests.Services;
using CalneVio.Tests.Shell;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Events;
using Microsoft.Practices.Unity;
using Torrora.Application.Utilities;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;
using Torrora.Media;
using Torrora.Media.FileSystem;
using Torrora.Media.Sync;
using Xunit;
using Task = CalneVio.Services.Tasks.Task;

namespace CalneVio.Tests.MediaSync
{
    // The media start-up task as MediaSyncApplication.InitializeApplication makes it (new BBMusicSyncAPI) in a
    // container holding what the Shell and device modules register. BBMusicSyncAPI.Startup would run the task, but under
    // Mono it stops before it (MobileMediaSyncDeviceSynchronizer.cs:123-124 reads the Windows common program files
    // folder, which Mono leaves empty), so the test runs the task the constructor built.
    public class MediaStartupTests : IDisposable
    {
        private readonly string _root = TempFolderFileSystem.CreateFolder();

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("WMP_LIBRARY", null);
            Environment.SetEnvironmentVariable("ITUNES_LIBRARY", null);
            RegistryManagerMediaSync.SetDefaultMusicSource(0);
            Directory.Delete(_root, true);
        }

        private BBMusicSyncAPI RunStartupTask()
        {
            string data = MediaSyncConstantFolders.ApplicationData.OriginalPath;
            // The application-data folder is mapped onto the temporary file system and created
            // before the API is built.
            Win32FileSystemFactory.Instance.Register(new TempFolderFileSystem(), data);
            Directory.CreateDirectory(data);
            var container = new UnityContainer();
            container.RegisterInstance(new ConfigurationService(new ConfigurationManager(), new FolderPath(_root)));
            container.RegisterInstance<IEventAggregator>(new EventAggregator());
            // CurrentDevice answers null and KnownDevices an empty array, so start-up sees no
            // current or known device.
            container.RegisterInstance(InterfaceDouble<IDeviceManager>.With(new Dictionary<string, object>
                { { "CurrentDevice", null }, { "KnownDevices", new IDevice[0] }, { "RegisterDeviceLoginHandler", null } }));
            var api = new BBMusicSyncAPI(container);
            // The task is private to the API, so it is read from its field by reflection; a null
            // FailureReason after Run means it did not fail.
            var task = (Task)typeof(BBMusicSyncAPI).GetField("_serviceStartupTask", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(api);
            task.Run();
            Assert.Null(task.FailureReason);
            return api;
        }

        // (iTunes' own preference file is read through the Win32 file API, so its library is found on Windows only.)
        [Fact]
        public void OnAFreshProfileTheMusicLibraryFoundBecomesTheStoredSource()
        {
            // A stored source of 0 leaves start-up to choose the source from what it detects.
            RegistryManagerMediaSync.SetDefaultMusicSource(0);
            var library = Path.Combine(_root, "library.xml");
            File.WriteAllText(library, "<library version=\"12.0.7601.17514\"><media name=\"a.mp3\" sourceURL=\"C:\\Music\\a.mp3\"><attribute name=\"MediaType\" value=\"audio\" /></media></library>");
            Environment.SetEnvironmentVariable("WMP_LIBRARY", library);
            // none.xml is never written, so only the library named by WMP_LIBRARY can be found.
            Environment.SetEnvironmentVariable("ITUNES_LIBRARY", Path.Combine(_root, "none.xml"));

            MusicService music = RunStartupTask().GetService<MusicService>();

            // The detected source is both set on MusicService and stored through
            // RegistryManagerMediaSync.
            Assert.Equal(MediaSource.WMP, music.DefaultMusicSource);
            Assert.Equal((int)MediaSource.WMP, RegistryManagerMediaSync.GetDefaultMusicSource());
            Assert.Equal(DataSourceStatus.Success, music.DataSourceDetectors[MediaSource.WMP].Status);
        }

        [Fact]
        public void WithTranscodingOffAVideoKeepsItsLastKnownStatus()
        {
            // Both variables name a missing file, so neither library is found.
            Environment.SetEnvironmentVariable("WMP_LIBRARY", Path.Combine(_root, "none.xml"));
            Environment.SetEnvironmentVariable("ITUNES_LIBRARY", Path.Combine(_root, "none.xml"));
            VideoSyncService videos = RunStartupTask().GetService<VideoSyncService>();
            // The folder only has to supply an Id for the file item to be built; clip.mp4 is never
            // created.
            var folder = InterfaceDouble<IMediaItemProvider>.With(new Dictionary<string, object> { { "Id", new IntegerFsdsListId(1) } });
            var clip = new FsdsFileItem(folder, new FilePath(Path.Combine(_root, "clip.mp4")), null, new IntegerFsdsFileItemId(1))
            {
                LastKnownDestinationStatus = MediaItemStatusDestination.Supported
            };

            Assert.False(videos.IsOptimizationOn);
            // With optimization off, a clip whose destination status is Supported comes out as
            // Valid.
            Assert.Equal(MediaItemStatus.Valid, videos.IsItemSupportedForSync(clip));
        }
    }
}
