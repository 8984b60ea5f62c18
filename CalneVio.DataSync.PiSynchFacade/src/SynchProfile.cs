/*
 * Binds one device's sync configuration folder to the engine profile of the same name and holds
 * one configuration object per category. The constructor is private, and
 * LoadOrCreateNewIanywhereProfileConfiguration builds the profile. It first activates the engine
 * profile on the engine thread, then creates the four category configurations and feeds each its
 * stored section. Engine calls go through EnqueueTaskSynchronous, and the code reads the values
 * the task set right after the call. Settings live in a configuration tree for the folder under
 * SynchProfile/CurrentSynchProfile: SynchConfigurations holds the categories and
 * CustomConfiguration holds the profile itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using iAnywhere.SyncApi;
using iAnywhere.SyncApi.Contracts;
using Torrora.Common.Filesystem;
using CalneVio.Services.Configuration;

namespace CalneVio.DataSync.PiSynchFacade
{
    /// <summary>
    /// The sync profile of one device: the engine profile named after the device's configuration
    /// folder, one configuration per category, and the profile's own settings in that folder.
    /// </summary>
    public class SynchProfile
    {
        private readonly SynchEngine _engine;
        private readonly FolderPath _profileConfigPath;
        /// <summary>
        /// The loader fills this map once, keyed by category. BeginConfiguration looks entries up
        /// by the caller's Component, so a category outside the four throws KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<PiCategory, SynchConfigurationBase> _configurations = new Dictionary<PiCategory, SynchConfigurationBase>();

        /// <summary>
        /// These device details come from the loader and are readonly, so they stay fixed for the
        /// profile's lifetime.
        /// </summary>
        internal readonly string devicePin;
        internal readonly string gallaViaVersion;
        internal readonly ushort? coreApplicationVersion;

        private SynchProfile(SynchEngine engine, FolderPath profileConfigPath, string devicePin, string gallaViaVersion, ushort? coreApplicationVersion)
        {
            _engine = engine;
            _profileConfigPath = profileConfigPath;
            this.devicePin = devicePin;
            this.gallaViaVersion = gallaViaVersion;
            this.coreApplicationVersion = coreApplicationVersion;
        }

        /// <summary>
        /// Makes the engine profile named after the configuration folder the active one (creating it
        /// the first time) and loads each category's stored configuration. Null when the engine
        /// profile cannot be created or activated.
        /// </summary>
        internal static SynchProfile LoadOrCreateNewIanywhereProfileConfiguration(FolderPath profileConfigPath, SynchEngine engine, SyncObject syncObject,
            string devicePin, string gallaViaAppsVersion, ushort? coreApplicationVersion)
        {
            // The profile name is the folder's name, so each device folder maps to its own engine
            // profile.
            string profileName = profileConfigPath.FolderName;
            // Starts non-zero, and any non-zero value after the task counts as failure.
            int result = -1;
            engine.EnqueueTaskSynchronous(delegate
            {
                List<string> names = syncObject.GetProfileNames() as List<string>;
                // An existing profile counts as success (0). A missing profile, or a names result
                // that is not a List<string>, leads to CreateProfile, whose return code then
                // decides.
                result = (names != null && names.Contains(profileName)) ? 0 : syncObject.CreateProfile(profileName);
                if (result == 0)
                {
                    // Activation runs only after the profile exists, and its return code replaces
                    // the create result, so a failed activation fails the whole load even after a
                    // successful create.
                    result = syncObject.SetActiveProfile(profileName);
                }
            });
            // The engine profile must be active before any configuration is built; GetContract,
            // for one, reads SyncAPI.ActiveProfile.
            if (result != 0)
            {
                LogService.Logger.ErrorFormat("Failed to activate sync profile \"{0}\". Error: {1}", profileName, result);
                return null;
            }

            SynchProfile profile = new SynchProfile(engine, profileConfigPath, devicePin, gallaViaAppsVersion, coreApplicationVersion);
            // The four categories are built in this fixed order. Calendar and Tasks get their own
            // configuration classes, and the others get the generic one with the category passed
            // in.
            foreach (PiCategory category in new[] { PiCategory.Contacts, PiCategory.Calendar, PiCategory.Tasks, PiCategory.Notes })
            {
                SynchConfigurationBase configuration;
                if (category == PiCategory.Calendar)
                    configuration = new CalendarSynchConfiguration(engine, profile, profileConfigPath, syncObject);
                else if (category == PiCategory.Tasks)
                    configuration = new TaskSynchConfiguration(engine, profile, profileConfigPath, syncObject);
                else
                    configuration = new SynchConfiguration(category, engine, profile, profileConfigPath, syncObject);
                profile._configurations.Add(category, configuration);

                // The stored section is found by the configuration's Name under
                // SynchConfigurations; with no section, the configuration keeps the state its
                // constructor gave it.
                ConfigurationSection section = profile.GetConfigurationsSection().GetSection(configuration.Name);
                if (section != null)
                {
                    configuration.LoadConfiguration(section);
                }
            }
            return profile;
        }

        /// <summary>
        /// Walks SynchProfile, CurrentSynchProfile and SynchConfigurations below the device
        /// configuration, loading or creating each level, and fetches this folder's loaded
        /// configuration service on every call.
        /// </summary>
        private ConfigurationSection GetConfigurationsSection()
        {
            ConfigurationManager configurationManager;
            ConfigurationService configurationService;
            ConfigurationManagerFactory.GetLoadedConfigurationService(_profileConfigPath, out configurationService, out configurationManager);
            ConfigurationSection section = configurationManager.LoadOrCreateConfigurationSection(configurationManager.DeviceConfiguration, "SynchProfile");
            section = configurationManager.LoadOrCreateConfigurationSection(section, "CurrentSynchProfile");
            return configurationManager.LoadOrCreateConfigurationSection(section, "SynchConfigurations");
        }

        public ICollection<IBasicSynchConfiguration> GetAllConfigurations()
        {
            // Returns a new list, so callers cannot change the profile's map through it.
            return _configurations.Values.Cast<IBasicSynchConfiguration>().ToList();
        }

        internal ICollection<SynchConfigurationBase> GetAllConfigurationObjects()
        {
            return _configurations.Values.ToList();
        }

        public bool IsAnyPimSelectedForSync()
        {
            // True as soon as one category is Selected; with none selected it is false.
            return _configurations.Values.Any(configuration => configuration.Selected);
        }

        /// <summary>Opens the category's configuration for editing (ApplyChanges or CancelChanges ends it).</summary>
        public IAdvancedSynchConfiguration BeginConfiguration(IBasicSynchConfiguration configuration)
        {
            SynchConfigurationBase configurationObject = _configurations[configuration.Component];
            // The stored object, not the caller's, is opened for editing and returned as the
            // editable configuration.
            configurationObject.BeginConfiguration();
            return configurationObject;
        }

        internal Contract GetContract(PiCategory category)
        {
            Contract contract = null;
            // The category is cast straight to SyncAppType, so PiCategory values must equal the
            // engine's app types; the lookup runs on the engine thread against the active profile.
            _engine.EnqueueTaskSynchronous(delegate { contract = SyncAPI.ActiveProfile.GetContract((SyncAppType)category); });
            return contract;
        }

        internal int GetContractId(PiCategory category)
        {
            int contractId = 0;
            _engine.EnqueueTaskSynchronous(delegate { contractId = SyncAPI.ActiveProfile.GetContractId((SyncAppType)category); });
            return contractId;
        }

        /// <summary>The profile's own settings (kept beside its configurations).</summary>
        public ConfigurationSection ProfileCustomConfigurationSection
        {
            // Takes the same path as GetConfigurationsSection except for the last level, so the
            // profile's own settings sit beside the category configurations.
            get
            {
                ConfigurationManager configurationManager;
                ConfigurationService configurationService;
                ConfigurationManagerFactory.GetLoadedConfigurationService(_profileConfigPath, out configurationService, out configurationManager);
                ConfigurationSection section = configurationManager.LoadOrCreateConfigurationSection(configurationManager.DeviceConfiguration, "SynchProfile");
                section = configurationManager.LoadOrCreateConfigurationSection(section, "CurrentSynchProfile");
                return configurationManager.LoadOrCreateConfigurationSection(section, "CustomConfiguration");
            }
        }

        public void CommitChangesToProfileCustomConfigurationSection()
        {
            ConfigurationManager configurationManager;
            ConfigurationService configurationService;
            ConfigurationManagerFactory.GetLoadedConfigurationService(_profileConfigPath, out configurationService, out configurationManager);
            // The steps run from the section upward: the section's settings are committed, then
            // the manager commits, then the service saves the configuration.
            ProfileCustomConfigurationSection.CommitSettings();
            configurationManager.Commit();
            configurationService.SaveConfiguration();
        }

        /// <summary>
        /// The records the last sync skipped, by category, from the engine's sync summary: per
        /// category the skipped count and the count of records it changed. Null without a summary.
        /// </summary>
        public SynchResultsSummary GetSynchResultsSummary()
        {
            // The summary comes from the engine's sync summary file; when LoadSyncResults gives
            // null, so does this method.
            SyncResultsSummary summary = SyncSummaryUtil.LoadSyncResults(new FilePath(_engine.SyncSummaryFilePath));
            if (summary == null)
            {
                return null;
            }
            SynchResultsSummary results = new SynchResultsSummary
            {
                FailedRecordsTopLevelSummary = new Dictionary<PiCategory, KeyValuePair<int, int>>(),
                FailedRecordsDetails = new Dictionary<PiCategory, List<SynchResultsDetails>>()
            };
            // Only categories with skipped records or any detail rows are kept. For example,
            // NumSkipped 0 with no details drops the category, while NumSkipped 2 of NumTotal 40
            // gives the pair (2, 40).
            foreach (SyncResultsCategory category in summary.Categories.Where(c => c.NumSkipped > 0 || c.Details.Count > 0))
            {
                results.FailedRecordsTopLevelSummary[category.Category] = new KeyValuePair<int, int>(category.NumSkipped, category.NumTotal);
                // Null names, reasons and solutions become empty strings, while FieldNameAndValue
                // and Location are copied as they are.
                results.FailedRecordsDetails[category.Category] = category.Details.Select(record => new SynchResultsDetails
                {
                    RecordFriendlyName = record.RecordFriendlyName ?? string.Empty,
                    FieldNameAndValue = record.FieldNameAndValue,
                    Location = record.Location,
                    RecordSkipReason = record.RecordSkipReason ?? string.Empty,
                    RecordSkipSolution = record.RecordSkipSolution ?? string.Empty
                }).ToList();
            }
            return results;
        }
    }
}
