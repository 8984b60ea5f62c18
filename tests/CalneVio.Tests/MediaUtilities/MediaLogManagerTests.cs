/*
 * Checks two paths of the Torrora log manager. The first test captures log4net events with a
 * memory appender and checks the level and LogID that WriteToLog gives each id, and the outer and
 * inner exception lines from WriteExceptionToLog. The second test serves DataUploaderConfig.xml
 * from memory through the file system seam, so UploadUsageData reads a server URL pointing at a
 * local HttpListener. That test then checks the usage batch the listener receives.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using log4net.Appender;
using log4net.Core;
using log4net.Repository.Hierarchy;
using Torrora.Application.Logging;
using Torrora.Common.Filesystem;
using Torrora.Application.Utilities.Constants;
using Xunit;
using MediaLog = Torrora.Application.Logging.LogManager;

namespace CalneVio.Tests.MediaUtilities
{
    public class MediaLogManagerTests
    {
        [Fact]
        public void MessagesTakeTheLevelOfTheirIdBandAndExceptionsAreLoggedWithTheirInnerChain()
        {
            // The appender must be activated before it is attached, and Level.All lets the DEBUG
            // event through to it.
            var appender = new MemoryAppender();
            appender.ActivateOptions();
            var hierarchy = (Hierarchy)log4net.LogManager.GetRepository();
            var logger = (Logger)hierarchy.GetLogger("CalneVio.Media");
            logger.AddAppender(appender);
            logger.Level = Level.All;
            hierarchy.Configured = true;
            // Logged on a thread of its own name: other tests may log to the same logger at the same time.
            var thread = "media-log-" + Guid.NewGuid().ToString("N");
            try
            {
                var writer = new Thread(() =>
                {
                    MediaLog.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_THUMBNAIL_CACHE_FORMAT_FAILED, "bad key file");
                    MediaLog.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_LOG_CLEANING_FAILED, " (locked)");
                    // An id outside the named constants: the expected lines show it recorded at
                    // DEBUG with LogID 58000.
                    MediaLog.FENRETOLogger.WriteToLog(20000, "between bands");
                    MediaLog.FENRETOLogger.WriteExceptionToLog(
                        new InvalidOperationException("outer", new ArgumentException("inner")), LogConstants.MobileSync.DiscoveryError);
                }) { Name = thread };
                writer.Start();
                writer.Join();
            }
            finally
            {
                // The appender is removed even on failure, so later tests don't keep logging into
                // it.
                logger.RemoveAppender(appender);
            }

            // Only events from this test's writer thread are kept, and each becomes "level LogID
            // message" for comparison.
            var lines = appender.GetEvents().Where(e => e.ThreadName == thread).Select(e => e.Level + " " + e.Properties["LogID"] + " " + e.RenderedMessage).ToArray();
            // The first three lines keep their write order; the exception lines are matched with
            // Contains.
            Assert.Equal(new[]
            {
                "ERROR 19059 bad key file",
                "INFO 37003 Log Cleaning Failed. (locked)",
                "DEBUG 58000 between bands",
            }, lines.Take(3));
            // The exceptions were never thrown, so they carry no stack trace.
            Assert.Contains("ERROR 19500 EXCEPTION: System.InvalidOperationException -- MESSAGE: outer -- STACK: No stack trace available.", lines);
            Assert.Contains("ERROR 19500 INNER EXCEPTION: System.ArgumentException -- MESSAGE: inner -- STACK: No stack trace available.", lines);
        }

        [Fact]
        public void UploadUsageDataPostsTheUsageRowToTheServerListedInDataUploaderConfig()
        {
            // Port 0 lets the OS choose a free port, and the probe releases it for the
            // HttpListener to bind.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var url = string.Format("http://127.0.0.1:{0}/usage/", ((IPEndPoint)probe.LocalEndpoint).Port);
            probe.Stop();

            // LogManager reads DataUploaderConfig.xml in WinForms' Application.StartupPath (read by name: the test
            // project has no WinForms reference). Under the test runner that is the SDK's test host folder, which the
            // test must not write to, so the config is served there through the Win32 file system seam.
            var startupPath = (string)Type.GetType("System.Windows.Forms.Application, System.Windows.Forms, Version=4.0.0.0, " +
                                                   "Culture=neutral, PublicKeyToken=b77a5c561934e089")
                                          .GetProperty("StartupPath").GetValue(null);
            // The seam is registered for this one full path, so other file access is unaffected.
            var config = Path.Combine(startupPath, "DataUploaderConfig.xml");
            Win32FileSystemFactory.Instance.Register(new ConfigFileSystem("<DataUploaderConfig><TORRORAReportProcessingServers><Server>" +
                url + "</Server></TORRORAReportProcessingServers></DataUploaderConfig>"), config);
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(url);
                listener.Start();
                // GetContext blocks until one request arrives, so it runs on its own task while
                // the upload runs on the test thread.
                var received = Task.Run(() =>
                {
                    var context = listener.GetContext();
                    string body;
                    using (var reader = new StreamReader(context.Request.InputStream))
                    {
                        body = reader.ReadToEnd();
                    }
                    context.Response.Close();
                    return body;
                });

                MediaLog.UsageLogger.UploadUsageData(new UsageData(0x2A3F1B0C, "9700", "5.0.0.1", 0, null, "1.0", null));

                // A ten-second limit makes a missing upload fail the test instead of hanging it.
                Assert.True(received.Wait(10000));
                Assert.StartsWith("Batch|MediaSyncUsage|1|||||", received.Result);
                // The row expected after the header: the first argument as uppercase hex, a date,
                // the two strings, then n, Win, one more field and -1.
                Assert.Matches(@"\n2A3F1B0C\|\d{4}-\d\d-\d\d\|9700\|5\.0\.0\.1\|n\|Win\|[^|]+\|-1\r?\n$", received.Result);
            }
        }

        /// <summary>Win32FileSystem calls kernel32, which Mono on Linux lacks: this one, registered for the config
        /// file's path only, serves that file.</summary>
        private class ConfigFileSystem : Win32FileSystem
        {
            private readonly string _xml;

            public ConfigFileSystem(string xml)
            {
                _xml = xml;
            }

            /// <summary>
            /// Every path reports as existing, because this file system is registered for the
            /// config path only.
            /// </summary>
            public override bool Exists(string path)
            {
                return true;
            }

            public override Stream OpenFile(string path, FileMode mode, FileAccess access)
            {
                // A fresh stream on each open means every read starts at the beginning of the XML.
                return new MemoryStream(Encoding.UTF8.GetBytes(_xml));
            }
        }
    }
}
