using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using CalneVio.Tests.Services;
using CalneVio.Tests.Shell;
using CalneVioHelper.Media;
using Microsoft.Practices.Composite.Presentation.Events;
using Microsoft.Practices.Unity;
using Torrora.Application.Utilities;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;
using Torrora.Common.Filesystem.Native;
using Torrora.Media;
using Torrora.Media.MobileMediaSync;
using Torrora.Media.Source;
using Torrora.Media.Source.iTunes;
using Torrora.Media.Source.Music;
using Xunit;

namespace CalneVio.Tests.HelperMedia
{
    // The helper's Wi-Fi music server answering a device over HTTP (the listener keeps its own URL, port 4481; the
    // device's requests go to the loopback address). The server is asked for directly: its pipe host is Windows only.
    // The iTunes data source is made here as ITunesDetector makes it, from the iTunes library file, because under Mono
    // the detector finds that file through iTunes' preference file and the file watcher asks for the file's parent,
    // both through kernel32 (Torrora.Common.Filesystem's Win32 file system and path operations); the WMP library does not load under Mono
    // (WMPDataSourceLoader starts from the common music folder, which Mono leaves empty).
    public class MediaServerTests : IDisposable
    {
        private const string Pin = "2A7C11F3";
        private static readonly string Token = Convert.ToBase64String(new byte[40]);
        private readonly string _root = TempFolderFileSystem.CreateFolder();
        private readonly string _deviceFolder = MediaSyncConstantFolders.PerDeviceApplicationData.Combine(Pin).OriginalPath;

        public void Dispose()
        {
            RegistryManagerMediaSync.DeleteDeviceWmsKey(Pin);
            Directory.Delete(_deviceFolder, true);
            Directory.Delete(_root, true);
        }

        private static HttpWebResponse AskAsTheDevice(string path, int rangeStart = -1, int rangeEnd = -1)
        {
            var request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:4481/mediasync/" + path);
            if (rangeStart >= 0)
            {
                request.AddRange(rangeStart, rangeEnd);
            }
            request.Proxy = null;
            request.Timeout = 10000;
            request.Headers["x-mediasync-client-id"] = Pin;
            request.Headers["x-mediasync-client-auth"] = Token;
            try
            {
                return (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e) when (e.Response != null)
            {
                return (HttpWebResponse)e.Response;
            }
        }

        [Fact]
        public void ADeviceIsServedTheTracksOfTheChosenLibraryOverHttp()
        {
            // The device is Wi-Fi enabled and holds the token the USB sync gave it (DeviceAuthenticator's files).
            RegistryManagerMediaSync.SetWmsEnabledSetting(Pin, true);
            Win32FileSystemFactory.Instance.Register(new TempFolderFileSystem(), _deviceFolder);
            Directory.CreateDirectory(_deviceFolder);
            File.WriteAllText(Path.Combine(_deviceFolder, "0.psk"), Token);

            // iTunes names its tracks by file URLs; one in a folder named like a drive is read as a local path.
            var song = Path.Combine(Directory.CreateDirectory(Path.Combine(_root, "C:")).FullName, "a.mp3");
            var bytes = new byte[] { 1, 2, 3, 4, 5, 6, 7 };
            File.WriteAllBytes(song, bytes);
            var file = Path.Combine(_root, "iTunes Music Library.xml");
            File.WriteAllText(file, "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<plist version=\"1.0\">\n<dict>\n" +
                "<key>Library Persistent ID</key>\n<string>00000000000ABCDE</string>\n<key>Tracks</key>\n<dict>\n<key>101</key>\n<dict>\n" +
                "<key>Track ID</key>\n<integer>101</integer>\n<key>Name</key>\n<string>Song A</string>\n<key>Artist</key>\n<string>Band</string>\n" +
                "<key>Persistent ID</key>\n<string>00000000000000A1</string>\n<key>Track Type</key>\n<string>File</string>\n" +
                "<key>Location</key>\n<string>file://localhost" + song + "</string>\n</dict>\n</dict>\n</dict>\n</plist>");
            var aggregator = new EventAggregator();
            var watcher = InterfaceDouble<IDataSourceChangeWatcher>.With(new Dictionary<string, object> { { "add_DataSourceChanged", null }, { "Dispose", null } });
            var iTunes = new ITunesDataSource(new MusicLibraryChangeDetector(), new MusicLibraryModifier(), new ITunesXmlDataSourceLoader(new FilePath(file)), watcher, aggregator);
            iTunes.LoadDataSource(CancellationToken.None);
            var loader = new DataSourceLoader(aggregator);
            typeof(DataSourceLoader).GetField("_iTunesDataSource", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(loader, iTunes);
            var container = new UnityContainer();
            container.RegisterInstance(loader);

            using (var server = new MediaServer(container))
            {
                server.StartWifiServer(MediaSource.ITunes);
                Assert.Equal(WifiServerStatus.ServerOn, server.GetCurrentWifiStatus());

                using (var ping = AskAsTheDevice("music"))
                {
                    Assert.Equal(HttpStatusCode.OK, ping.StatusCode);
                }
                using (var track = AskAsTheDevice("music/abcde/a1"))
                using (var body = new MemoryStream())
                {
                    Assert.Equal(HttpStatusCode.OK, track.StatusCode);
                    track.GetResponseStream().CopyTo(body);
                    Assert.Equal(bytes, body.ToArray());
                }
                // A player asking for a part from byte 2 to past the end gets the rest of the file.
                using (var part = AskAsTheDevice("music/abcde/a1", 2, 99))
                using (var body = new MemoryStream())
                {
                    Assert.Equal(HttpStatusCode.PartialContent, part.StatusCode);
                    Assert.Equal(bytes.Length - 2, part.ContentLength);
                    part.GetResponseStream().CopyTo(body);
                    Assert.Equal(bytes.Skip(2), body.ToArray());
                }
                using (var unknown = AskAsTheDevice("music/abcde/b2"))
                {
                    Assert.Equal(HttpStatusCode.Gone, unknown.StatusCode);
                }

                server.ShutDownWifiServer();
                Assert.Equal(WifiServerStatus.ServerOff, server.GetCurrentWifiStatus());
            }
        }
    }
}
