/*
 * Tests the device-characteristics downloader against a local HTTP server and a temporary folder.
 * Encrypt mirrors the decryption used for the version attribute and for the checksum file, and
 * CharacteristicsXml builds a characteristics document whose version is encrypted with the image
 * URL as key. The update test first serves a checksum that does not match and expects the local
 * file to stay unchanged. It then serves the real SHA-1 and expects the newer XML and its image to
 * be saved, with DownloadComplete raised once. The server URL is passed through a registry value
 * under HKLM, which the test sets and removes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using CalneVio.Services.DeviceManager.Characteristics;
using CalneVio.Tests.Services;
using Microsoft.Win32;
using Torrora.Common.Filesystem;
using Xunit;

namespace CalneVio.Tests.DeviceManager
{
    public class DeviceSupportDownloaderTests
    {
        private const string UrlKey = @"Software\ZalroLia\GallaVia Desktop\Device Characteristics";

        /// <summary>The server side of Cryptography.GetDecryptedString: IV and AES-CBC text, keyed by SHA-256 of key.</summary>
        internal static string Encrypt(string key, string text)
        {
            // Output layout: a 16-byte IV followed by the AES-CBC ciphertext, all base64. The key
            // is the 32-byte SHA-256 of the key string, so any key text gives a valid AES-256 key.
            using (var sha = SHA256.Create())
            using (var aes = Aes.Create())
            {
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
                // A random IV per call means the same text encrypts differently each time; the
                // reader takes the IV from the first 16 bytes.
                aes.GenerateIV();
                byte[] plain = Encoding.UTF8.GetBytes(text);
                byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
                byte[] all = new byte[16 + cipher.Length];
                aes.IV.CopyTo(all, 0);
                cipher.CopyTo(all, 16);
                return Convert.ToBase64String(all);
            }
        }

        private static string Sha1(byte[] data)
        {
            // Uppercase hex with the dashes removed: 20 hash bytes give 40 characters, the same
            // length as the all-zero checksum used below.
            using (var sha = SHA1.Create())
                return BitConverter.ToString(sha.ComputeHash(data)).Replace("-", "");
        }

        private static byte[] CharacteristicsXml(string imageUrl, string version, string image, string imageChecksum)
        {
            // The version attribute holds the encrypted version string, keyed by the image URL
            // that the same document carries.
            return Encoding.UTF8.GetBytes(string.Format(
                "<DeviceCharacteristics version=\"{0}\" ImageURL=\"{1}\"><Devices /><DeviceFamilies>" +
                "<DeviceFamily FamilyID=\"1\"><Name>GallaVia</Name><Image><Path>{2}</Path><Checksum>{3}</Checksum></Image></DeviceFamily>" +
                "</DeviceFamilies></DeviceCharacteristics>", Encrypt(imageUrl, version), imageUrl, image, imageChecksum));
        }

        [Fact]
        public void LocalFile_WithAFamilyWithoutAnImage_KeepsTheOtherFamiliesImage()
        {
            string folder = TempFolderFileSystem.CreateFolder();
            try
            {
                string localXml = Path.Combine(folder, "DeviceCharacteristics.xml");
                // Family 1 has no Image element. Reading it must not drop the checksum that family
                // 2 gives for Model9000.png.
                File.WriteAllText(localXml, "<DeviceCharacteristics ImageURL=\"http://127.0.0.1/Images/600\"><Devices /><DeviceFamilies>" +
                    "<DeviceFamily FamilyID=\"1\"><Name>Tablet</Name></DeviceFamily>" +
                    "<DeviceFamily FamilyID=\"2\"><Name>GallaVia</Name><Image><Path>Model9000.png</Path><Checksum>AB12</Checksum></Image></DeviceFamily>" +
                    "</DeviceFamilies></DeviceCharacteristics>");
                var reader = new DownloaderXmlReader(new FilePath(localXml));
                reader.InitializeImageChecksum();
                Assert.Equal("AB12", reader.ImageChecksums["Model9000.png"]);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void RejectsAFileWithAWrongChecksumThenUpdatesToTheNewerServerVersion()
        {
            // Binds port 0 to get a free loopback port, then releases it so HttpListener can use
            // the same port; another process could take it in between.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string root = string.Format("http://127.0.0.1:{0}/", ((IPEndPoint)probe.LocalEndpoint).Port);
            probe.Stop();
            string imageUrl = root + "Images/600";
            byte[] image = { 1, 2, 3 };
            byte[] serverXml = CharacteristicsXml(imageUrl, "2.0.0.0", "Model9000.png", Sha1(image));
            var files = new Dictionary<string, byte[]>
            {
                { "/XML/600/DeviceCharacteristics.xml", serverXml },
                { "/XML/600/xmlchecksum", Encoding.ASCII.GetBytes(new string('0', 40) + "|" + Encrypt(imageUrl, "2.0.0.0")) },
                { "/Images/600/Model9000.png", image },
            };

            string folder = TempFolderFileSystem.CreateFolder();
            string localXml = Path.Combine(folder, "DeviceCharacteristics.xml");
            byte[] oldXml = CharacteristicsXml(imageUrl, "1.0.0.0", "Model9000.png", Sha1(image));
            File.WriteAllBytes(localXml, oldXml);
            Registry.LocalMachine.CreateSubKey(UrlKey).SetValue("Url", root);
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(root);
                listener.Start();
                new Thread(() =>
                {
                    try
                    {
                        // Serves the dictionary by path and answers 404 for anything else.
                        // GetContext throws once the listener is stopped, which ends the loop
                        // through the empty catch.
                        while (true)
                        {
                            var context = listener.GetContext();
                            byte[] body;
                            context.Response.StatusCode = files.TryGetValue(context.Request.Url.AbsolutePath, out body) ? 200 : 404;
                            if (body != null) context.Response.OutputStream.Write(body, 0, body.Length);
                            context.Response.Close();
                        }
                    }
                    catch (Exception) { }
                }) { IsBackground = true }.Start();

                try
                {
                    int completed = 0;
                    var validators = new SecurityValidators();
                    var downloader = new DeviceSupportDownloader(new FolderPath(folder), new WebFileDownloader(validators), validators);
                    downloader.DownloadComplete += (s, e) => completed++;
                    downloader.Download();
                    // The mismatched checksum leaves the older local XML byte for byte and raises
                    // no completion.
                    Assert.Equal(oldXml, File.ReadAllBytes(localXml));
                    Assert.Equal(0, completed);

                    // The dictionary is changed in place, so the running server thread serves the
                    // correct checksum to a new downloader.
                    files["/XML/600/xmlchecksum"] = Encoding.ASCII.GetBytes(Sha1(serverXml) + "|" + Encrypt(imageUrl, "2.0.0.0"));
                    downloader = new DeviceSupportDownloader(new FolderPath(folder), new WebFileDownloader(validators), validators);
                    downloader.DownloadComplete += (s, e) => completed++;
                    downloader.Download();
                    Assert.Equal(serverXml, File.ReadAllBytes(localXml));
                    Assert.Equal(image, File.ReadAllBytes(Path.Combine(folder, "Model9000.png")));
                    Assert.Equal(1, completed);
                }
                finally
                {
                    // Cleanup removes only the Url value it set, stops the server and deletes the
                    // folder, even when an assertion failed.
                    Registry.LocalMachine.OpenSubKey(UrlKey, true).DeleteValue("Url");
                    listener.Stop();
                    Directory.Delete(folder, true);
                }
            }
        }
    }
}
