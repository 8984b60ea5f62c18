/*
 * Keeps a cache of device details on disk as XML: one DeviceCache.xml per device, in a folder
 * named with the PIN in uppercase hex under the device cache data path. GetCachedDevices walks
 * those folders, and GetDeviceFromCache turns each file into a CachedDeviceInternal wrapped in a
 * Device that carries the characteristics manager. CacheDeviceToDisk writes a full record, and
 * CacheDeviceDataToDisk writes one DeviceCacheElement. Both merge into the element whose PIN
 * attribute matches, or create a new file. The small Read helpers return null or 0 for missing or
 * unparsable values, so one bad field does not stop parsing. Failures are logged and show up as
 * null, an empty string or false rather than as exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using log4net;
using CalneVio.Common.Extensions;
using CalneVio.Services.Device;
using CalneVio.Services.Device.FileSystem;
using CalneVio.Services.DeviceManager.Characteristics;
using Torrora.Common.Filesystem;
using CalneVio.Common.Constants;

namespace CalneVio.Services.DeviceManager
{
    /// <summary>
    /// DeviceCachingService caches device information.
    /// </summary>
    public class DeviceCachingService
    {
        /// <summary>
        /// Elements stored in device cache
        /// </summary>
        public enum DeviceCacheElement
        {
            /// <summary>
            /// Date/time of device reports sent
            /// </summary>
            DeviceReportSentDate,
            /// <summary>
            /// Hashed device report which was sent
            /// </summary>
            HashedDeviceReport,
            /// <summary>
            /// Information about the device's IT Policy
            /// </summary>
            ITPolicyBlob,
            /// <summary>
            /// Policy has the same underlying value as ITPolicyBlob, so at run time they are one
            /// value. Element names are taken from element.ToString(), which gives a single name
            /// for that shared value.
            /// </summary>
            Policy = ITPolicyBlob
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public DeviceCachingService()
        {
            // This constructor leaves _characteristicsManager null, so every Device built from the
            // cache gets a null manager.
            _devices = new List<Device>();
        }

        /// <summary>
        /// The manager passed here is handed to each Device that GetDeviceFromCache builds.
        /// </summary>
        internal DeviceCachingService(ModelCharacteristicsManager characteristicsManager)
        {
            _devices = new List<Device>();
            _characteristicsManager = characteristicsManager;
        }

        /// <summary>
        /// Get all cached devices
        /// </summary>
        /// <returns></returns>
        internal List<Device> GetCachedDevices()
        {
            // _devices is cleared and refilled on each call, and the same list is returned each
            // time.
            _devices.Clear();
            // When the cache root folder is missing, the cleared list is returned empty.
            if (ConstantFolders.DeviceCacheDataPath.Exists)
            {
                // Each child folder stands for one device, named by GetCachedDeviceFilePath from
                // the PIN in hex.
                foreach (IFolderPath pinPath in ConstantFolders.DeviceCacheDataPath.GetChildFolders())
                {
                    IFilePath cachedDevicePath = pinPath.Combine<IFilePath>("DeviceCache.xml");
                    if (cachedDevicePath.Exists)
                    {
                        // A file that fails to parse or lacks identifying data yields null and is
                        // skipped.
                        Device device = GetDeviceFromCache(cachedDevicePath.OriginalPath);
                        if (device != null)
                        {
                            // Don't verify, assume it will work until proven otherwise
                            _devices.Add(device);
                        }
                    }

                }
            }
            return _devices;
        }

        /// <summary>
        /// Resolves the PIN's cache file and parses it; the result is null when the file is absent
        /// or invalid.
        /// </summary>
        internal Device GetDeviceFromCacheByPIN(uint pin)
        {
            var cachedDevicePath = GetCachedDeviceFilePath(pin);

            return GetDeviceFromCache(cachedDevicePath);
        }

        /// <summary>
        /// Returns the requested data element from cached data
        /// </summary>
        /// <param name="device">the device to read from.</param>
        /// <param name="element">The data element to be retrieved</param>
        /// <returns></returns>
        public string GetCachedDeviceData(IDevice device, DeviceCacheElement element)
        {
            // The file is resolved from the device PIN; for example, PIN 4660 reads
            // <cache>/1234/DeviceCache.xml.
            var cachedDevicePath = GetCachedDeviceFilePath(device.PIN);

            return GetCachedDeviceData(cachedDevicePath, element);
        }

        /// <summary>
        /// Returns null when the child element is absent, so callers can tell a missing element
        /// from an empty one.
        /// </summary>
        string ReadChildElementString(XElement rootElement, string id)
        {
            var element = rootElement.Element(id);
            if (element == null)
                return null;
            return element.Value;
        }

        /// <summary>
        /// Returns 0 when the element is absent or uint.Parse rejects its text (empty, negative,
        /// non-numeric or above uint.MaxValue), so 0 means both "missing" and "stored zero".
        /// </summary>
        uint ReadChildElementInt(XElement rootElement, string id)
        {
            var element = rootElement.Element(id);
            if (element == null)
                return 0;

            try
            {
                return uint.Parse(element.Value);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Unlike ReadChildElementInt, this returns null when the value is missing or unparsable,
        /// so a stored 0 stays distinct. Parse failures are logged at info level.
        /// </summary>
        uint? ReadChildElementNullableInt(XElement rootElement, string id)
        {
            uint? returnValue = null;
            var element = rootElement.Element(id);
            if (element == null)
                return returnValue;

            try
            {
                returnValue = uint.Parse(element.Value);
            }
            catch (Exception)
            {
                LogService.Logger.InfoFormat("Error parsing int value.");
            }
            
            return returnValue;
        }

        /// <summary>
        /// Returns null when the attribute is absent.
        /// </summary>
        string ReadAttributeString(XElement rootElement, string id)
        {
            var attribute = rootElement.Attribute(id);
            if (attribute == null)
                return null;
            return attribute.Value;
        }

        /// <summary>
        /// Uses the same 0 fallback as ReadChildElementInt, for attributes.
        /// </summary>
        uint ReadAttributeInt(XElement rootElement, string id)
        {
            var attribute = rootElement.Attribute(id);
            if (attribute == null)
                return 0;

            try
            {
                return uint.Parse(attribute.Value);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// A missing or empty value returns a boxed 0. Enum.Parse accepts a member name or numeric
        /// text, and throws on an unknown name, which GetDeviceFromCache's outer catch turns into a
        /// null device.
        /// </summary>
        object ReadChildElementEnum(XElement rootElement, Type enumType, string id)
        {
            var stringValue = ReadChildElementString(rootElement, id);
            if (string.IsNullOrEmpty(stringValue))
                return 0;
            return Enum.Parse(enumType, stringValue);
        }

        /// <summary>
        /// Method to get a device from a cache.
        /// Returns null on failure.
        /// </summary>
        /// <param name="path"></param>
        /// <returns>Device</returns>
        internal Device GetDeviceFromCache(string path)
        {
            // device stays null until the last step, so any early return or exception yields null.
            Device device = null;
            CachedDeviceHardware  cachedDeviceHardware = new CachedDeviceHardware();
            CachedDeviceSoftware  cachedDeviceSoftware = new CachedDeviceSoftware();
            CachedDeviceInternal cachedDevice = null;

            try
            {
                // A missing file is logged and returns null before XElement.Load is attempted.
                if (!File.Exists(path))
                {
                    LogService.Logger.ErrorFormat("XElement.Load {0} failed to find path: ", path);
                    return device;
                }

                //Load up the cached device xml file
                XElement deviceCacheXML = XElement.Load(path);

                //Ensure if we have something
                if (deviceCacheXML == null)
                {
                    LogService.Logger.ErrorFormat("XElement.Load {0} failed", path);
                    return null;
                }

                // The root may be the Device element itself or a wrapper whose direct child is
                // Device; only one level down is checked.
                XElement deviceElement = (!deviceCacheXML.Name.LocalName.Equals("Device"))
                    ? deviceCacheXML.Element("Device")
                    : deviceCacheXML;

                //If we don't have anything, no sense continuing
                if (deviceElement == null)
                {
                    LogService.Logger.ErrorFormat("Invalid root element for device");
                    return null;
                }

                // The PIN is read here as text for the hardware object, and again below as a
                // number for the cached device.
                cachedDeviceHardware.Pin = this.ReadAttributeString(deviceElement, "PIN");
                cachedDeviceHardware.ScreenWidth = this.ReadChildElementInt(deviceElement, "ScreenWidth");
                cachedDeviceHardware.ScreenHeight = ReadChildElementInt(deviceElement, "ScreenHeight");

                //Read software version info
                cachedDeviceSoftware.PlatformVersion = this.ReadChildElementString(deviceElement, "PlatformVersion");
                cachedDeviceSoftware.GallaViaVersion = ReadChildElementString(deviceElement, "GallaViaVersion");
                cachedDeviceSoftware.BundleVersion = ReadChildElementString(deviceElement, "BundleVersion");
                cachedDeviceSoftware.PhoneNumber = ReadChildElementString(deviceElement, "PhoneNumber");
                cachedDeviceSoftware.DisplayShortVersion = ReadChildElementString(deviceElement, "DisplayShortVersion");
                cachedDeviceSoftware.DisplayFullVersion = ReadChildElementString(deviceElement, "DisplayFullVersion");

                //Setup a new cached device object for the Device.
                cachedDevice = new CachedDeviceInternal(cachedDeviceSoftware, cachedDeviceHardware);

                var lastUpdateTime = this.ReadAttributeString(deviceElement, "LastUpdateDateTime");
                if (!string.IsNullOrEmpty(lastUpdateTime))
                {
                    try
                    {
                        // The attribute holds a Windows file time (100-nanosecond ticks since
                        // 1601), written by the cache methods via ToFileTime. If parsing fails,
                        // the error is logged and TimeLastContact is left unset.
                        cachedDevice.TimeLastContact = DateTime.FromFileTime(Convert.ToInt64(lastUpdateTime));
                    }
                    catch (Exception exception)
                    {
                        LogService.Logger.Error("Error parsing lastUpdateTime", exception);
                    }
                }
                
                // A PIN that is absent or not decimal text reads as 0.
                cachedDevice.Pin = ReadAttributeInt(deviceElement, "PIN");

                //Get rid of extra 0 padding in string PIN
                cachedDevice.sPin = (((cachedDevice.Pin & 0xE0000000) == 0) ? Convert.ToString(cachedDevice.Pin, 10) : Convert.ToString(cachedDevice.Pin, 16));

                cachedDevice.VendorId = ReadChildElementInt(deviceElement, "VendorID");
                cachedDevice.HardwareId = ReadChildElementInt(deviceElement, "HardwareID");
                // Kept nullable so that "no variant stored" is not read as variant 0.
                cachedDevice.HardwareVariant = ReadChildElementNullableInt(deviceElement, "HardwareVariant");
                cachedDevice.Guid = this.ReadChildElementString(deviceElement, "GUID");

                //Use the hardwareid to resolve a device class
                cachedDevice.DeviceClass = (DeviceClassType)ReadChildElementInt(deviceElement, "DeviceClass");
                if (cachedDevice.DeviceClass == DeviceClassType.Unknown)
                {
                    // When the stored class is Unknown, it is derived from the hardware id: this
                    // one id maps to GallaVia, and every other id maps to GallaViaPhoneOnly.
                    cachedDevice.DeviceClass = (cachedDevice.HardwareId == 0x6001A06 ? DeviceClassType.GallaVia : DeviceClassType.GallaViaPhoneOnly);
                }

                //Check if we have any device identifying information, don't cache otherwise
                if ((cachedDevice.VendorId == 0) && (cachedDevice.HardwareId == 0) && (cachedDevice.Guid == null) && (cachedDeviceHardware.ScreenWidth == 0))
                {
                    LogService.Logger.InfoFormat("Could not create a device from cached data: PIN: {0} ", cachedDevice.Pin);
                    return null;
                }

                //Set cached device uid here
                if (cachedDevice.Pin != 0)
                {
                    // The Uid prefers the PIN, in uppercase hex; for example, PIN 4660 gives
                    // "PIN:0x1234".
                    cachedDevice.Uid = "PIN:0x" + cachedDevice.Pin.ToString("X");
                }
                else if (cachedDevice.Guid.Length > 0)
                {
                    // The GUID is used for the Uid only when the PIN read as 0.
                    cachedDevice.Uid = "GUID:" + cachedDevice.Guid;
                }
                else
                {
                    // The last fallback builds the Uid from the object's hash code.
                    cachedDevice.Uid = "PTR:" + cachedDevice.GetHashCode();
                }

                //Extended properties
                CachedExtendedProperties extendedProperties = new CachedExtendedProperties();

                // The stored setting text must name an EncryptionState member or be numeric, or
                // the whole device is discarded by the catch below.
                extendedProperties.Encryption = (EncryptionState)ReadChildElementEnum(deviceElement, typeof(EncryptionState), "MassStorageFileEncryptionSetting");

                cachedDevice.ExtendedProperties = extendedProperties;

                // The Device receives the characteristics manager, which is null under the public
                // constructor.
                device = new Device(cachedDevice, this._characteristicsManager);
            }
            catch (Exception ex)
            {
                // Any exception, including XML load errors, is logged and the method returns null.
                LogService.Logger.Error("Could not create a device from cached data.", ex);
            }

            return device;
        }

        /// <summary>
        /// Method to read cached data return a string given the path.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="element"></param>
        /// <returns>string</returns>
        private string GetCachedDeviceData(string path, DeviceCacheElement element)
        {
            // There are three outcomes: a missing file returns null, while a missing element or a
            // load error returns string.Empty.
            try
            {
                //Ensure the path exists.
                if (!File.Exists(path))
                {
                    LogService.Logger.ErrorFormat("XElement.Load {0} failed to find path: ", path);
                    return null;
                }

                //Load up the cached device xml file
                XElement deviceCacheXML = XElement.Load(path);

                if (deviceCacheXML != null)
                {
                    //Find and return the single element with the requested name.
                    XElement returnElement = deviceCacheXML.Descendants(element.ToString()).Where(r => r.Value != null).FirstOrDefault();

                    if (returnElement == null)
                    {
                        return string.Empty;
                    }
                    else
                    {
                        return returnElement.Value;
                    }
                }
            }
            catch (Exception ex)
            {
                LogService.Logger.InfoFormat("Could not find cached data. [{0}] [{1}]", element, ex.Message);
            }

            return string.Empty;
        }

        /// <summary>
        /// Read cached device
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static XElement ReadCachedDevice(string path)
        {
            // Returns null when loading fails. Callers in this class call DescendantsAndSelf on
            // the result inside their own try, so a failed load ends in their catch.
            XElement deviceCacheXML = null;
            try
            {
                deviceCacheXML = XElement.Load(path);
            }
            catch (Exception ex)
            {
                LogService.Logger.Error("Could not read cached device XML.", ex);
            }
            return deviceCacheXML;
        }

        /// <summary>
        /// Get the cached device information
        /// </summary>
        /// <param name="pin"></param>
        /// <returns></returns>
        private string GetCachedDeviceFilePath(uint pin)
        {
            // The folder name is the PIN in uppercase hex with no prefix, for example 4660 gives
            // "1234"; GetCachedDevices enumerates these folders.
            var curPath = ConstantFolders.DeviceCacheDataPath.Combine<IFolderPath>(pin.ToString("X"));
            return curPath.Combine<IFilePath>("DeviceCache.xml").OriginalPath;
        }

        private void UpdateNonNullChildElement(Device device, XElement root, string element, uint? value)
        {
            // A null or zero value never overwrites what is stored.
            if (value == null || value == 0) return;
            
            // Writes only when the stored value differs, logging the old and new values; a missing
            // or unparsable stored value reads as null and so is replaced.
            var curValue = ReadChildElementNullableInt(root, element);
            if (curValue == value) return;

            LogService.Logger.InfoFormat("Device: {0} Updating cached device element. Element: {1} OldValue: {2} NewValue: {3}", device.InternalDevice.Uid, element, curValue, value);
            root.SetElementValue(element, value);
        }

        /// <summary>
        /// Method to cache device information.
        /// </summary>
        /// <param name="device"></param>
        internal bool CacheDeviceToDisk(Device device)
        {
            bool returnValue = false;
            // A device without a nonzero characteristics hardware id is refused before anything is
            // logged or written.
            if (device == null || device.Characteristics.HardwareId == 0)
            {
                LogService.Logger.ErrorFormat("Invalid device for caching");
                return false;
            }

            LogService.Logger.InfoFormat("Caching device. Device: {0} Pin: {1:X} HardwareId: {2:X} VendorId: {3} ScreenWidth: {4} ScreenHeight: {5} ", device.InternalDevice, device.PIN, device.HardwareID, device.VendorID, device.ScreenWidth, device.ScreenHeight);


            // The device's own hardware id, vendor id and screen size must all be present, and the
            // PIN must be nonzero, because the new-file path writes them all.
            if (device.PIN == 0 || device.HardwareID == null || device.HardwareID == 0 || device.VendorID == null || device.ScreenWidth == null || device.ScreenHeight == null)
            {
                LogService.Logger.ErrorFormat("Device: {0} Device in invalid state for caching", device.InternalDevice.Uid);
                return false;
            }

            string cachedDevicePath = GetCachedDeviceFilePath(device.PIN);
            XElement xmlData = null;

            try
            {
                if (File.Exists(cachedDevicePath))
                {
                    // Matches any element, the root included, whose PIN attribute equals the PIN
                    // in decimal, which is how XAttribute writes a uint. If no element matches,
                    // false is returned and nothing is saved.
                    xmlData = ReadCachedDevice(cachedDevicePath).DescendantsAndSelf().Where(e => (string)e.Attribute("PIN") == device.PIN.ToString()).FirstOrDefault();

                    if (xmlData == null)
                    {
                        return false;
                    }
                    else
                    {
                        // Refreshes the contact time as a file time, which GetDeviceFromCache
                        // reads back into TimeLastContact.
                        xmlData.SetAttributeValue("LastUpdateDateTime", DateTime.Now.ToFileTime());

                        var currentHardwareId = ReadChildElementInt(xmlData, "HardwareID");
                        // The stored hardware id is replaced when it is 0 or unparsable, or when a
                        // known device reports a different id.
                        if (currentHardwareId == 0 || (device.Characteristics.IsKnownDevice && (device.Characteristics.HardwareId != currentHardwareId)))
                        {
                            LogService.Logger.InfoFormat("Device: {0} Updating device hardwareid. OldValue: {1} NewValue: {2}",
                                device.InternalDevice.Uid, currentHardwareId,
                                device.Characteristics.HardwareId);
                            xmlData.SetElementValue("HardwareID", device.Characteristics.HardwareId);
                        }

                        UpdateNonNullChildElement(device, xmlData, "HardwareVariant", device.HardwareVariant);
                        UpdateNonNullChildElement(device, xmlData, "ScreenWidth", device.ScreenWidth);
                        UpdateNonNullChildElement(device, xmlData, "ScreenHeight", device.ScreenHeight);
                        UpdateNonNullChildElement(device, xmlData, "VendorID", device.VendorID);

                        // These elements are always rewritten. SetElementValue removes the child
                        // when the value is null, so a null property deletes the stored element.
                        // The GUID is the exception, guarded so an empty one keeps the stored
                        // value.
                        xmlData.SetElementValue("DeviceClass", (int)device.DeviceClass);
                        if (!string.IsNullOrEmpty(device.GUID))
                        {
                            xmlData.SetElementValue("GUID", device.GUID);
                        }
                        xmlData.SetElementValue("MassStorageFileEncryptionSetting", device.MassStorageFileEncryptionSetting);
                        xmlData.SetElementValue("GallaViaVersion", device.GallaViaAppsVersion);
                        xmlData.SetElementValue("PlatformVersion", device.PlatformVersion);
                        xmlData.SetElementValue("BundleVersion", device.BundleVersion);
                        xmlData.SetElementValue("PhoneNumber", device.PhoneNumber);
                        xmlData.SetElementValue("DisplayShortVersion", device.DisplayShortVersion);
                        xmlData.SetElementValue("DisplayFullVersion", device.DisplayFullVersion);
                    }
                }
                else
                {
                    // CreateDirectory does nothing if the folder exists. The folder name matches
                    // GetCachedDeviceFilePath.
                    Directory.CreateDirectory(Path.Combine(ConstantFolders.DeviceCacheDataPath.OriginalPath, device.PIN.ToString("X")));
                    // New files use Device as the root, which GetDeviceFromCache accepts directly.
                    // HardwareVariant is not written here and is only added by a later update
                    // through UpdateNonNullChildElement.
                    xmlData = new XElement("Device",
                        new XAttribute("PIN", device.PIN),
                        new XAttribute("LastUpdateDateTime", DateTime.Now.ToFileTime()),
                        new XElement("HardwareID", device.HardwareID),
                        new XElement("VendorID", device.VendorID),
                        new XElement("GUID", device.GUID),
                        new XElement("DeviceClass", (int)device.DeviceClass),
                        new XElement("MassStorageFileEncryptionSetting", device.MassStorageFileEncryptionSetting),
                        new XElement("GallaViaVersion", device.GallaViaAppsVersion),
                        new XElement("PlatformVersion", device.PlatformVersion),
                        new XElement("BundleVersion", device.BundleVersion),
                        new XElement("PhoneNumber", device.PhoneNumber),
                        new XElement("ScreenWidth", device.ScreenWidth),
                        new XElement("ScreenHeight", device.ScreenHeight),
                        new XElement("DisplayShortVersion", device.DisplayShortVersion),
                        new XElement("DisplayFullVersion", device.DisplayFullVersion)
                    );
                }

                // Saves xmlData as the whole file. If the match was nested in a wrapper, the file
                // then holds just that element, which GetDeviceFromCache still reads as the root.
                xmlData.Save(cachedDevicePath);
                returnValue = true;
            }
            catch (Exception ex)
            {
                LogService.Logger.Error("Could not cache device data to disk.", ex);
                returnValue = false;
            }

            return returnValue;
        }


        /// <summary>
        /// Method to cache device information.
        /// </summary>
        /// <param name="device"></param>
        /// <param name="data"></param>
        /// <param name="element"></param>
        public bool CacheDeviceDataToDisk(IDevice device, string data, DeviceCacheElement element)
        {
            bool returnValue = false;

            // Only a present device with a nonzero hardware id is required here; PIN and screen
            // values are not checked.
            if (device == null || device.Characteristics.HardwareId == 0)
            {
                LogService.Logger.ErrorFormat("Device in invalid state for caching");
                return false;
            }

            string cachedDevicePath = GetCachedDeviceFilePath(device.PIN);
            XElement xmlData = null;

            try
            {
                if (File.Exists(cachedDevicePath))
                {
                    // Uses the same PIN match as CacheDeviceToDisk, but LastUpdateDateTime is not
                    // refreshed on this path.
                    xmlData = ReadCachedDevice(cachedDevicePath).DescendantsAndSelf().Where(e => (string)e.Attribute("PIN") == device.PIN.ToString()).FirstOrDefault();
                    if (xmlData == null)
                    {
                        return false;
                    }
                    // The element name comes from the enum's ToString; null data removes the
                    // element instead of writing it.
                    xmlData.SetElementValue(element.ToString(), data);
                }
                else
                {
                    Directory.CreateDirectory(Path.Combine(ConstantFolders.DeviceCacheDataPath.OriginalPath, device.PIN.ToString("X")));
                    // A new file holds only the PIN, the timestamp and this one element.
                    // GetDeviceFromCache rejects such a file, since every identifier reads as zero
                    // or null, until CacheDeviceToDisk merges in the full record.
                    xmlData = new XElement("Device",
                        new XAttribute("PIN", device.PIN),
                        new XAttribute("LastUpdateDateTime", DateTime.Now.ToFileTime()),
                        new XElement(element.ToString(), data)
                    );
                }
                xmlData.Save(cachedDevicePath);
                returnValue = true;
            }
            catch (Exception ex)
            {
                LogService.Logger.Error("Could not cache device data to disk.", ex);
                returnValue = false;
            }

            return returnValue;
        }

        /// <summary>
        /// Remove device from cache
        /// </summary>
        /// <param name="device"></param>
        public void RemoveDeviceFromCache(IDevice device)
        {
            LogService.Logger.InfoFormat("Removing device from cache. {0}", device);
            string cachedDevicePath = GetCachedDeviceFilePath(device.PIN);
            try
            {
                // Only the XML file is removed and the PIN folder stays; GetCachedDevices skips
                // folders without the file.
                File.Delete(cachedDevicePath);
            }
            catch (Exception ex)
            {
                LogService.Logger.Error("Error deleting cached device information.", ex);
            }
        }

        #region Member Variables

        /// <summary>
        /// The list returned by GetCachedDevices; it is reused and refilled on each call.
        /// </summary>
        private List<Device> _devices;
        /// <summary>
        /// Passed to every Device built from the cache; it is null when the public constructor was
        /// used.
        /// </summary>
        private readonly ModelCharacteristicsManager _characteristicsManager;
        #endregion Member Variables
    }
}
