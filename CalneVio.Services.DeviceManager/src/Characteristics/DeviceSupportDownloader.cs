using System;
using System.Linq;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;

namespace CalneVio.Services.DeviceManager.Characteristics
{
    /// <summary>
    /// Downloads updated device support definition files if a newer version is found on the server.
    /// </summary>
    public class DeviceSupportDownloader : IDeviceSupportDownloader
    {
        #region Members

        /// <summary>
        /// Fires when the DeviceSupportDownloader finishes downloading.
        /// </summary>
        public event EventHandler DownloadComplete;

        /// <summary>
        /// Default root url for downloads.
        /// </summary>
        public const string DefaultServerUrl = "https://downloads.example/Desktop/Download/";

        /// <summary>
        /// Evaluates to "XML/600". ServerVersionFolder is a const, so it is fixed at compile time
        /// even though it is declared below this line.
        /// </summary>
        public static string ServerXmlFolder = string.Format("{0}/{1}", "XML", ServerVersionFolder);
        
        /// <summary>
        /// Evaluates to "Images/600". This folder's full URL also serves as the decryption key for
        /// the server version.
        /// </summary>
        public static string ServerImagesFolder = string.Format("{0}/{1}", "Images", ServerVersionFolder);
        
        /// <summary>
        /// Changing this moves both the XML and the image lookups on the server.
        /// </summary>
        public const string ServerVersionFolder = "600";

        public const string ServerXmlChecksumFilename = "xmlchecksum";

        private readonly IFolderPath _localRootFolder;

        private readonly IFilePath _localXmlFile;

        private readonly bool _checkOnStartup;

        private readonly SecurityValidators _validator;

        private readonly WebFileDownloader _webDownloader;

        /// <summary>
        /// Internal class that processes the xml and gets the checksums and urls for the downloads.
        /// </summary>
        private readonly DownloaderXmlReader _xmlReader;

        /// <summary>
        /// The checksum of the newest xml.
        /// </summary>
        private string _serverXmlChecksum;

        /// <summary>
        /// The VersionInfo of the newest xml.
        /// </summary>
        private VersionInfo _serverXmlVersion;

        #endregion Members

        #region Constructors

        public DeviceSupportDownloader(IFolderPath deviceFileRoot, WebFileDownloader downloader, SecurityValidators validator)
        {
            _localRootFolder = deviceFileRoot;
            _localXmlFile = _localRootFolder.Combine<IFilePath>("DeviceCharacteristics.xml");

            // A non-empty registry value overrides the default root; null or empty falls back to
            // DefaultServerUrl.
            string serverUrl = RegistryManager.GetSupportedDevicesXmlUrl();
            if (string.IsNullOrEmpty(serverUrl))
            {
                serverUrl = DefaultServerUrl;
            }
            downloader.DownloadRootUrl = serverUrl;

            _validator = validator;
            _webDownloader = downloader;


            _xmlReader = new DownloaderXmlReader(_localXmlFile);

            // Read once here, so a later registry change only takes effect for a new instance.
            _checkOnStartup = Torrora.Common.Utilities.RegistryManager.GetCheckOnStartUp();

            // Loads the image checksums from whatever local XML exists now. It is reloaded after a
            // fresh XML download so the image list matches the file on disk.
            _xmlReader.InitializeImageChecksum();
        }

        #endregion Constructors

        #region Local Methods

        /// <summary>
        /// Determines if the local xml file exists and is current, and if the device images match their checksums.
        /// </summary>
        /// <returns></returns>
        private bool ValidateDeviceSupportFileset()
        {
            // Any exception counts as an invalid fileset, which leads to a download attempt.
            try
            {
                if (_localXmlFile.Exists
                    && LocalXmlIsValid())
                {
                    return DeviceImagesValid();
                }
            }
            catch
            {//this may happen if device image(s) are not previously downloaded before starting device manager
                return false;
            }
            return false;
        }

        /// <summary>
        /// Determines if the local xml file is valid by comparing version numbers.
        /// </summary>
        /// <returns></returns>
        private bool LocalXmlIsValid()
        {
            var activeXmlVersion = _xmlReader.XmlLocalVersion;
            LogService.Logger.InfoFormat("Active: {0}; Server: {1}", activeXmlVersion, _serverXmlVersion);

            // Comparing against _serverXmlVersion assumes GetSupportedDevicesXmlChecksum has
            // already run.
            if (activeXmlVersion < _serverXmlVersion)//if active xml is older, do not continue
            {
                return false;
            }

            if (activeXmlVersion == _serverXmlVersion)//if active xml is same, check the checksum
            {
                var result = _validator.Sha1ChecksumIsValid(_localXmlFile.ToString(), _serverXmlChecksum);
                if(!result)
                    LogService.Logger.Info("Invalid checksum.");
                
                return result;
            }

            // A local file newer than the server's is kept without a checksum check.
            return true;//xml must be newer, or there was a validation error.
        }

        /// <summary>
        /// Pulls the checksum and xml version for the most recent supported devices xml description file.
        /// </summary>
        /// <returns></returns>
        private bool GetSupportedDevicesXmlChecksum()
        {
            try
            {
                var xmlChecksumData = _webDownloader.DownloadAsString(ServerXmlChecksumFilename, ServerXmlFolder);
                // Expects "checksum|encryptedVersion". Without a "|" the index below throws, the
                // outer catch returns false, and no update is attempted.
                var xmlChecksumDataParts = xmlChecksumData.Split(new[] {"|"}, System.StringSplitOptions.None);
                _serverXmlChecksum = xmlChecksumDataParts[0];
                var encryptedVersionString = xmlChecksumDataParts[1];

                // The server must encrypt the version with this same URL, or decryption fails.
                var tempKey = _webDownloader.GetFullFolderUrl(ServerImagesFolder);
                
                try
                {
                    // Great, let's try to set this data.
                    _serverXmlVersion = new VersionInfo(Cryptography.GetDecryptedString(tempKey, encryptedVersionString));
                }
                catch (System.Exception ex)
                {
                    // caused by modified xmlChecksum file
                    // which should have encrypted strings content
                    _serverXmlVersion = new VersionInfo();
                    // Decryption failure still returns true, so the update runs against a default
                    // server version.
                    LogService.Logger.Warn("Exception thrown processing server xmlchecksum", ex);
                    LogService.Logger.Warn("Could not retrieve a valid server xml version.");
                }

                return true;
            }
            catch
            {//odd this would fail, but we don't really care
                return false;
            }
        }

        /// <summary>
        /// Determines if any images need downloading, or if the current images are stale.
        /// </summary>
        /// <returns></returns>
        private bool DeviceImagesValid()
        {
            //Remove any local image that is not listed in the xml
            var folderFiles = _localRootFolder.GetChildFilesWithExtensions("png");
            // Deleting unlisted images happens even when validation later fails, so a check also
            // removes files.
            foreach (var file in folderFiles.Where(file => !_xmlReader.ImageChecksums.ContainsKey(file.FileName)))
            {
                file.TryDelete();
            }

            foreach (var imageChecksum in _xmlReader.ImageChecksums)
            {
                var filePath = _localRootFolder.Combine<IFilePath>(imageChecksum.Key);
                // The first missing or mismatched image stops the loop; the rest are left to
                // GetDeviceImages.
                if(!filePath.Exists)
                    return false;
                
                if (!_validator.Sha1ChecksumIsValid(filePath.ToString(), imageChecksum.Value))
                {
                    LogService.Logger.WarnFormat("{0} Failed checksum.", filePath);
                    return false;
                }
            }

            return true;
        }

        #endregion Local Methods


        #region Remote Methods

        /// <summary>
        /// Performs the download of the supported devices xml if the registry setting is set to "true"
        /// </summary>
        public void Download()
        {
            // When the setting is off, nothing is checked and DownloadComplete never fires.
            if (_checkOnStartup)
            {
                RetrieveDeviceSupportUpdate();
            }
        }

        /// <summary>
        /// Speaks to the download service about the supported device xml files, downloads a new one if it finds it
        /// </summary>
        private void RetrieveDeviceSupportUpdate()
        {
            // If the checksum file cannot be fetched, nothing is downloaded.
            bool got_version = GetSupportedDevicesXmlChecksum();

            if (got_version
                && !ValidateDeviceSupportFileset())
            {
                try
                {
                    // Re-checks the XML alone, so a valid XML with bad images only fetches images.
                    if (!LocalXmlIsValid())
                    {
                        _webDownloader.DownloadAsFile("DeviceCharacteristics.xml", ServerXmlFolder, _localXmlFile, _serverXmlChecksum);
                        // Reload so the image loop uses checksums from the new XML, not the old
                        // one.
                        _xmlReader.InitializeImageChecksum();
                    }

                    GetDeviceImages();

                    // Raised only after a download attempt completes without an exception. It is
                    // not raised when the fileset was already valid.
                    Eventer.Raise(this, DownloadComplete);
                }
                catch (System.Exception ex)
                {
                    LogService.Logger.Warn("DeviceSupportDownloader.RetrieveDeviceSupportUpdate", ex);
                    LogService.Logger.Warn("Error downloading supported_devices.xml update");
                }
            }
        }

        /// <summary>
        /// Determines the correct devices, and attempts to download their images
        /// </summary>
        private void GetDeviceImages()
        {
            try
            {
                // Images are fetched only when the XML gives a non-empty image URL, although the
                // download itself uses ServerImagesFolder.
                if (_xmlReader.DeviceImageUrl != null
                    && !_xmlReader.DeviceImageUrl.Equals(string.Empty))
                {
                    //Plugin the device image urls so the device manager can download them as necessary
                    foreach (var imageChecksum in _xmlReader.ImageChecksums)
                    {
                        // The try/catch wraps the whole loop, so one failing image skips all
                        // images after it.
                        GetDeviceImage(imageChecksum.Key, imageChecksum.Value);
                    }
                }
            }
            catch (System.Exception ex)
            {
                LogService.Logger.Warn("DeviceSupportDownloader.GetDeviceImages", ex);
                LogService.Logger.Warn("Error checking for newer device images.");
            }
        }

        /// <summary>
        /// Gets an individual device image
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="checksum"></param>
        private void GetDeviceImage(string filename, string checksum)
        {
            var localPath = _localRootFolder.Combine<IFilePath>(filename);
            // A present file whose checksum matches is kept, which avoids a download.
            if (localPath.Exists
                && _validator.Sha1ChecksumIsValid(localPath.ToString(), checksum))
                return;
            
            _webDownloader.DownloadAsFile(filename, ServerImagesFolder, localPath, checksum);
        }
        
        #endregion Remote Methods
    }
}
