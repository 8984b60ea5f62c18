using System.IO;
using System.Xml;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Unity;
using Torrora.Application.Utilities.Configuration;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using CalneVio.Common.Configuration;
using Torrora.Media.CommandRunner.SyncEvents;
using Torrora.Media.Device;

namespace Torrora.Media.Sync.MobileMediaSync
{
    public class MobileMediaSyncDeviceSynchronizer : IMobileMediaSyncDeviceSynchronizer
    {
        private readonly IBBMusicSyncAPI _api;
        private readonly IMobileMediaSyncDeviceConfigurationManager _deviceConfigurationManager;
        private readonly IEventAggregator _eventAggregator;
        private readonly IUnityContainer _unityContainer;

        #region Constructors

        public MobileMediaSyncDeviceSynchronizer(IUnityContainer unityContainer,
                                                 IMobileMediaSyncDeviceConfigurationManager deviceConfigurationManager)
        {
            _unityContainer = unityContainer;
            _eventAggregator = unityContainer.Resolve<IEventAggregator>();
            _api = unityContainer.Resolve<IBBMusicSyncAPI>();
            _deviceConfigurationManager = deviceConfigurationManager;

            // This is a static property that every constructed instance overwrites; it stays null
            // when the .alx file or its version node is missing.
            AlxVersionNumber = GetVersionInfoFromAlxFile();
        }

        public static string AlxVersionNumber { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Sync Wireless Metadata [PIM only] to the given current device, by first verifying it's enabled.
        /// </summary>
        public void UpdateCurrentDeviceWithWirelessMetadata<T>() where T : class, IMobileMediaSyncService
        {
            // Metadata is sent only to a device that is enabled and whose app version passes the
            // check; an outdated device is disabled instead.
            if (_deviceConfigurationManager.IsCurrentDeviceEnabled())
            {
                //only send metadata if device is up to date
                if (ValidateCurrentDeviceIsUpToDate())
                {
                    //build service - this should never be null based on the specified type
                    T mediaSyncMobileService = _api.GetService<T>();
                    mediaSyncMobileService.SyncCurrentDeviceWithDesktopForRemoteMusic(false);
                }
                else
                {
                    //disable the device - this will prevent .pim files from downloading
                    _deviceConfigurationManager.DisableCurrentDevice();
                }
            }
        }

        /// <summary>
        /// Returns true if the current device apps version is the same or newer than what Desktop expects, false otherwise and publishes CurrentDeviceNotUpToDate
        /// </summary>
        public bool ValidateCurrentDeviceIsUpToDate()
        {
            var deviceService = _unityContainer.Resolve<IDeviceService>();
            IGallaViaInfo device = deviceService.CurrentDevice;
            if (device == null)
                return false;
            DeviceAppStatus status = DetermineDeviceAppStatus(device);
            // Only MustUpdate fails this check; NotInstalled and Ok both return true.
            if (status == DeviceAppStatus.MustUpdate)
            {
                _eventAggregator.GetEvent<UnsupportedDeviceAppVersionFound>().Publish("net_torrora_bb_bbvegas_core");
                return false;
            }
            return true;
        }

        private DeviceAppStatus DetermineDeviceAppStatus(IGallaViaInfo device)
        {
            //figure out the status of the current device
            //read the device's reported version and compare it against what desktop wants
            string deviceVersion = SimpleConfiguration.GetDeviceSetting(_unityContainer, "Media", device.Pin.ToString(),
                                                                        MediaConfiguration.WifiMusicSyncVersion,
                                                                        string.Empty);
            if (string.IsNullOrEmpty(deviceVersion))
                return DeviceAppStatus.NotInstalled;

            var jarMinSupportedVersion = new VersionInfo("1.0.1");
            var deviceReportedVersion = new VersionInfo(deviceVersion);
            var alxVersion = new VersionInfo(AlxVersionNumber);

            // Early out since we do not have a valid version of the midlet
            if (deviceReportedVersion.MajorVersion == 0 && deviceReportedVersion.MinorVersion == 0 &&
                deviceReportedVersion.MajorRevision == 0 && deviceReportedVersion.MinorRevision == 0)
            {
                return DeviceAppStatus.NotInstalled;
            }

            // The midlet will visually warn the user if they ever attempt to sync
            if (deviceReportedVersion < jarMinSupportedVersion)
            {
                return DeviceAppStatus.MustUpdate;
            }

            // We are finished if the device is older
            if (deviceReportedVersion < alxVersion)
            {
                return DeviceAppStatus.MustUpdate;
            }
            
            return DeviceAppStatus.Ok;
        }

        private static string GetVersionInfoFromAlxFile()
        {
            string commonFilesLocationPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonProgramFiles), "Example Devices\\Shared\\Applications");
            var alxFilePath = new FilePath(Path.Combine(commonFilesLocationPath, @"MediaSyncMobile\net_torrora_bb_bbvegas.alx"));
            string alxVersionString = null;

            if (alxFilePath.Exists)
            {
                using (var reader = new XmlTextReader(alxFilePath.OpenRead()))
                {
                    var doc = new XmlDocument();
                    doc.Load(reader);
                    // The first version element found anywhere in the document is used.
                    XmlNode node = doc.SelectSingleNode("//version");
                    if (node != null)
                        alxVersionString = node.InnerText;
                }
            }

            return alxVersionString;
        }

        #endregion
    }
}
