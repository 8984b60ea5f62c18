/*
 * Loads a device characteristics XML file from the user's supported-devices folder and answers
 * questions about device models and software behaviour from it. The constructor validates the data
 * files, schedules a background download for fifteen seconds later and parses whatever file is
 * already present; when the downloader reports completion the file is parsed again and
 * SupportedDevicesChanged is raised. Model lookups join Device elements to DeviceFamily elements
 * by family id and copy their values into a ModelCharacteristics. Software lookups read boolean
 * defaults that can be flipped by version ranges. Every query first checks the shared parsed root
 * and its loaded flag.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using System.Xml;
using System.Xml.Linq;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;
using CalneVio.Common.Constants;
using CalneVio.Common.Resources;
using CalneVio.Services.Device;
using CalneVio.Services.Logging;
using CalneVio.Services.Tasks;

namespace CalneVio.Services.DeviceManager.Characteristics
{
    /// <summary>
    /// When disposed, it unhooks the downloader's completion event so a later download no longer
    /// reloads data into this instance.
    /// </summary>
    internal class ModelCharacteristicsManager : DisposableBase, IModelCharacteristicsManager
    {
        /// <summary>
        /// True only while the most recent parse succeeded; it is reset before each parse. Query
        /// methods return null or false while it is false, even though _docroot may still hold an
        /// older tree.
        /// </summary>
        private bool _loadedFromXmlLResourceFile;

        /// <summary>
        /// Root of the last successfully parsed file. GetDeviceModelInfo may rewrite the Name text
        /// of the hardware-id-0 family inside this tree.
        /// </summary>
        private XElement _docroot;
        private IFilePath _xmlFilePath;

        private IDeviceSupportDownloader _downloader;

        /// <summary>
        /// The pending or finished download task; it is replaced with a new one once it has ended.
        /// </summary>
        private Task _deviceUpdateDownload;

        /// <summary>
        /// Computed once per successful parse, so it reflects the file as it was at load time.
        /// </summary>
        private bool _areMediaServerClientsAvailable;

        public event EventHandler SupportedDevicesChanged;

        /// <summary>
        /// InitializeSupportedDevices must run first because it sets _xmlFilePath, which the load
        /// reads. The scheduled download is delayed, so this first parse uses the file already on
        /// disk.
        /// </summary>
        public ModelCharacteristicsManager()
        {
            InitializeSupportedDevices();

            try
            {
                LoadDeviceCharacteristicsXml();
            }
            catch (XmlException xe)
            {
                LogService.Logger.Error("Error parsing DeviceCharacteristics.xml", xe);
            }
            catch (IOException ioe)
            {
                LogService.Logger.Error("Error reading DeviceCharacteristics.xml", ioe);
            }
        }

        /// <summary>
        /// Builds the path, validates the app data files, wires the downloader to reload on
        /// completion and starts a delayed download task.
        /// </summary>
        private void InitializeSupportedDevices()
        {
            _loadedFromXmlLResourceFile = false;

            var filepath = ConstantFolders.UserSupportedDevices;

            _xmlFilePath = filepath.Combine<IFilePath>("DeviceCharacteristics.xml");
            var xmlFileValidator = new CharacteristicsDataValidator(_xmlFilePath);
            xmlFileValidator.ValidateAppDataFiles();

            // One validators instance is shared by the web downloader and the device support
            // downloader.
            var validators = new SecurityValidators();
            var downloader = new WebFileDownloader(validators);

            _downloader = new DeviceSupportDownloader(filepath, downloader, validators);
            _downloader.DownloadComplete += OnDownloaderDeviceSupportFilesetUpdated;

            _deviceUpdateDownload = new Task("DownloadAndUpdateSupportedDevices");
            _deviceUpdateDownload.AddOperation(() =>
                {
                    _downloader.Download();
                });

            // The fifteen-second delay means the first download starts well after construction has
            // parsed the local copy.
            _deviceUpdateDownload.RunOnThreadPoolAfter(TimeSpan.FromSeconds(15));
        }

        /// <summary>
        /// If the previous task has ended, a new one starts immediately with no delay. Either way
        /// the call blocks in IsEndedWait until the current task ends, which can include the
        /// initial delayed task if it has not finished yet. It returns true whatever the download
        /// outcome.
        /// </summary>
        public bool RequestDeviceCharacteristicUpdate()
        {
            //if the task has ended then re-create it and run it again.
            if (_deviceUpdateDownload.IsEnded)
            {
                _deviceUpdateDownload = new Task("DownloadAndUpdateSupportedDevices");
                _deviceUpdateDownload.AddOperation(() =>
                    {
                        _downloader.Download();
                    });
                _deviceUpdateDownload.RunOnThreadPool();
            }

            _deviceUpdateDownload.IsEndedWait();

            return true;
        }

        /// <summary>
        /// The XML is reloaded before the event is raised, so subscribers that query in their
        /// handler see the new data.
        /// </summary>
        private void OnDownloaderDeviceSupportFilesetUpdated(object sender, EventArgs args)
        {
            ReLoadDeviceCharacteristicsXml();
            Eventer.Raise(this, SupportedDevicesChanged, EventArgs.Empty);
        }

        /// <summary>
        /// Clearing the flag first means that, if this parse fails, queries report no data rather
        /// than serving the previous tree.
        /// </summary>
        private void ReLoadDeviceCharacteristicsXml()
        {
            _loadedFromXmlLResourceFile = false;
            LoadDeviceCharacteristicsXml();
        }

        /// <summary>
        /// Reads the file as a fragment, ignoring comments and whitespace. The media-server flag is
        /// computed after _docroot is assigned because that method reads _docroot. The loaded flag
        /// is set last, so any exception leaves it false.
        /// </summary>
        private void LoadDeviceCharacteristicsXml()
        {
            var settings = new XmlReaderSettings();
            settings.ConformanceLevel = ConformanceLevel.Fragment;
            settings.IgnoreComments = true;
            settings.IgnoreWhitespace = true;

            try
            {
                var reader = XmlReader.Create(_xmlFilePath.OriginalPath, settings);
                _docroot = System.Xml.Linq.XElement.Load(reader);
                _areMediaServerClientsAvailable = LoadMediaServerClientsFlagFromXmlFile();
                _loadedFromXmlLResourceFile = true;
            }
            catch (XmlException xe)
            {
                LogService.Logger.Error("Error parsing DeviceCharacteristics.xml", xe);
            }
            catch (IOException ioe)
            {
                LogService.Logger.Error("Error reading DeviceCharacteristics.xml", ioe);
            }
            catch (InvalidOperationException ioe) // <- Thrown when something fails during the XML load
            {
                LogService.Logger.Error("Error parsing DeviceCharacteristics.xml", ioe);
            }
        }

        public bool LoadedFromXmlResourceFile
        {
            get
            {
                return _loadedFromXmlLResourceFile;
            }
        }

        public bool AreMediaServerClientsAvailable
        {
            get
            {
                return _areMediaServerClientsAvailable;
            }
        }

        /// <summary>
        /// Tries three lookups in turn. For example, hwid 0x1234ABCD with variant 2 first looks for
        /// "1234ABCD-02", then for "1234ABCD", and reports the variant as null if only the plain id
        /// matched. If neither matches, IsKnownDevice is false and the hardware id 0 entry is used
        /// as a generic profile. If even that is absent, the result carries only HardwareId,
        /// IsKnownDevice and HardwareVariant.
        /// </summary>
        public ModelCharacteristics FindByHardwareId(uint hwid, uint? variant)
        {
            var mi = GetDeviceModelInfo(hwid, variant);
            if (mi == null)
            {
                mi = GetDeviceModelInfo(hwid);
                variant = null;
            }

            var mc = new ModelCharacteristics();
            mc.HardwareId = hwid;
            mc.IsKnownDevice = mi != null;
            mc.HardwareVariant = variant;

            if (mi == null)
            {
                mc.IsKnownDevice = false;
                mi = GetDeviceModelInfo(0);

                if (mi == null)
                {
                    return mc;
                }
            }

            mc.ModelNumber = (string)mi.Device.Element("Model");
            // The name is taken from the device, then the family, and otherwise keeps whatever
            // default ModelCharacteristics already holds. MinimumDesktopVersion below follows the
            // same order.
            mc.ModelName = (string)mi.Device.Element("Name") ?? (string)mi.Family.Element("Name") ?? mc.ModelName;

            string version = (string)mi.Device.Element("MinimumDesktopVersion") ?? (string)mi.Family.Element("MinimumDesktopVersion");
            mc.MinimumDesktopVersion = (version != null) ? new VersionInfo(version) : mc.MinimumDesktopVersion;

            //Load device image.
            var imageElement = mi.Device.Element("Image") ?? mi.Family.Element("Image");
            IFilePath imageFile = null;
            if (imageElement != null)
            {
                // The image path is relative to the supported-devices folder.
                imageFile = ConstantFolders.UserSupportedDevices.Combine<IFilePath>((string)imageElement.Element("Path"));
            }

            // GetDeviceImage returns null when there is no file or it cannot be decoded.
            var deviceImage = GetDeviceImage(imageFile);
            mc.DeviceImage = deviceImage; 

            //load hardware characteristics
            XElement hardware = mi.Family.Element("Hardware");
            if (hardware != null)
            {
                //Mass storage volumes
                XElement xmsv = hardware.Element("MassStorageVolumes");
                if (xmsv != null)
                {
                    // The explicit casts to int and bool on XAttribute throw when the attribute is
                    // missing. Once an element such as MassStorageVolumes or Screen is present,
                    // its attribute is therefore required. The drive attributes below use long?
                    // casts and stay optional.
                    mc.MassStorageVolumeCount = (int)xmsv.Attribute("Count");
                }

                XElement xscreen = hardware.Element("Screen");
                if (xscreen != null)
                {
                    mc.IsScreenRotatable = (bool)xscreen.Attribute("Rotatable");
                }

                //Drive settings
                XElement drivesettings = hardware.Element("DriveSettings");
                if (drivesettings != null)
                {
                    XElement intdrv = drivesettings.Element("InternalDrive");
                    if (intdrv != null)
                    {
                        // Drive values are applied only when the drive object is a
                        // DriveCharacteristics; otherwise they are silently skipped.
                        var driveCharacts = mc.InternalDrive as DriveCharacteristics;
                        if (driveCharacts != null) 
                        {
                            long? xmin = (long?)intdrv.Attribute("MinimumReservedSpace");
                            if (xmin != null)
                            {
                                driveCharacts.MinimumReservedSpace = xmin.Value;
                            }

                            long? intcap = (long?)intdrv.Attribute("InternalCapacity");
                            if (intcap != null)
                            {
                                driveCharacts.InternalCapacity = intcap.Value;
                            }
                        }
                    }

                    XElement sddrv = drivesettings.Element("SdCard");

                    if (sddrv != null)
                    {
                        var driveCharacts = mc.SdCard as DriveCharacteristics;
                        if (driveCharacts != null)
                        {
                            long? xmin = (long?)sddrv.Attribute("MinimumReservedSpace");
                            if (xmin != null)
                            {
                                driveCharacts.MinimumReservedSpace = xmin.Value;
                            }
                        }
                    }
                }

                //Video settings
                XElement supportedvideosettings = hardware.Element("SupportedVideoSettings");
                if (supportedvideosettings != null)
                {
                    // All three attributes are required once SupportedVideoSettings is present.
                    mc.LowVideoQualityBitrate = (int)supportedvideosettings.Attribute("Low");
                    mc.HighVideoQualityBitrate = (int)supportedvideosettings.Attribute("High");
                    mc.MaxVideoFps = (int)supportedvideosettings.Attribute("MaxFps");

                    string exts = (string)supportedvideosettings.Attribute("Extensions");

                    if (!string.IsNullOrEmpty(exts))
                    {
                        // Split does not trim, so "mp4, avi" yields "mp4" and " avi".
                        mc.SupportedVideoExtensions = exts.Split(',');
                    }

                    XElement ustargetdimensions = supportedvideosettings.Element("TranscodeTargetDimensions");

                    if (ustargetdimensions != null)
                    {
                        mc.TranscodeTargetVideoHeight = (int)ustargetdimensions.Attribute("Height");
                        mc.TranscodeTargetVideoWidth = (int)ustargetdimensions.Attribute("Width");
                    }

                    XElement usdimensions = supportedvideosettings.Element("MaxSupportedDimensions");

                    if (usdimensions != null)
                    {
                        mc.MaxSupportedVideoHeight = (int)usdimensions.Attribute("Height");
                        mc.MaxSupportedVideoWidth = (int)usdimensions.Attribute("Width");
                    }

                    XElement pdsettings = supportedvideosettings.Element("SupportedFourCcCodes");

                    if (pdsettings != null)
                    {
                        string fourCcCodes = (string)pdsettings.Attribute("FourCcCodes");
                        if (!string.IsNullOrEmpty(fourCcCodes))
                        {
                            mc.SupportedFourCcCodes = fourCcCodes.Split(',');
                        }
                    }

                    XElement ddtsettings = supportedvideosettings.Element("DefaultTranscodeSettings");

                    if (ddtsettings != null)
                    {
                        mc.DefaultIsTrancodeEnabled = (bool)ddtsettings.Attribute("IsTranscodeEnabled");
                    }

                    XElement pencoder = supportedvideosettings.Element("PreferredEncoder");

                    if (pencoder != null)
                    {
                        string name = (string)pencoder.Attribute("Name");

                        if (!string.IsNullOrEmpty(name))
                        {
                            mc.PreferredEncoder = name;
                        }
                    }
                }

                //Audio settings
                XElement supportedaudiosettings = hardware.Element("SupportedAudioSettings");
                if (supportedaudiosettings != null)
                {
                    XElement channels = supportedaudiosettings.Element("NumberOfAudioChannels");
                    if (channels != null)
                    {
                        mc.NumberOfAudioChannels = (int)channels.Attribute("Channels");
                    }
                }

                //Picture settings
                XElement supportedpicturesettings = hardware.Element("SupportedPictureSettings");
                if (supportedpicturesettings != null)
                {
                    XElement poptimization = supportedpicturesettings.Element("Optimization");
                    if (poptimization != null)
                    {
                        mc.IsPictureOptimizationSupported = (bool)poptimization.Attribute("IsSupported");
                    }
                }
            }

            // Feature support also prefers the device element over the family element.
            mc.FeatureSupport = GetFeatureSupport(mi.Device, mi.Family);

            return mc;
        }

        /// <summary>
        /// Returns true when any of the three thumbnail flags on the device's characteristics was
        /// rewritten. It returns false without changes when nothing is loaded or there is no
        /// SoftwareCharacteristics element. The casts assume device.Characteristics is a
        /// ModelCharacteristics.
        /// </summary>
        public bool GetSoftwareCharacteristics(IDevice device)
        {
            bool updated = false;

            if (!LoadedFromXmlResourceFile)
            {
                LogService.Logger.Error("No device characteristics loaded");
                return false;
            }

            //Software characteristics
            var sc = _docroot.Element("SoftwareCharacteristics");
            if (sc == null)
            {
                return false;
            }

            bool? scval = GetSoftwareCharacteristic(device, "WriteThumbnailDb", sc);
            // The stored bool is compared with a nullable result. A null result never equals it,
            // so a missing characteristic rewrites the flag and sets updated on every call.
            if (device.Characteristics.BbThumbDbRequired != scval)
            {
                var devchar = (ModelCharacteristics)device.Characteristics;
                // A missing WriteThumbnailDb entry becomes false, whereas the two time-offset
                // entries below treat a missing entry as true.
                devchar.BbThumbDbRequired = scval ?? false;
                updated = true;
            }

            scval = GetSoftwareCharacteristic(device, "WriteThumbnailDbTimeOffsetInternal", sc);
            if (device.Characteristics.BbThumbTimeOffsetRequiredInternal != scval)
            {
                var devchar = (ModelCharacteristics)device.Characteristics;

                //Special case where null is really true
                devchar.BbThumbTimeOffsetRequiredInternal = scval == null || scval.Value;
                updated = true;
            }

            scval = GetSoftwareCharacteristic(device, "WriteThumbnailDbTimeOffsetExternal", sc);
            if (device.Characteristics.BbThumbTimeOffsetRequiredExternal != scval)
            {
                var devchar = (ModelCharacteristics)device.Characteristics;

                //Special case where null is really true
                devchar.BbThumbTimeOffsetRequiredExternal = scval == null || scval.Value;
                updated = true;
            }

            return updated;
        }

        /// <summary>
        /// Takes the first Characteristic element anywhere under the section whose Name matches. It
        /// returns null only when nothing is loaded or no entry matches. A matching entry must have
        /// a DefaultValue element, because the bool cast throws when it is absent.
        /// </summary>
        private bool? GetSoftwareCharacteristic(IDevice device, string characteristicName, XElement softwareCharacteristics)
        {
            if (!LoadedFromXmlResourceFile)
            {
                return null;
            }

            var enumerator = from characteristic in softwareCharacteristics.Descendants("Characteristic")
                             where (string) characteristic.Attribute("Name") == characteristicName
                             select characteristic;

            var charinfo = enumerator.FirstOrDefault();
            if (charinfo == null)
            {
                return null;
            }

            bool? retval = (bool)charinfo.Element ("DefaultValue");

            return CheckForOverride(charinfo, retval, device);
        }

        private bool? CheckForOverride(XElement charinfo, bool? defaultvalue, IDevice device)
        {
            //check override:
            XElement overrideElement = charinfo.Element("Override");

            if (overrideElement == null)
            {
                return defaultvalue;
            }

            VersionInfo gallaviaVersion;
            try
            {
                gallaviaVersion = new VersionInfo(device.GallaViaAppsVersion);
            }
            catch (VersionInfoException)
            {
                gallaviaVersion = new VersionInfo("6.0.0.0");
            }

            return CheckForVersionMatchOverride(overrideElement, defaultvalue, gallaviaVersion);
        }


        /// <summary>
        /// Only overrides with type VersionMatch on GallaViaVersion are evaluated; any other type
        /// or target leaves the default as it is.
        /// </summary>
        private bool? CheckForVersionMatchOverride(XElement overrideNode, bool? defaultvalue, VersionInfo gallaviaVersion)
        {
            string type = (string)overrideNode.Attribute (ConstantsXml.AttributeNames.Type);
            string on = (string)overrideNode.Attribute (ConstantsXml.AttributeNames.On);

            if (type == "VersionMatch" &&
                on == "GallaViaVersion")
            {
                return OverrideDefaultAsRequired(overrideNode, defaultvalue, gallaviaVersion);
            }

            return defaultvalue;
        }

        /// <summary>
        /// Each range may set any mix of the four bounds, and a missing bound does not constrain.
        /// The first range whose bounds all admit the version returns the negated default. For
        /// example, with default true and a range of LowerInclusive="5.0" and UpperExclusive="6.0",
        /// version 5.2 returns false, while 6.0 fails the upper bound and moves on to the next
        /// range. A range with no bounds matches every version. A null default stays null because
        /// negating a null bool? gives null.
        /// </summary>
        private bool? OverrideDefaultAsRequired(XElement rangesParent, bool? defaultvalue, VersionInfo gallaviaVersion)
        {
            //check the ranges.  If a range returns a boolean match then set the value to that value.
            var ranges = rangesParent.Elements ("Range");

            foreach (XElement range in ranges)
            {
                string lowerinc = (string)range.Attribute ("LowerInclusive");
                string lowerexc = (string)range.Attribute ("LowerExclusive");
                string upperinc = (string)range.Attribute ("UpperInclusive");
                string upperexc = (string)range.Attribute ("UpperExclusive");

                VersionInfo lowerInclVers = string.IsNullOrEmpty(lowerinc) ? null : new VersionInfo(lowerinc);
                VersionInfo lowerExclVers = string.IsNullOrEmpty(lowerexc) ? null : new VersionInfo(lowerexc);
                VersionInfo upperInclVers = string.IsNullOrEmpty(upperinc) ? null : new VersionInfo(upperinc);
                VersionInfo upperExclVers = string.IsNullOrEmpty(upperexc) ? null : new VersionInfo(upperexc);

                if (lowerInclVers != null && gallaviaVersion < lowerInclVers)
                {
                    continue;
                }

                if (lowerExclVers != null && gallaviaVersion <= lowerExclVers)
                {
                    continue;
                }

                if (upperInclVers != null && gallaviaVersion > upperInclVers)
                {
                    continue;
                }

                if (upperExclVers != null && gallaviaVersion >= upperExclVers)
                {
                    continue;
                }

                //found
                return !defaultvalue;
            }

            //not found
            return defaultvalue;
        }

        /// <summary>
        /// Builds the lookup key as eight uppercase hex digits, plus a dash and two hex digits when
        /// a variant is given. For example, 0x1A2B with variant 3 gives "00001A2B-03". The key is
        /// compared case-insensitively against HardwareID. A device whose Family has no matching
        /// FamilyID drops out of the join.
        /// </summary>
        private ModelInfo GetDeviceModelInfo(uint hwid, uint? variant = null)
        {
            string strhwid;
            if (!LoadedFromXmlResourceFile)
            {
                LogService.Logger.Error("No device characteristics loaded");
                return null;
            }

            if (variant != null)
            {
                strhwid = String.Format("{0}-{1}", hwid.ToString("X8"), variant.Value.ToString("X2"));
            }
            else
            {
                strhwid = hwid.ToString("X8");
            }

            XElement devices = _docroot.Element("Devices");
            XElement deviceFamilies = _docroot.Element("DeviceFamilies");

            if (devices == null || deviceFamilies == null)
            {
                return null;
            }

            var enumerator = from device in devices.Descendants("Device")
                             join devicefamily in deviceFamilies.Descendants("DeviceFamily") on (string)device.Attribute("Family") equals (string)devicefamily.Attribute("FamilyID")
                             where ((string)device.Attribute("HardwareID")).Equals(strhwid, StringComparison.InvariantCultureIgnoreCase)
                             select new ModelInfo { Device = device, Family = devicefamily };

            ModelInfo mi = null;

            try
            {
                // First throws when nothing matches; that exception is logged as a warning and
                // leaves mi null.
                mi = enumerator.First();
            }
            catch (Exception ex)
            {
                LogService.Logger.Warn("Query for ModelInfo raised exception", ex);
            }

            if (mi == null)
            {
                LogService.Logger.WarnFormat("No device characteristics found for hwid={0:X}", hwid);
            }
            else if (hwid == 0 && mi.Family != null && ((string)mi.Family.Element("Name")).Equals("Unknown Device"))
            {
                XElement indicator = mi.Family.Element("Name");
                if (indicator != null)
                {
                    indicator.ReplaceNodes(Language.UnknownDevice);
                }
            }

            return mi;
        }

        /// <summary>
        /// True when at least one device-family pair reports MediaServer support, using the same
        /// device-then-family lookup as GetFeatureSupport. Query exceptions are logged and give
        /// false.
        /// </summary>
        private bool LoadMediaServerClientsFlagFromXmlFile()
        {
            if (_docroot == null)
            {
                LogService.Logger.Error("No device characteristics loaded");
                return false;
            }

            XElement devices = _docroot.Element("Devices");
            XElement deviceFamilies = _docroot.Element("DeviceFamilies");

            if (devices == null || deviceFamilies == null)
            {
                return false;
            }

            var enumerator = from device in devices.Descendants("Device")
                             join devicefamily in deviceFamilies.Descendants("DeviceFamily") on (string)device.Attribute("Family") equals (string)devicefamily.Attribute("FamilyID")
                             where GetFeatureSupport(device, devicefamily).MediaServer
                             select new ModelInfo { Device = device, Family = devicefamily };

            try
            {
                return enumerator.Any();
            }
            catch (Exception ex)
            {
                LogService.Logger.Warn("Query for ModelInfo raised exception", ex);
            }

            return false;
        }

        /// <summary>
        /// The image decodes fully during EndInit because of the OnLoad cache option, which lets
        /// the stream be closed afterwards. Freezing makes the bitmap usable from other threads.
        /// Decode errors yield null, but an exception from OpenRead is outside the try and
        /// propagates.
        /// </summary>
        private BitmapImage GetDeviceImage(IFilePath imageFile)
        {
            BitmapImage deviceImage = null;

            if (imageFile != null && imageFile.Exists)
            {
                using (Stream imageStream = imageFile.OpenRead())
                {
                    try
                    {
                        deviceImage = new BitmapImage();
                        deviceImage.BeginInit();
                        deviceImage.CacheOption = BitmapCacheOption.OnLoad;
                        deviceImage.CreateOptions = BitmapCreateOptions.None;
                        deviceImage.StreamSource = imageStream;
                        deviceImage.EndInit();

                        if (deviceImage.CanFreeze)
                        {
                            deviceImage.Freeze();
                        }
                    }
                    catch (Exception)
                    {
                        deviceImage = null;
                    }
                }
            }

            return deviceImage;
        }

        /// <summary>
        /// Uses the device's FeatureSupport element if present, then the family's, and otherwise
        /// the shared Default instance.
        /// </summary>
        private FeatureSupportCharacteristics GetFeatureSupport(XElement deviceElement, XElement familyElement)
        {
            XElement featureSupportElement = deviceElement.Element("FeatureSupport") ?? familyElement.Element("FeatureSupport");

            if (featureSupportElement == null)
            {
                return FeatureSupportCharacteristics.Default;
            }

            return new FeatureSupportCharacteristics(featureSupportElement);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _downloader.DownloadComplete -= OnDownloaderDeviceSupportFilesetUpdated;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Pairs a matched Device element with its DeviceFamily element.
        /// </summary>
        private class ModelInfo
        {
            public XElement Device { get; set; }
            public XElement Family { get; set; }
        }
    }
}
