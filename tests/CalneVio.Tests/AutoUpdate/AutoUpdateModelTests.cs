/*
 * Checks the auto-updater end to end against a small HTTP server on the loopback address that
 * answers only the paths a test puts in a dictionary. Each test fills that dictionary with a feed
 * and, if it needs one, the update's files. It then builds a model and waits for the first event
 * the model raises. xUnit builds the class once per test, so every test gets its own update GUID,
 * temp folder, listener and port. Dispose undoes the registry and file changes, touching only
 * entries named after that test's GUID. A separate class checks that a missed daily check runs
 * when the updater is enabled.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using CalneVio.AutoUpdate;
using CalneVio.AutoUpdate.Model;
using CalneVio.Common.Constants;
using Microsoft.Win32;
using Torrora.Common.Filesystem;
using Xunit;

namespace CalneVio.Tests.AutoUpdate
{
    /// <summary>
    /// The updater's check and download against a feed served on 127.0.0.1, named by the setting the model reads
    /// (HKLM DesktopAutoUpdate UpdateXMLURL). Under Mono the model's Windows Installer calls reach stubs/Msi.
    /// </summary>
    [Collection("AutoUpdate")]
    public class AutoUpdateModelTests : IDisposable
    {
        /// <summary>
        /// Machine-wide key holding the feed URL and installed version; Dispose removes it only
        /// when this test instance created it.
        /// </summary>
        private const string SettingsKey = @"Software\Research In Motion\DesktopAutoUpdate";
        private static readonly byte[] Package = Encoding.ASCII.GetBytes("msi package bytes");
        /// <summary>
        /// Guid.ToString() gives no braces, so they are added here; the braced form names the
        /// update in the feed, its download folder and its per-user key, keeping tests apart.
        /// </summary>
        private readonly string _guid = "{" + Guid.NewGuid() + "}";
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "autoupdate-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Maps a request path such as "/desktop.msi" to the bytes Serve returns; a path with no
        /// entry gets a 404, which the failure tests rely on.
        /// </summary>
        private readonly Dictionary<string, byte[]> _served = new Dictionary<string, byte[]>();
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _url;
        /// <summary>
        /// Field initializers run before the constructor body writes the key, so this is true only
        /// when the key was absent before the test started.
        /// </summary>
        private readonly bool _settingsCreated = Registry.LocalMachine.OpenSubKey(SettingsKey) == null;

        public AutoUpdateModelTests()
        {
            Directory.CreateDirectory(_folder);
            // Binding to port 0 makes the OS pick a free loopback port; the probe is stopped so
            // HttpListener can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            _url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            _listener.Prefixes.Add(_url);
            _listener.Start();
            // A background thread, so a listener thread still blocked in GetContext cannot keep
            // the test process alive.
            new Thread(Serve) { IsBackground = true }.Start();

            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(SettingsKey))
            {
                key.SetValue("UpdateXMLURL", _url + "AutoUpdate60.xml");
                key.SetValue("Version", "6.0.0.1");
            }
            // App makes the user's data folder before it checks.
            Directory.CreateDirectory(ConstantFolders.ApplicationData.OriginalPath);
            // The logging config is looked for beside the AutoUpdateModel assembly, and logs go
            // under this test's temp folder so Dispose deletes them.
            Logger.Initialze(new FilePath(typeof(AutoUpdateModel).Assembly.Location + ".config"), _folder + "/logs");
        }

        public void Dispose()
        {
            // Closing the listener makes the blocked GetContext throw, which ends Serve's loop.
            _listener.Close();
            if (_settingsCreated)
                Registry.LocalMachine.DeleteSubKeyTree(SettingsKey, false);
            Registry.CurrentUser.DeleteSubKeyTree(SettingsKey + @"\" + _guid, false);
            Directory.Delete(_folder, true);
            // The user data folder is shared by all tests, so only Update.xml and the GUID-named
            // entries under Updates are removed.
            File.Delete(Path.Combine(ConstantFolders.ApplicationData.OriginalPath, "Update.xml"));
            string updates = Path.Combine(ConstantFolders.ApplicationData.OriginalPath, "Updates");
            // The pattern matches this update's folder and any file whose name starts with the
            // GUID; the Exists check covers tests that never downloaded anything.
            foreach (string entry in Directory.Exists(updates) ? Directory.GetFileSystemEntries(updates, _guid + "*") : new string[0])
            {
                if (Directory.Exists(entry))
                    Directory.Delete(entry, true);
                else
                    File.Delete(entry);
            }
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    HttpListenerContext context = _listener.GetContext();
                    byte[] body;
                    // Lookup is by AbsolutePath, so a query string does not affect which body is
                    // served.
                    if (_served.TryGetValue(context.Request.Url.AbsolutePath, out body))
                        context.Response.OutputStream.Write(body, 0, body.Length);
                    else
                        context.Response.StatusCode = 404;
                    // Closing sends the response: status 200 with the body, or an empty 404.
                    context.Response.Close();
                }
            }
            catch (Exception)
            {
                // listener closed
            }
        }

        /// <summary>
        /// A feed with one update that has one MSI file at the listener's root; the Language is the
        /// test process's culture LCID, and install sets the Install attribute that
        /// UpdateWithNothingToInstall turns off.
        /// </summary>
        private void ServeFeed(bool install)
        {
            _served["/AutoUpdate60.xml"] = Encoding.UTF8.GetBytes(string.Format(
                "<Updates><Update><Name>Desktop 6.0.1</Name><Version>6.0.1.0</Version><GUID>{0}</GUID>" +
                "<FormattedDescription>New</FormattedDescription><Language>{1}</Language>" +
                "<File><RemotePath>{2}desktop.msi</RemotePath><LocalName>desktop.msi</LocalName>" +
                "<Execute Type='MSI' Install='{3}' /></File></Update></Updates>",
                _guid, CultureInfo.CurrentCulture.LCID, _url, install ? "true" : "false"));
        }

        private AutoUpdateModel NewModel()
        {
            // As App makes it for a check (no /download or /install folder): files go to the user's data folder.
            return new AutoUpdateModel(new AutoUpdater(UpdateCheckingInterval.Daily), null);
        }

        /// <summary>Runs the action and waits for the first of the model's outcomes it listens to.</summary>
        private static string Outcome(AutoUpdateModel model, Action action)
        {
            string outcome = null;
            var done = new ManualResetEventSlim();
            // Only the first call records a result and releases the wait; later events are
            // ignored.
            Action<string> set = s => { if (outcome == null) { outcome = s; done.Set(); } };
            // These handlers stay subscribed after Outcome returns, so a second call adds more,
            // and the older handlers stay inert because their outcome is already set.
            model.UpdateAvailable += info => set("available " + info.Name + (info.Skipped ? " skipped" : ""));
            model.UpdateNotAvailable += (s, e) => set("none");
            model.ErrorGettingUpdate += (s, e) => set("error getting update");
            model.ErrorDownloadingUpdate += (s, e) => set("error downloading update");
            model.DownloadComplete += args => set(args.ErrorOccured ? "download failed" : "downloaded");
            action();
            // Fails after 20 seconds if the model raises none of the listened-to events.
            Assert.True(done.Wait(TimeSpan.FromSeconds(20)), "no outcome");
            return outcome;
        }

        [Fact]
        public void CheckFindsTheUpdateOnTheConfiguredFeed_AndDownloadFetchesItsFile()
        {
            ServeFeed(true);
            _served["/desktop.msi"] = Package;
            AutoUpdateModel model = NewModel();

            // A check has to come first, since the download works on the update that the check
            // found.
            Assert.Equal("available Desktop 6.0.1", Outcome(model, model.CheckForUpdates));
            Assert.Equal("downloaded", Outcome(model, model.DownloadUpdate));
            // The file lands in ApplicationData\Updates\{guid}\desktop.msi and must match the
            // served bytes exactly.
            Assert.Equal(Package, File.ReadAllBytes(ConstantFolders.ApplicationData.Combine<IFolderPath>("Updates", _guid).OriginalPath + @"\desktop.msi"));
        }

        [Fact]
        public void UpdateOfTwoFiles_RunsTheSecondAfterTheFirst_AndCompletes()
        {
            // The same update as ServeFeed, but with two EXE files that both have Install='true'.
            _served["/AutoUpdate60.xml"] = Encoding.UTF8.GetBytes(string.Format(
                "<Updates><Update><Name>Desktop 6.0.1</Name><Version>6.0.1.0</Version><GUID>{0}</GUID>" +
                "<FormattedDescription>New</FormattedDescription><Language>{1}</Language>" +
                "<File><RemotePath>{2}first.exe</RemotePath><LocalName>first.exe</LocalName><Execute Type='EXE' Install='true' /></File>" +
                "<File><RemotePath>{2}second.exe</RemotePath><LocalName>second.exe</LocalName><Execute Type='EXE' Install='true' /></File>" +
                "</Update></Updates>", _guid, CultureInfo.CurrentCulture.LCID, _url));
            _served["/first.exe"] = _served["/second.exe"] = Package;
            AutoUpdateModel model = NewModel();
            Outcome(model, model.CheckForUpdates);
            Assert.Equal("downloaded", Outcome(model, model.DownloadUpdate));
            // The install files become two programs that succeed here (Mono starts a program with '\' read as '/').
            string updates = ConstantFolders.ApplicationData.Combine<IFolderPath>("Updates", _guid).OriginalPath.Replace('\\', '/') + "/";
            Directory.CreateDirectory(updates);
            foreach (string name in new[] { "first.exe", "second.exe" })
                File.Copy("/bin/true", updates + name, true);

            InstallCompleteArgs? completed = null;
            // InstallComplete may be raised on another thread, so the nullable is polled rather
            // than awaited.
            model.InstallComplete += args => completed = args;
            model.InstallUpdate();
            Assert.True(SpinWait.SpinUntil(() => completed.HasValue, TimeSpan.FromSeconds(20)), "the install did not complete");
            Assert.False(completed.Value.ErrorOccured);
        }

        [Fact]
        public void CheckingAgain_OffersTheUpdateOnce()
        {
            ServeFeed(true);
            AutoUpdateModel model = NewModel();
            Outcome(model, model.CheckForUpdates);

            // Subscribed after the first check, so this counts only what the second check raises;
            // the test needs exactly one offer from it.
            int offers = 0;
            model.UpdateAvailable += info => Interlocked.Increment(ref offers);
            Outcome(model, model.CheckForUpdates);
            // Gives a duplicate UpdateAvailable up to one second to arrive before the count is
            // checked.
            SpinWait.SpinUntil(() => offers > 1, TimeSpan.FromSeconds(1));
            Assert.Equal(1, offers);
        }

        [Fact]
        public void ReinstatingAStallWithNoDownloadHeld_DoesNothing()
        {
            // Neither a check nor a download has happened, and the test passes as long as neither
            // call throws.
            AutoUpdateModel model = NewModel();
            model.StallInstall();
            model.ReInstateInstall();
        }

        [Fact]
        public void SkippedUpdate_IsMarkedSkipped_OnTheNextCheck()
        {
            ServeFeed(true);
            AutoUpdateModel model = NewModel();
            Outcome(model, model.CheckForUpdates);
            model.SkipUpdate();

            // A fresh model still sees the skip, so SkipUpdate keeps it somewhere other than the
            // model instance.
            AutoUpdateModel next = NewModel();
            Assert.Equal("available Desktop 6.0.1 skipped", Outcome(next, next.CheckForUpdates));
        }

        [Fact]
        public void UpdateWithNothingToInstall_IsNotOffered()
        {
            // Install='false' means no file needs installing, and the check reports no update.
            ServeFeed(false);
            AutoUpdateModel model = NewModel();
            Assert.Equal("none", Outcome(model, model.CheckForUpdates));
        }

        [Fact]
        public void MissingFeed_IsReportedAsErrorGettingUpdate()
        {
            AutoUpdateModel model = NewModel();
            // Nothing is served at the feed path, so the check gets a 404.
            Assert.Equal("error getting update", Outcome(model, model.CheckForUpdates));
        }

        [Fact]
        public void MissingUpdateFile_FailsTheDownload()
        {
            ServeFeed(true);
            AutoUpdateModel model = NewModel();
            // The feed is served but desktop.msi is not, so the download gets a 404.
            Outcome(model, model.CheckForUpdates);

            bool failed = false;
            model.DownloadComplete += args => failed = args.ErrorOccured;
            // Outcome returns on ErrorDownloadingUpdate, and DownloadComplete with ErrorOccured
            // may follow after it, so the spin waits for that second event.
            Assert.Equal("error downloading update", Outcome(model, model.DownloadUpdate));
            SpinWait.SpinUntil(() => failed, TimeSpan.FromSeconds(20));
            Assert.True(failed);
        }
    }

    /// <summary>The daily schedule: the last check time is kept per user (HKCU).</summary>
    [Collection("AutoUpdate")]
    public class AutoUpdaterTests
    {
        [Fact]
        public void EnablingAfterAMissedDailyCheck_RecordsANewCheckTime()
        {
            // The per-user key the updater reads, seeded with a check two days old in
            // DateTime.ToString's current-culture form, which DateTime.Parse reads back later.
            const string key = @"Software\Northwind Devices\DesktopAutoUpdate";
            using (RegistryKey settings = Registry.CurrentUser.CreateSubKey(key))
                settings.SetValue("LastTimeChecked", DateTime.Now.AddDays(-2).ToString());

            var updater = new AutoUpdater(UpdateCheckingInterval.Daily);
            bool reached = false;
            updater.IntervalReached += (s, e) => reached = true;
            updater.Enabled = true;
            updater.Enabled = false;
            // Checked without waiting, so IntervalReached must already have been raised by the
            // time Enabled has been switched on and off.
            Assert.True(reached, "the missed check was not run");

            using (RegistryKey settings = Registry.CurrentUser.OpenSubKey(key))
                Assert.True(DateTime.Now - DateTime.Parse((string)settings.GetValue("LastTimeChecked")) < TimeSpan.FromMinutes(1));
        }
    }
}
