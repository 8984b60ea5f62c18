using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml;
using Torrora.Common.Utilities;
using Torrora.Common.Filesystem;
using CalneVio.Services.Logging;

namespace CalneVio.Services.DeviceManager.Characteristics
{
    /// <summary>
    /// Reads and exposes content of device characteristics xml file necessary for downloading
    /// </summary>
    public class DownloaderXmlReader
    {
        /// <summary>
        /// Only letters, digits and dots are allowed, so a name with a slash, backslash or colon
        /// cannot point outside the image folder. The star also lets an empty name through.
        /// </summary>
        private const string FilenameRegExpString = "^[0-9a-zA-Z.]*$";
        private readonly IFilePath _xmlFilePath;
        private readonly Dictionary<string, string> _imageChecksums;

        public DownloaderXmlReader(IFilePath xmlFilePath)
        {
            _xmlFilePath = xmlFilePath;
            _imageChecksums = new Dictionary<string, string>();
        }

        /// <summary>
        /// Gets the image checksums.
        /// </summary>
        /// <value>
        /// The checksums.
        /// </value>
        public Dictionary<string, string> ImageChecksums
        {
            get { return _imageChecksums; }
        }

        /// <summary>
        /// Gets the device image URL.
        /// </summary>
        /// <value>
        /// The device image URL.
        /// </value>
        public string DeviceImageUrl { get; private set; }

        /// <summary>
        /// Gets the local xml version.
        /// </summary>
        /// <value>
        /// The local xml version.
        /// </value>
        public VersionInfo XmlLocalVersion { get; private set; }

        /// <summary>
        /// Initializes the device image checksum.
        /// </summary>
        public void InitializeImageChecksum()
        {
            // To start of clean of
            _imageChecksums.Clear();

            if (_xmlFilePath.Exists)
            {
                // Load the xml file
                XmlDocument file = new XmlDocument();
                // With no resolver, external entities and DTDs referenced by the file are not
                // fetched while loading.
                file.XmlResolver = null;
                // Whitespace is kept so that text nodes such as the checksum are read exactly as
                // stored.
                file.PreserveWhitespace = true;

                try
                {
                    file.Load(_xmlFilePath.ToString());

                    // Get the first (root) node in the document
                    XmlNode topNode = file.SelectSingleNode("DeviceCharacteristics");

                    // Get the Device Image URL
                    DeviceImageUrl = topNode.SelectSingleNode(string.Format("./@{0}", ConstantsXml.AttributeNames.ImageUrl)).Value;

                    // Try to get the local version from the xml file.
                    try
                    {
                        var encryptedVersion = topNode.SelectSingleNode(string.Format("./@{0}", ConstantsXml.AttributeNames.Version)).Value;
                        // The image URL acts as the decryption key, so the version can only be
                        // read after DeviceImageUrl is set.
                        var version = Cryptography.GetDecryptedString(DeviceImageUrl, encryptedVersion);
                        XmlLocalVersion = new VersionInfo(version);
                    }
                    catch (Exception)
                    {
                        // Any failure, including a missing version attribute, leaves an empty
                        // VersionInfo instead of stopping the checksum read.
                        XmlLocalVersion = new VersionInfo();
                        LogService.Logger.Warn("Could not retrieve a valid local xml version.");
                    }
                    // The double slash searches the whole document, not just children of the root,
                    // so nested DeviceFamily elements are included.
                    var checkSums = topNode.SelectNodes(string.Format("//{0}", "DeviceFamily"));

                    if (checkSums == null)
                    {
                        LogService.Logger.Warn(string.Format("No {0} elements found in xml!", "DeviceFamily"));
                        return;
                    }

                    foreach (XmlNode node in checkSums)
                    {
                        AddChecksumToDictionary(node);
                    }
                }
                catch (XmlException xmlException)
                {
                    // Parse and IO errors are logged and not rethrown, so callers get whatever
                    // checksums were added before the failure.
                    LogService.Logger.Error("Error parsing DeviceCharacteristics.xml", xmlException);
                }
                catch (System.IO.IOException ioException)
                {
                    LogService.Logger.Error("Error reading DeviceCharacteristics.xml", ioException);
                }
            }
        }

        /// <summary>
        /// Adds the checksum to dictionary.
        /// </summary>
        /// <param name="deviceFamilyNode">The device family node.</param>
        private void AddChecksumToDictionary(XmlNode deviceFamilyNode)
        {
            XmlNode imageNode = deviceFamilyNode.SelectSingleNode("Image");
            // A DeviceFamily with no Image child has imageNode as null and is skipped.
            if (imageNode == null)
            {
                return;
            }
            XmlNode pathNode = imageNode.SelectSingleNode("Path");
            XmlNode checksumNode = imageNode.SelectSingleNode("Checksum");

            // Entries missing a path or a checksum, or with empty elements, are skipped without
            // logging.
            if (pathNode == null || checksumNode == null ||
                pathNode.FirstChild == null || checksumNode.FirstChild == null)
            {
                return;
            }

            string path = pathNode.FirstChild.Value;
            string checksum = checksumNode.FirstChild.Value;

            // guard against some invalid values - need to ensure that filename doesn't reference something it's not suppose to
            var pathMatch = Regex.Match(path, FilenameRegExpString);
            if (pathMatch == null || !pathMatch.Success)
            {
                return;
            }

            // When a path appears twice, the first checksum is kept and later ones are ignored.
            if (!_imageChecksums.ContainsKey(path))
            {
                _imageChecksums.Add(path, checksum);
            }
        }
    }
}
