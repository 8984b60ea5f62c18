/*
 * Keeps the current device's policy set in step with its cached policy blob and exposes
 * policy-related settings. All state is static: the first constructor resolves the device manager
 * and event aggregator, subscribes to device changes and loads the current device's blob from the
 * disk cache, and later instances reuse that state. A new blob passes through SetPolicyData, which
 * compares it with the stored bytes, parses it, announces it through PolicyChangedCommand and
 * writes it back to the cache as Base64. Preconfigured settings live in machine configuration and
 * apply only to one target device PIN.
 */
using System;
using CalneVio.Common.Policy;
using CalneVio.Services.Configuration;
using CalneVio.Services.DeviceManager;
using Microsoft.Practices.Unity;
using CalneVio.Services.Device;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Events;
using CalneVio.Services.Tasks;
using Torrora.Common.Utilities;
using CalneVio.Common.Configuration;
using RegistryManager = Torrora.Common.Utilities.RegistryManager;

namespace CalneVio.Services.PolicyManager
{
    public class PolicyManager : IPolicyManager
    {
        /// <summary>
        /// Raw bytes of the active blob, kept to detect unchanged updates; null when no policy is
        /// set.
        /// </summary>
        static byte[] PolicySetData;
        static PolicySet currentPolicySet;

        static DeviceCachingService service;
        static IDeviceManager DeviceManager { get; set; }
        static IDevice CurrentDevice { get; set; }

        static IEventAggregator eventAggregator;
        /// <summary>
        /// Set by UpdatePolicySet at the end of the first constructor, not at its start.
        /// </summary>
        static bool Initialized = false;

        static IUnityContainer _unityContainer;

        public PolicyManager(IUnityContainer unityContainer)
        {
            if (!Initialized)
            {
                service = new DeviceCachingService();

                DeviceManager = unityContainer.Resolve<IDeviceManager>();
                CurrentDevice = DeviceManager.CurrentDevice;
                eventAggregator = unityContainer.Resolve<IEventAggregator>();
                // Device changes are handled on the UI thread. The subscription is held strongly,
                // because it is made only once and must outlive this instance like the static state.
                eventAggregator.GetEvent<CurrentDeviceChangeEvent>().Subscribe(CurrentDeviceChangeHandler, ThreadOption.UIThread, true);
                _unityContainer = unityContainer;
                UpdatePolicySet(CurrentDevice);
            }
        }

        /// <summary>
        /// A null device is ignored. A null blob installs an empty PolicySet, notifies and caches
        /// an empty string. An unchanged blob does nothing, so passing the same data again triggers
        /// no notification or cache write.
        /// </summary>
        public void SetPolicyData(IDevice device, byte[] policyData)
        {
            if (device == null)
                return;

            if (policyData == null)
            {
                currentPolicySet = new PolicySet();
                LogService.Logger.Info("Disabled current Policy Set");
                PolicySetData = policyData;
                OnPolicyChanged();
                service.CacheDeviceDataToDisk(device, string.Empty, DeviceCachingService.DeviceCacheElement.Policy);
            }
            else if (!ArePolicyBlobsEqual(PolicySetData, policyData))
            {
                PolicySetData = policyData;
                string policyString = Convert.ToBase64String(PolicySetData);
                currentPolicySet = InternalPolicyManager.ParsePolicyBlob(PolicySetData, device.PIN);
                LogService.Logger.Info("Updated current Policy Set");
                LogService.Logger.InfoFormat("New Policy Set: {0}", policyString);
                OnPolicyChanged();
                service.CacheDeviceDataToDisk(device, policyString, DeviceCachingService.DeviceCacheElement.Policy);
            }
        }

        public IPolicySet GetPolicySet()
        {
            return currentPolicySet;
        }

        public IPolicySet GetPolicySet(byte[] blob)
        {
            // Parses with PIN 0 and leaves the current policy set untouched; a null blob returns
            // null.
            return InternalPolicyManager.ParsePolicyBlob(blob, 0);
        }

        public IPolicySet GetPolicySet(IDevice device)
        {
            // Reads the device's cached blob; with nothing cached, the result is null.
            byte[] policyData = ReadPolicyFromCache(device);
            return GetPolicySet(policyData);
        }

        public uint PreconfiguredSettingsTargetPIN
        {
            get
            {
                // The default of 0 means no target device, which turns every
                // preconfigured-settings method below into a no-op or false.
                return SimpleConfiguration.GetSetting<uint>(_unityContainer, "PreconfiguredSettings", ConfigurationLevel.Machine, "TargetDevicePin", 0);
            }

            set
            {
                SimpleConfiguration.CommitSetting<uint>(_unityContainer, "PreconfiguredSettings", ConfigurationLevel.Machine, "TargetDevicePin", value);
                ConfigurationService configurationService = _unityContainer.Resolve<ConfigurationService>();
                if (configurationService != null)
                {
                    configurationService.SaveConfiguration();
                }
            }
        }

        public bool IsPreconfiguredSettingsPending(IDevice device, PreconfiguredSettingsGroup settingsGroup)
        {
            // Only the target device can have pending settings; any other device, or no target at
            // all, gives false.
            if ((PreconfiguredSettingsTargetPIN != 0)
                && (device.PIN == PreconfiguredSettingsTargetPIN))
            {
                string configKeyName = settingsGroup.ToString();

                // The key is the group's enum name, for example "CertSync"; a missing key reads as
                // false, meaning pending.
                bool isApplied = SimpleConfiguration.GetSetting<bool>(_unityContainer, "PreconfiguredSettings", ConfigurationLevel.Machine, configKeyName, false);

                // Legacy handling: If not applied already, derive the state from a stored FirstDevice flag,
                //                  mark as applied when the device was not connected for the first time and remove the old key value
                if (!isApplied && (settingsGroup == PreconfiguredSettingsGroup.BESIntegration))
                {
                    // Read FirstDevice boolean check if this is the first time this device was connected from the user configuration file
                    ConfigurationManager cfgManager = _unityContainer.Resolve<ConfigurationManager>();
                    if (cfgManager != null)
                    {
                        ConfigurationSection deviceConfiguration = cfgManager.LoadOrCreateConfigurationSection(cfgManager.UserConfiguration, "Device");
                        ConfigurationSetting firstDeviceSetting = deviceConfiguration.GetSetting("FirstDevice");

                        // If FirstDevice key contained a value emove it
                        if ((firstDeviceSetting != null) && !string.IsNullOrEmpty(firstDeviceSetting.OriginalValue))
                        {
                            // FirstDevice true leaves the group pending, while false counts as
                            // applied. For example, FirstDevice false gives isApplied true, which
                            // is recorded under BESIntegration and reported as not pending. Either
                            // way, the old key is removed from the Device section.
                            isApplied = !firstDeviceSetting.GetValue<bool>();
                            if (isApplied)
                            {
                                // Otherwise set to applied.
                                MarkPreconfiguredSettingsApplied(device, PreconfiguredSettingsGroup.BESIntegration);
                            }
                            
                            deviceConfiguration.RemoveSetting("FirstDevice");
                        }
                    }
                }

                return !isApplied;
            }

            return false;

        }

        public void MarkPreconfiguredSettingsApplied(IDevice device, PreconfiguredSettingsGroup settingsGroup)
        {
            // Like the pending check, this writes nothing unless the device is the target device.
            if ((PreconfiguredSettingsTargetPIN != 0)
                && (device.PIN == PreconfiguredSettingsTargetPIN))
            {
                string configKeyName = settingsGroup.ToString();

                SimpleConfiguration.CommitSetting<bool>(_unityContainer, "PreconfiguredSettings", ConfigurationLevel.Machine, configKeyName, true);
            }
        }

        public void ResetPreconfiguredSettingsHistory(IDevice device)
        {
            // Removes the whole "PreconfiguredSettings" machine section for the target device,
            // dropping every group's applied flag at once.
            if ((PreconfiguredSettingsTargetPIN != 0)
                && (device.PIN == PreconfiguredSettingsTargetPIN))
            {
                ConfigurationManager cfgManager = _unityContainer.Resolve<ConfigurationManager>();
                if ((cfgManager != null) && (cfgManager.MachineConfiguration != null))
                {
                    cfgManager.MachineConfiguration.RemoveSection("PreconfiguredSettings");
                }
            }
        }

        public int BESIntegrationPreConfig
        {

            get
            {
                // Only 0 and 1 pass through; any other registry value is reported as -1.
                int preconfigType = RegistryManager.GetEnterpriseEmailType();
                if (preconfigType == 0 || preconfigType == 1)
                    return preconfigType;
                else
                    return -1;
            }
        }

        public string ProfileName
        {
            get
            {
                return RegistryManager.GetEnterpriseEmailProfile();
            }
        }

        public string DominoServers
        {
            get
            {
                return RegistryManager.GetEnterpriseEmailDominoServer();
            }
        }

        /// <summary>
        /// WebSLEnabled depends on 2 parameters.
        /// 1. If device is serviced by BES. Indicated by HAB capability
        /// 2. If Desktop Admin Policy for Webloader update is Allowed. Not Absolute. Simple IT policy is checked.
        /// </summary>
        public bool IsWebSLEnabled(object token, IDevice device, ref bool _isProvisioning)
        {
            // AllowExternalDeviceSoftwareServers supplies the desktop WebSL value. Without a
            // policy set both values are null, so the decision falls to the vendor ID and the
            // device's own data.
            return InternalPolicyManager.IsWebSLEnabled(token,
                device,
                ref _isProvisioning,
                currentPolicySet != null ? currentPolicySet.GetBoolValue(PolicyItem.AllowExternalDeviceSoftwareServers) : null,
                currentPolicySet != null ? currentPolicySet.GetBoolValue(PolicyItem.ForceAppLoaderUpdate) : null);
        }

        private void OnPolicyChanged()
        {
            // The command runs inside a named task and receives the current set, which may be
            // empty but is never null when called from SetPolicyData.
            Task policyChangedTask = new Task("PolicyChangedEventTask");

            policyChangedTask.AddOperation(new CalneVio.Services.Tasks.Operation( () => { PolicyCommands.PolicyChangedCommand.Execute(currentPolicySet); }));
            policyChangedTask.Run();
        }

        private byte[] ReadPolicyFromCache(IDevice device)
        {
            // Convert.FromBase64String throws FormatException on a malformed cache entry. An empty
            // cached string gives an empty array, which parses to an empty set.
            string policyBase64 = service.GetCachedDeviceData(device, DeviceCachingService.DeviceCacheElement.Policy);
            if (policyBase64 != null)
                return Convert.FromBase64String(policyBase64);
            return null;
        }

        private void UpdatePolicySet(IDevice device)
        {
            // A null device leaves the previous device's policy set in place; Initialized is set
            // either way.
            if (device != null)
            {
                SetPolicyData(device, ReadPolicyFromCache(device));
                LogService.Logger.Info(string.Format("Updated current Policy Set from cache for device: {0:X8}", device.PIN));
            }

            Initialized = true;
        }

        private void CurrentDeviceChangeHandler(IDevice newDevice)
        {
            // This is a reference comparison, so a change event for the same device object does
            // not reload.
            if (CurrentDevice != newDevice)
            {
                CurrentDevice = newDevice;
                UpdatePolicySet(CurrentDevice);
            }
        }

        /// <summary>
        /// The same reference, including both null, counts as equal, and exactly one null counts as
        /// unequal. Otherwise the lengths and then each byte are compared.
        /// </summary>
        private bool ArePolicyBlobsEqual(byte[] oldPolicy, byte[] newPolicy)
        {
            if (oldPolicy == newPolicy)
                return true;

            if ((oldPolicy != null) && (newPolicy != null))
            {
                if (oldPolicy.Length != newPolicy.Length)
                {
                    return false;
                }

                for (int i = 0; i < oldPolicy.Length; i++)
                {
                    if (oldPolicy[i] != newPolicy[i])
                    {
                        return false;
                    }
                }

                return true;
            }

            return false;
        }
    }
}
