/*
 * Checks that WebFileDownloader keeps a download only when its SHA-1 matches the expected hex
 * digest. A local HttpListener on a background thread answers every request with the same bytes.
 * One call with the true digest must write them to the target file, and one with forty zeros must
 * throw FormatException and leave no file behind.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using CalneVio.Services.Common;
using Torrora.Common.Filesystem;
using Xunit;

namespace CalneVio.Tests.Services
{
    public class WebFileDownloaderTests
    {
        [Fact]
        public void DownloadsVerifiedFileAndRejectsWrongSha1()
        {
            byte[] content = Encoding.UTF8.GetBytes("device characteristics");
            string sha1;
            using (var hasher = SHA1.Create())
                sha1 = BitConverter.ToString(hasher.ComputeHash(content)).Replace("-", "");

            // Binding to port 0 lets the system choose a free port, which is read back and
            // released so that HttpListener can bind it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            string folder = TempFolderFileSystem.CreateFolder();
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
                listener.Start();
                // A background thread does not keep the test process alive if the loop is still
                // waiting.
                var server = new Thread(() =>
                {
                    try
                    {
                        // The loop serves requests until listener.Stop makes GetContext throw, and
                        // the catch then ends the thread quietly.
                        while (true)
                        {
                            var context = listener.GetContext();
                            context.Response.OutputStream.Write(content, 0, content.Length);
                            context.Response.Close();
                        }
                    }
                    catch (Exception) { }
                }) { IsBackground = true };
                server.Start();

                var downloader = new WebFileDownloader(string.Format("http://127.0.0.1:{0}/", port), new SecurityValidators());
                IFilePath good = new FilePath(Path.Combine(folder, "good.xml"));
                downloader.DownloadAsFile("data.xml", "files", good, sha1);
                Assert.Equal(content, File.ReadAllBytes(good.OriginalPath));

                IFilePath bad = new FilePath(Path.Combine(folder, "bad.xml"));
                Assert.Throws<FormatException>(() => downloader.DownloadAsFile("data.xml", "files", bad, new string('0', 40)));
                // The rejected download must leave nothing at the target path.
                Assert.False(File.Exists(bad.OriginalPath));
                listener.Stop();
            }
            Directory.Delete(folder, true);
        }
    }
}
