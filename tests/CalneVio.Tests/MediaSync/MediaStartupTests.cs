using System;
using System.Collections.Generic;
using System.IO;
using CalneVio.Tests.Services;
using Microsoft.Practices.Composite.Presentation.Events;
using Torrora.Application.Utilities;
using Torrora.Media;
using Torrora.Media.Source;
using Torrora.Media.Source.iTunes;
using Torrora.Media.Source.WindowsMedia;
using Torrora.Media.Sync;
using Xunit;

namespace CalneVio.Tests.MediaSync
{
    // The media start-up task's first step (DataSourceDetectorLoader.LoadMusicDetectors): the music detectors are
    // registered under their sources, then MusicSourceSettings picks the default from the stored setting. The whole
    // BBMusicSyncAPI does not start under Mono (its services register WPF commands).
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

        // (iTunes' own preference file is read through the Win32 file API, so its library is found on Windows only.)
        [Fact]
        public void OnAFreshProfileTheMusicLibraryFoundBecomesTheStoredSource()
        {
            const MediaSource player = MediaSource.WMP;
            RegistryManagerMediaSync.SetDefaultMusicSource(0);
            var library = Path.Combine(_root, "library.xml");
            File.WriteAllText(library, "<library version=\"12.0.7601.17514\"><media name=\"a.mp3\" sourceURL=\"C:\\Music\\a.mp3\"><attribute name=\"MediaType\" value=\"audio\" /></media></library>");
            Environment.SetEnvironmentVariable("WMP_LIBRARY", library);
            Environment.SetEnvironmentVariable("ITUNES_LIBRARY", Path.Combine(_root, "none.xml"));

            var events = new EventAggregator();
            var detectors = new Dictionary<MediaSource, IDataSourceDetector> { { MediaSource.Device, new NullDetector() } };
            var iTunes = new ITunesDetector(events);
            iTunes.InitializeLibraryInfo();
            detectors.Add(MediaSource.iTunes, iTunes);
            var wmp = new WMPDetector(events);
            wmp.InitializeLibraryInfo();
            detectors.Add(MediaSource.WMP, wmp);

            var settings = new MusicSourceSettings(detectors);

            Assert.Equal(player, settings.DefaultMusicSource);
            Assert.Equal((int)player, RegistryManagerMediaSync.GetDefaultMusicSource());
            // The music service loads the default source through its detector (MusicService.LoadDataSource).
            Assert.Equal(DataSourceStatus.Success, detectors[settings.DefaultMusicSource].Status);
        }
    }
}
