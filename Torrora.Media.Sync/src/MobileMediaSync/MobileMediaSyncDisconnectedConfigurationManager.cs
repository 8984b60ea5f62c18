/*
 * Reads and writes per-device media sync settings in the XML configuration, given only a device
 * PIN, so the device need not be connected. Getters call SimpleConfiguration.LoadConfiguration
 * before reading, and setters commit their values and then call SaveConfiguration. Most settings
 * are keyed by the PIN as eight hex digits. GetWifiEnabledDevicePins finds PINs by scanning
 * DeviceCache.xml files under the device cache folder and checks RemoteSyncEnabled under the
 * decimal PIN.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Microsoft.Practices.Unity;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Configuration;
using Torrora.Common.Filesystem;
using CalneVio.Common.Configuration;
using CalneVio.Common.Constants;

namespace Torrora.Media.Sync.MobileMediaSync
{
    /// <summary>
    /// The MobileMediaSyncDisconnectedConfigurationFileManager provides a mechanism for
    /// reading and writing media sync configuration settings, but with the ability to provide
    /// a valid PIN, instead of COMPLETING the device detection logic in <see cref="MobileMediaSyncDeviceConfigurationManager"/>.
    /// This allows devices that are currently unplugged to still be able to be synced with.
    /// </summary>
    public class MobileMediaSyncDisconnectedConfigurationManager :
        IMobileMediaSyncDisconnectedConfigurationManager
    {
        private readonly IUnityContainer _container;

        #region Constructors

        public MobileMediaSyncDisconnectedConfigurationManager(IUnityContainer container)
        {
            _container = container;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Both outputs default to an empty string when unset; MobileMediaSyncConfigurationMigrator
        /// treats empty as missing.
        /// </summary>
        public void GetLibraryHash(uint devicePin, out string md5Hash, out string deviceMd5Hash)
        {
            //No need to qualify the settings first - these are stored in the global/user xml file
            SimpleConfiguration.LoadConfiguration(_container);

            // "X8" gives uppercase hex padded to eight digits, e.g. 305419896 becomes "12345678".
            string pinKey = devicePin.ToString("X8");
            md5Hash = SimpleConfiguration.GetDeviceSetting(_container, MediaConfiguration.MediaSection, pinKey,
                                                           MediaConfiguration.LatestLibraryMd5Hash, "");
            deviceMd5Hash = SimpleConfiguration.GetDeviceSetting(
                _container, MediaConfiguration.MediaSection, pinKey, MediaConfiguration.LatestDeviceLibraryMd5Hash, "");
        }

        public void SetLibraryHash(uint devicePin, string md5Hash, string deviceMd5Hash)
        {
            string pinKey = devicePin.ToString("X8");
            SimpleConfiguration.CommitDeviceSetting(_container, MediaConfiguration.MediaSection, pinKey,
                                                    MediaConfiguration.LatestLibraryMd5Hash, md5Hash);
            SimpleConfiguration.CommitDeviceSetting(_container, MediaConfiguration.MediaSection, pinKey,
                                                    MediaConfiguration.LatestDeviceLibraryMd5Hash, deviceMd5Hash);
            // One save after both commits, so the two hashes are written out together.
            SimpleConfiguration.SaveConfiguration(_container);
        }

        /// <summary>
        /// This is an iterator, so nothing is loaded or scanned until the result is enumerated, and
        /// each enumeration repeats the work.
        /// </summary>
        public IEnumerable<uint> GetWifiEnabledDevicePins()
        {
            // If the cache folder does not exist, the sequence is empty.
            if (ConstantFolders.DeviceCacheDataPath.Exists)
            {
                //No need to qualify the settings first - these are stored in the global/user xml file
                SimpleConfiguration.LoadConfiguration(_container);

                foreach (IFolderPath deviceFolderPath in ConstantFolders.DeviceCacheDataPath.GetChildFolders())
                {
                    IFilePath deviceCachePath = deviceFolderPath.Combine<IFilePath>("DeviceCache.xml");
                    uint devicePin;
                    // A folder without a cache file, or whose PIN cannot be read, is skipped, and
                    // the scan continues with the next folder.
                    if (deviceCachePath.Exists && TryGetPinFromCache(deviceCachePath, out devicePin))
                    {
                        // Unlike the other settings in this class, this one is keyed by the
                        // decimal PIN, e.g. 255 is looked up as "255", not "000000FF".
                        bool RemoteSyncEnabled = SimpleConfiguration.GetDeviceSetting(_container,
                                                                                      MediaConfiguration.MediaSection,
                                                                                      devicePin.ToString(),
                                                                                      "RemoteSyncEnabled",
                                                                                      false);
                        if (RemoteSyncEnabled)
                            yield return devicePin;
                    }
                }
            }
            yield break;
        }

        /// <summary>
        /// Returns an empty string when no baseline hash has been stored.
        /// </summary>
        public string GetBaselineIncrementalLibraryHash(uint devicePin)
        {
            //No need to qualify the settings first - these are stored in the global/user xml file
            SimpleConfiguration.LoadConfiguration(_container);

            string pinKey = devicePin.ToString("X8");
            return SimpleConfiguration.GetDeviceSetting(_container, MediaConfiguration.MediaSection, pinKey,
                                                        MediaConfiguration.BaselineIncrementalLibraryMd5Hash, string.Empty);
        }

        public void SetBaselineIncrementalLibraryHash(uint devicePin, string md5Hash)
        {
            string pinKey = devicePin.ToString("X8");
            SimpleConfiguration.CommitDeviceSetting(_container, MediaConfiguration.MediaSection, pinKey,
                                                    MediaConfiguration.BaselineIncrementalLibraryMd5Hash, md5Hash);
            SimpleConfiguration.SaveConfiguration(_container);
        }

        /// <summary>
        /// Stored under the literal key "JavaAppsVersion", which GetJavaAppsVersion reads back,
        /// returning empty when unset.
        /// </summary>
        public void SetJavaAppsVersion(uint devicePin, string javaAppsVersion)
        {
            SimpleConfiguration.CommitDeviceSetting(_container, MediaConfiguration.MediaSection, devicePin.ToString("X8"),
                                                    "JavaAppsVersion", javaAppsVersion);
            SimpleConfiguration.SaveConfiguration(_container);
        }

        public string GetJavaAppsVersion(uint devicePin)
        {
            SimpleConfiguration.LoadConfiguration(_container);
            return SimpleConfiguration.GetDeviceSetting(_container, MediaConfiguration.MediaSection, devicePin.ToString("X8"),
                                                        "JavaAppsVersion", string.Empty);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Returns false if the file is missing, has no Device element, or fails to load. It
        /// returns true otherwise, even when the PIN attribute is absent or unreadable, in which
        /// case pin is 0.
        /// </summary>
        internal bool TryGetPinFromCache(IFilePath path, out uint pin)
        {
            // Assigning first keeps the out parameter defined on every return path, including the
            // exception path.
            pin = 0;
            try
            {
                if (!path.Exists)
                    return false;

                XElement xml = XElement.Load(path.OriginalPath);
                //Windows 7 will always have a root element <Device> due to the CDF definition, however, XP looking at the root of the document is required.
                XElement rootElement = xml.Name.LocalName.Equals("Device") ? xml : xml.Element("Device");
                // Neither the root nor any direct child is named Device.
                if (rootElement == null)
                {
                    LogManager.Logger.ErrorFormat("Invalid root element for device");
                    return false;
                }

                // ReadAttributeInt never throws, so reaching here always reports success.
                pin = ReadAttributeInt(rootElement, "PIN");
                return true;
            }
            catch (Exception ex)
            {
                // Any load or parse exception is logged and swallowed, and the method falls
                // through to return false.
                LogManager.Logger.Error("Could not create a device from cached data.", ex);
            }
            return false;
        }

        /// <summary>
        /// Returns 0 for an absent attribute or any parse failure. For example, "-1", "0x10" and
        /// any value above 4294967295 all yield 0, so 0 is indistinguishable from a real PIN of
        /// zero.
        /// </summary>
        private uint ReadAttributeInt(XElement rootElement, string id)
        {
            var att = rootElement.Attribute(id);
            if (att == null)
                return 0;
            try
            {
                return uint.Parse(att.Value);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        #endregion
    }
}
