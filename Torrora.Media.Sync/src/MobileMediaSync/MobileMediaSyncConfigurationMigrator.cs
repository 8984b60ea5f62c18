/*
 * Copies one device's media sync settings from the XML configuration into the registry.
 * MobileMediaSyncDeviceConfigurationManager builds this during its own construction, passing
 * itself in. For each known device it calls IsDeviceEnabledInConfigFile and, when that is true,
 * MigrateToRegistry. The disconnected configuration manager supplies the old values and the
 * disconnected registry manager stores them; both are created here rather than injected.
 */
using Microsoft.Practices.Unity;
using Torrora.Application.Utilities.Configuration;
using CalneVio.Common.Configuration;
using CalneVio.Services.Device;

namespace Torrora.Media.Sync.MobileMediaSync
{
    /// <summary>
    /// Attempts to migrate Device SIPS media sync settings to what Device SIPS media sync is capable of reading as a version update.
    /// </summary>
    internal class MobileMediaSyncConfigurationMigrator
    {
        private readonly IUnityContainer _unityContainer;
        private readonly MobileMediaSyncDeviceConfigurationManager _configurationFileManager;
        private readonly MobileMediaSyncDisconnectedConfigurationManager _disconnectedConfigurationFileManager;
        private readonly MobileMediaSyncDisconnectedRegistryManager _disconnectedRegistryManager;

        #region Constructors

        public MobileMediaSyncConfigurationMigrator(IUnityContainer unityContainer,
                                                    MobileMediaSyncDeviceConfigurationManager
                                                        mobileMediaSyncDeviceConfigurationManager)
        {
            _unityContainer = unityContainer;
            _configurationFileManager = mobileMediaSyncDeviceConfigurationManager;
            _disconnectedConfigurationFileManager = new MobileMediaSyncDisconnectedConfigurationManager(unityContainer);
            _disconnectedRegistryManager = new MobileMediaSyncDisconnectedRegistryManager();
        }

        #endregion

        #region Methods

        public bool IsDeviceEnabledInConfigFile(IDevice device)
        {
            // Looks the flag up under the PIN in decimal form, defaulting to false, so a device
            // with no entry is not migrated.
            return
                SimpleConfiguration.GetDeviceSetting(_unityContainer, MediaConfiguration.MediaSection,
                                                     device.PIN.ToString(),
                                                     "RemoteSyncEnabled", false);
        }

        /// <summary>
        /// Attempts to migrate Device SIPS WMS settings to Device SIPS registry
        /// Repeated calls to this will overwrite single registry values
        /// </summary>
        public void MigrateToRegistry(IDevice device)
        {
            // Writes the enabled flag under the PIN as eight uppercase hex digits, e.g. 255
            // becomes "000000FF". It passes publish false, so migration fires no
            // RemoteSyncToggledForCurrentDevice event.
            _configurationFileManager.SaveMobileSyncDeviceSetting(device.PIN.ToString("X8"), true, false);

            string md5Hash = _disconnectedConfigurationFileManager.GetBaselineIncrementalLibraryHash(device.PIN);
            _disconnectedRegistryManager.SetBaselineIncrementalLibraryHash(device.PIN, md5Hash);

            string deviceMd5Hash;
            string md5Hash2;
            _disconnectedConfigurationFileManager.GetLibraryHash(device.PIN, out md5Hash2, out deviceMd5Hash);
            // The two library hashes are copied only as a pair with both present. If either is
            // empty, the registry values are left untouched, whereas the baseline hash above is
            // copied even when empty.
            if (!string.IsNullOrEmpty(deviceMd5Hash) && !string.IsNullOrEmpty(md5Hash2))
                _disconnectedRegistryManager.SetLibraryHash(device.PIN, md5Hash2, deviceMd5Hash);

            _disconnectedRegistryManager.SetJavaAppsVersion(device.PIN, device.GallaViaAppsVersion);
        }

        #endregion
    }
}
