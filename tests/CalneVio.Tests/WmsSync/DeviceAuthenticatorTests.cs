/*
 * Exercises DeviceAuthenticator through a configuration stub that reports one Wi-Fi PIN, checking
 * that bad tokens and PINs are refused before any lookup, and checks that a DataSourceLoader whose
 * library detection fails still lets WaitForInitialDataSourceLoad return.
 */
using System;
using System.Collections.Generic;
using Torrora.Media.Sync.MobileMediaSync;
using Torrora.Wms.Sync;
using Xunit;

namespace CalneVio.Tests.WmsSync
{
    public class DeviceAuthenticatorTests
    {
        // The Wi-Fi enabled PINs of the device configuration.
        private class WifiPins : IMobileMediaSyncDisconnectedConfigurationManager
        {
            /// <summary>
            /// The one PIN is given in hex so the tests can name it as "2A7C11F3"; the other
            /// members throw NotSupportedException, so no call to them gets an answer.
            /// </summary>
            public IEnumerable<uint> GetWifiEnabledDevicePins() { return new uint[] { 0x2A7C11F3 }; }
            public void GetLibraryHash(uint devicePin, out string md5Hash, out string deviceMd5Hash) { throw new NotSupportedException(); }
            public void SetLibraryHash(uint devicePin, string md5Hash, string deviceMd5Hash) { throw new NotSupportedException(); }
            public string GetBaselineIncrementalLibraryHash(uint devicePin) { throw new NotSupportedException(); }
            public void SetBaselineIncrementalLibraryHash(uint devicePin, string md5Hash) { throw new NotSupportedException(); }
            public void SetJavaAppsVersion(uint devicePin, string javaAppsVersion) { throw new NotSupportedException(); }
            public string GetJavaAppsVersion(uint devicePin) { throw new NotSupportedException(); }
        }

        // The token file lookup goes through Torrora.Common.Filesystem's Win32 file system (kernel32), so only the checks made before it
        // run here.
        [Fact]
        public void MalformedTokensBadPinsAndUnknownPinsAreRejectedBeforeAnyLookup()
        {
            var authenticator = new DeviceAuthenticator(new WifiPins());
            // 40 bytes encode to 56 Base64 characters; the 42-byte token below also has 56
            // characters and differs only in decoded length, and the run of '!' has that length
            // but is not Base64.
            var token = Convert.ToBase64String(new byte[40]);

            Assert.False(authenticator.AuthenticateClient("2A7C11F3", null));
            Assert.False(authenticator.AuthenticateClient("2A7C11F3", "c2hvcnQ="));
            Assert.False(authenticator.AuthenticateClient("2A7C11F3", new string('!', 56)));
            Assert.False(authenticator.AuthenticateClient("2A7C11F3", Convert.ToBase64String(new byte[42])));
            // These three use the well-formed token, so only the PIN string is at fault: empty,
            // with a "0x" prefix, or one digit off the configured PIN.
            Assert.False(authenticator.AuthenticateClient("", token));
            Assert.False(authenticator.AuthenticateClient("0x2A7C11F3", token));
            Assert.False(authenticator.AuthenticateClient("2A7C11F4", token));
        }

        [Fact]
        public void LoaderWhoseDetectorFailsStillReleasesItsWaiters()
        {
            string library = System.IO.Path.GetTempFileName();
            System.IO.File.WriteAllText(library, "not a library");
            // The variable points library detection at a file that is not a library, and it is
            // cleared in finally because it is process-wide.
            Environment.SetEnvironmentVariable("ITUNES_LIBRARY", library);
            try
            {
                var loader = new DataSourceLoader(new Microsoft.Practices.Composite.Presentation.Events.EventAggregator());

                Assert.False(loader.Startup(Torrora.Media.MediaSource.WindowsMediaPlayer));
                // The wait runs on a task with a five-second bound, so a waiter that is never
                // released fails the test instead of hanging it.
                Assert.True(System.Threading.Tasks.Task.Run(() => loader.WaitForInitialDataSourceLoad()).Wait(5000));
            }
            finally
            {
                Environment.SetEnvironmentVariable("ITUNES_LIBRARY", null);
                System.IO.File.Delete(library);
            }
        }
    }
}
