/*
 * Keeps the sync settings for one PIM category of a device profile: the target endpoint, the sync
 * direction, item filters, the selection flag and the field mapping. Each setting is kept in two
 * places: a saved configuration tree
 * (SynchProfile/CurrentSynchProfile/SynchConfigurations/<category>) and a contract in the active
 * sync profile. BeginConfiguration reads the active contract, may back it up, and loads the saved
 * settings. The setters then change the contract and record flags through TrackChanges.
 * ApplyChanges writes the flagged settings and saves the contract; CancelChanges restores the
 * backed-up contract and reloads. Most contract work runs through the engine's
 * EnqueueTaskSynchronous, and PiCategoryHelper converts between categories, sync app types and
 * names.
 */
using System;
using System.Collections.Generic;
using iAnywhere.SyncApi;
using iAnywhere.SyncApi.Contracts;
using iAnywhere.SyncApi.Translators.MSOL.Interactions;
using Torrora.Common.Filesystem;
using CalneVio.Services.Configuration;
using CalneVio.Services.Logging;

namespace CalneVio.DataSync.PiSynchFacade
{
    /// <summary>
    /// This kind of sucks but we currently do not have the ability to write the configuration information, perform the synchc
    /// and then roll back the contract if the sync completed successfully.  Instead we need to write the contract 
    /// (restoring it if the sync does not complete successfully).
    /// </summary>
    internal abstract class SynchConfigurationBase : IAdvancedSynchConfiguration, IBasicSynchConfiguration
    {
        private SynchEngine _engine;
        private PiCategory _component;
        /// <summary>
        /// Bit flags of pending changes. TrackChanges ORs flags in; a successful ApplyChanges or
        /// any CancelChanges clears them.
        /// </summary>
        private SynchConfigurationChangeList _changeList = SynchConfigurationChangeList.None;
        private string _name;
        private bool _configurable = true;
        private bool _selected;
        /// <summary>
        /// Makes the Selected getter read the saved value only on its first call.
        /// </summary>
        private bool _selectionRead;
        /// <summary>
        /// -1 means no contract has been seen yet. Initialize sets it once, to the first contract
        /// id it finds, and later calls leave it alone. Backup, restore, and removing the current
        /// contract in TrySetEndpoint all depend on it.
        /// </summary>
        private int _originalContractId = -1;
        /// <summary>
        /// Id of the contract now in use. It changes when TrySetEndpoint replaces the contract and
        /// Initialize runs again.
        /// </summary>
        private int _currentContractId = -1;
        private Endpoint? _endpoint;
        private SynchDirection _direction;
        private SyncFilterManager _filterManager;
        /// <summary>
        /// Cache for the getter. Null means it has not yet been worked out from the filter manager
        /// or set by a caller.
        /// </summary>
        private bool? _isSyncOnlyFutureEvents;
        private bool? _isSyncOnlyPendingTasks;
        private SyncFolderSettings _syncFolderSettings;
        private SynchFieldMapping _fieldMapping;
        private FolderPath _profileConfigPath;
        /// <summary>
        /// Contract object for this component. Initialize replaces it, and so does
        /// IsValidConfigurationImplementation, which looks it up again by _currentContractId.
        /// </summary>
        private Contract _iContract_;
        private SynchProfile _profile;
        /// <summary>
        /// Set by Initialize. Lazy members use it to run Initialize only when no earlier call has.
        /// </summary>
        private bool _initialized;

        /// <summary>
        /// Throws if it is ever called, so every instance must go through the internal constructor
        /// with its component, engine, path and profile.
        /// </summary>
        private SynchConfigurationBase()
        {
            throw new NotImplementedException("By Design this should not be implemented");
        }

        /// <summary>
        /// Does not contact the sync API. Initialize runs later, through BeginConfiguration or on
        /// first use of a member that needs the contract.
        /// </summary>
        internal SynchConfigurationBase(PiCategory component, SynchEngine engine, FolderPath profileConfigPath,
                                                  SynchProfile profile)
        {
            _engine = engine;
            _profile = profile;
            _profileConfigPath = profileConfigPath;
            Component = component;
            // The enum member name becomes the display name; for example, PiCategory.Calendar
            // gives "Calendar". The same name is used as the configuration section key.
            Name = Enum.GetName(typeof (PiCategory), component);
            // Both filters start off. CalendarSynchConfiguration and TaskSynchConfiguration each
            // turn on one of them in their constructors.
            SupportsEventsFilter = false;
            SupportsTasksFilter = false;
        }

        /// <summary>
        /// Reads the active profile's contract for this component and records its id. The first id
        /// seen becomes the original id. It also pushes the connected device's PIN and versions
        /// into the GallaVia settings. It resets the cached folder settings and filter manager,
        /// because those were built against the previous contract.
        /// </summary>
        private void Initialize()
        {
            // Casts the category straight to SyncAppType, so the two enums must share numbers;
            // PiCategoryHelper converts them the same way.
            Contract c = SyncAPI.ActiveProfile.GetContract((SyncAppType)_component);
            if (null != c)
            {
                if (-1 == _originalContractId)
                {
                    _originalContractId = c.ContractId;
                }
                _currentContractId = c.ContractId;
                _iContract_ = c;
                int ot;
                try
                {
                    // The id itself is not kept. A failure here stops initialization as an
                    // InvalidOperationException, with the original exception as its inner
                    // exception.
                    ot = _iContract_.GetOtherTransId();
                }
                catch (Exception e)
                {
                    throw new InvalidOperationException("Failed to retrieve the other transid from our iContract", e);
                }
            }
            // Tests the field rather than c. If no contract is found on this call, the contract
            // from an earlier call is still used to save the device settings.
            if (_iContract_ != null)
            {
                GallaViaSettingsData gallaViaSettingsData = GetGallaViaSettingsData();
                gallaViaSettingsData.SetLastConnectedDevice(_profile.devicePin);
                // A null version is stored as an empty string.
                gallaViaSettingsData.SetDeviceGallaViaVersion(string.IsNullOrEmpty(_profile.gallaViaVersion)
                                                                      ? string.Empty
                                                                      : _profile.gallaViaVersion);
                // A missing core version is stored as the default value of its type.
                gallaViaSettingsData.SetDeviceCoreApplicationVersion(_profile.coreApplicationVersion.GetValueOrDefault());
                // A failed save is only logged at debug level, and initialization goes on.
                if (!gallaViaSettingsData.Save())
                {
                    LogService.Logger.Debug("Failed to save device settings");
                }
            }
            // Clears both caches so they are rebuilt for the contract just read. FilterManager
            // builds a new one on its next use; SyncFolderSettings only does so when the endpoint
            // is Outlook.
            _syncFolderSettings = null;
            _filterManager = null;
            _initialized = true;
        }

        /// <summary>
        /// Subclasses can read the pending flags but cannot change them directly.
        /// </summary>
        protected SynchConfigurationChangeList ChangeList
        {
            get { return _changeList; }
        }

        public abstract bool IsValidConfiguration();

        protected abstract void DeepCopy(SynchConfigurationBase copyFrom);

        internal abstract void LoadConfiguration(ConfigurationSection section);

        /// <summary>
        /// Apply calls this only when the Filter flag is set. Returning false stops the direction,
        /// endpoint and contract-save steps of Apply.
        /// </summary>
        protected abstract bool ApplyFilterChanges();

        /// <summary>
        /// Returns true only when all of these hold: an endpoint is set, EndpointManager accepts it
        /// for this component, a contract with the current id exists, and that contract reports
        /// ValidForSync. ValidForSync is read on the engine.
        /// </summary>
        internal bool IsValidConfigurationImplementation()
        {
            if (!TargetEndpoint.HasValue)
            {
                return false;
            }
            if (!EndpointManager.IsEndpointValidForPimComponent(Component, TargetEndpoint.Value, _engine, SyncObject.Instance, _profileConfigPath))
            {
                return false;
            }
            bool valid = false;
            // If _currentContractId is still -1 or the contract was removed, the lookup finds
            // nothing and the method returns false.
            _iContract_ = SyncAPI.ActiveProfile.GetContractById(_currentContractId);
            if (null != _iContract_)
            {
                _engine.EnqueueTaskSynchronous(delegate
                                                   {
                                                       valid = _iContract_.ValidForSync;
                                                   });
            }
            return valid;
        }

        /// <summary>
        /// Copies only the endpoint and the direction, through their setters. Filters, selection
        /// and field mapping are not copied, and no contract is changed.
        /// </summary>
        protected void DeepCopyImplementation(SynchConfigurationBase otherConfig)
        {
            TargetEndpoint = otherConfig.TargetEndpoint;
            Direction = otherConfig.Direction;
        }

        /// <summary>
        /// Saves and then refreshes on the engine, so the object reflects the stored contract
        /// afterwards. A null contract is ignored.
        /// </summary>
        internal void SaveContractImplementation(Contract iContract_)
        {
            if (null != iContract_)
            {
                _engine.EnqueueTaskSynchronous(delegate
                                                   {
                                                       iContract_.Save();
                                                       iContract_.Refresh();
                                                   });
            }
        }

        public PiCategory Component
        {
            get { return _component; }
            protected set { _component = value; }
        }

        public string Name
        {
            get { return _name; }
            private set { _name = value; }
        }

        public bool Configurable
        {
            get { return _configurable; }
            set { _configurable = value; }
        }

        /// <summary>
        /// The first get replaces _selected with the saved value. A value set by
        /// LoadConfigurationImplementation before any read is therefore replaced by what
        /// WriteSynchSelection last saved.
        /// </summary>
        public bool Selected
        {
            get
            {
                if (!_selectionRead)
                {
                    _selectionRead = true;
                    _selected = ReadSynchSelection();
                }
                return _selected;
            }
            
            // Saves to disk at once, so a later first get reads back the same value.
            set
            {
                _selected = value;
                WriteSynchSelection();
            }
        }

        protected bool SupportsEventsFilter { get; set; }

        protected bool SupportsTasksFilter { get; set; }

        /// <summary>
        /// Walks the section path and creates any missing section or setting on the way, so even a
        /// read can add nodes. Returns false when nothing is stored.
        /// </summary>
        public bool ReadSynchSelection()
        {
            ConfigurationManager configurationManager;
            ConfigurationService configurationService;
            ConfigurationManagerFactory.GetLoadedConfigurationService(_profileConfigPath, out configurationService,
                                                                      out configurationManager);
            ConfigurationSection synchProfileConfiguration = configurationManager.LoadOrCreateConfigurationSection(
                configurationManager.DeviceConfiguration, "SynchProfile");
            synchProfileConfiguration = configurationManager.LoadOrCreateConfigurationSection(synchProfileConfiguration,
                                                                                              "CurrentSynchProfile");
            synchProfileConfiguration = configurationManager.LoadOrCreateConfigurationSection(synchProfileConfiguration,
                                                                                              "SynchConfigurations");
            synchProfileConfiguration = configurationManager.LoadOrCreateConfigurationSection(synchProfileConfiguration,
                                                                                              Enum.GetName(typeof (PiCategory),
                                                                                                           _component));
            ConfigurationSetting setting = configurationManager.LoadOrCreateConfigurationSetting(synchProfileConfiguration,
                                                                                                 "SelectedForSynchronization",
                                                                                                 false);
            return setting.GetValue(false);
        }

        /// <summary>
        /// Same path as ReadSynchSelection. The setting, the manager and the service are each
        /// committed or saved, in that order, so the value reaches disk.
        /// </summary>
        public void WriteSynchSelection()
        {
            ConfigurationManager configurationManager;
            ConfigurationService configurationService;
            ConfigurationManagerFactory.GetLoadedConfigurationService(_profileConfigPath, out configurationService,
                                                                      out configurationManager);
            ConfigurationSection synchProfileConfiguration = configurationManager.LoadOrCreateConfigurationSection(
                configurationManager.DeviceConfiguration, "SynchProfile");
            synchProfileConfiguration = configurationManager.LoadOrCreateConfigurationSection(synchProfileConfiguration,
                                                                                              "CurrentSynchProfile");
            synchProfileConfiguration = configurationManager.LoadOrCreateConfigurationSection(synchProfileConfiguration,
                                                                                              "SynchConfigurations");
            synchProfileConfiguration = configurationManager.LoadOrCreateConfigurationSection(synchProfileConfiguration,
                                                                                              Enum.GetName(typeof (PiCategory),
                                                                                                           _component));
            ConfigurationSetting setting = configurationManager.LoadOrCreateConfigurationSetting(synchProfileConfiguration,
                                                                                                 "SelectedForSynchronization",
                                                                                                 false);
            setting.SetValue(_selected);
            setting.Commit();
            configurationManager.Commit();
            configurationService.SaveConfiguration();
        }

        /// <summary>
        /// Resets endpoint, direction and selection first, so any setting missing from the section
        /// keeps its default: no endpoint, TwoWay, not selected.
        /// </summary>
        protected void LoadConfigurationImplementation(ConfigurationSection section)
        {
            _endpoint = null;
            _direction = SynchDirection.TwoWay;
            _selected = false;
            ConfigurationSetting cfgSetting = section.GetSetting("Endpoint");
            if (cfgSetting != null)
            {
                // A missing value reads as 100. Values that are not defined members of Endpoint
                // leave the endpoint null.
                int endpointValue = cfgSetting.GetValue(100);
                if (Enum.IsDefined(typeof (Endpoint), endpointValue))
                {
                    _endpoint = (Endpoint) Enum.ToObject(typeof (Endpoint), endpointValue);
                }
            }
            else if (SupportsEventsFilter)
            {
                IsSyncOnlyFutureEvents = true;
            }
            else if (SupportsTasksFilter)
            {
                IsSyncOnlyPendingTasks = true;
            }

            cfgSetting = section.GetSetting("SynchDirection");
            if (cfgSetting != null)
            {
                // Values that are not defined members of SynchDirection are ignored, and TwoWay
                // stays.
                int directionValue = cfgSetting.GetValue(100);
                if (Enum.IsDefined(typeof (SynchDirection), directionValue))
                {
                    _direction = (SynchDirection) Enum.ToObject(typeof (SynchDirection), directionValue);
                }
            }
            cfgSetting = section.GetSetting("SelectedForSynchronization");
            if (cfgSetting != null)
            {
                _selected = cfgSetting.GetValue(false);
            }
            // A stored endpoint that no longer matches the active contract's translator causes all
            // three settings to be dropped from the section. The caller, LoadConfiguration, then
            // commits the manager.
            if (_endpoint.HasValue &&
                !HasValidSyncContract())
            {
                LogService.Logger.ErrorFormat("Reset endpoint for {0}", Name);
                _endpoint = null;
                _direction = SynchDirection.TwoWay;
                _selected = false;
                section.RemoveSetting("Endpoint");
                section.RemoveSetting("SynchDirection");
                section.RemoveSetting("SelectedForSynchronization");
            }
        }

        public TranslatorSettingsData GetTranslatorSettingsData()
        {
            return EndpointManager.GetTranslatorSettingsData(this, _engine, _profile, SyncObject.Instance);
        }

        public GallaViaSettingsData GetGallaViaSettingsData()
        {
            return EndpointManager.GetGallaViaSettingsData(this, _engine, _profile, SyncObject.Instance);
        }

        public IList<Endpoint> GetValidEndpoints()
        {
            return EndpointManager.GetValidEndpoints(_component, _engine, SyncObject.Instance, _profileConfigPath);
        }

        public Endpoint? TargetEndpoint
        {
            get { return _endpoint; }
            private set { _endpoint = value; }
        }

        /// <summary>
        /// Returns false, changing nothing, when the endpoint is not allowed for this component.
        /// Returns true with no work when the endpoint is unchanged. Otherwise it replaces the
        /// contract, saves it, reapplies the direction and marks the Endpoint change.
        /// </summary>
        public bool TrySetEndpoint(Endpoint targetEndpoint)
        {
            if (!EndpointManager.IsEndpointValidForPimComponent(_component, targetEndpoint, _engine, SyncObject.Instance, _profileConfigPath))
            {
                return false;
            }
            if (!TargetEndpoint.HasValue || TargetEndpoint != targetEndpoint)
            {
                // Must run before the contract swap so that _originalContractId holds the
                // pre-change contract for a later CancelChanges.
                if (!_initialized)
                {
                    Initialize();
                }
                LogService.Logger.DebugFormat("Synchronization Endpoint of {0} changed from {1} to {2}",
                                              Component, TargetEndpoint, targetEndpoint);
                // Has to come before the engine task, because that task reads _endpoint.Value to
                // pick the translator.
                TargetEndpoint = targetEndpoint;
                LogService.Logger.DebugFormat("OriginalContractID = {0}, CurrentContractId = {1}",
                                              _originalContractId, _currentContractId);
                _engine.EnqueueTaskSynchronous(delegate
                                                   {
                                                       // Example: original and current are both 5. Contract
                                                       // 5 is removed and a new one is added, and
                                                       // Initialize then sets current to the new id (say 6)
                                                       // while original stays 5. CancelChanges later
                                                       // restores contract 5.
                                                       if (-1 != _originalContractId)
                                                       {
                                                           SyncAPI.ActiveProfile.RemoveContract(_currentContractId);
                                                       }
                                                       SyncAPI.ActiveProfile.AddContract(
                                                           EndpointManager.GetTranslator(_endpoint.Value, _engine, SyncObject.Instance, _profileConfigPath),
                                                           (SyncAppType)_component);
                                                       Initialize();
                                                   });
                LogService.Logger.DebugFormat("OriginalContractID = {0}, CurrentContractId = {1}",
                                              _originalContractId, _currentContractId);
                SaveContractImplementation(_iContract_);
                // overWrite is true so the new contract gets the direction settings even though
                // the direction itself has not changed.
                TrySetDirection(Direction, true);
                // The mapping and filters were built for the old contract. Dropping them makes the
                // next use rebuild them.
                _fieldMapping = null;
                _filterManager = null;
                TrackChanges(SynchConfigurationChangeList.Endpoint);
            }
            return true;
        }

        public SynchDirection Direction
        {
            get { return _direction; }
            private set { _direction = value; }
        }

        public bool TrySetDirection(SynchDirection targetDirection)
        {
            return TrySetDirection(targetDirection, false);
        }

        /// <summary>
        /// Does nothing unless overWrite is set or the direction differs. The public overload
        /// passes false.
        /// </summary>
        private bool TrySetDirection(SynchDirection targetDirection, bool overWrite)
        {
            if (overWrite || _direction != targetDirection)
            {
                LogService.Logger.DebugFormat("Synchronization Direction of {0} is being changed from {1} to {2}",
                                              _component, _direction, targetDirection);
                _direction = targetDirection;
                if (!_initialized)
                {
                    Initialize();
                }
                // When no contract was ever seen, only the field changes: nothing is written to a
                // contract, and no Direction flag is recorded for Apply.
                if (-1 == _originalContractId)
                {
                    return true;
                }
                switch (_direction)
                {
                    // One-way directions set both OneWaySyncDirection and SyncType. TwoWay sets
                    // only SyncType and leaves the earlier OneWaySyncDirection as it was.
                    case SynchDirection.FromGallaVia:
                        _iContract_.OneWaySyncDirection = OneWaySyncDirection.SsoFromDevice;
                        _iContract_.SyncType = iAnywhere.SyncApi.Contracts.SyncType.OneWay;
                        break;
                    case SynchDirection.ToGallaVia:
                        _iContract_.OneWaySyncDirection = OneWaySyncDirection.SsoToDevice;
                        _iContract_.SyncType = iAnywhere.SyncApi.Contracts.SyncType.OneWay;
                        break;
                    case SynchDirection.TwoWay:
                        _iContract_.SyncType = iAnywhere.SyncApi.Contracts.SyncType.TwoWay;
                        break;
                    case SynchDirection.ReplaceAllFromGallaVia:
                        _iContract_.OneWaySyncDirection = OneWaySyncDirection.SsoFromDevice;
                        _iContract_.SyncType = iAnywhere.SyncApi.Contracts.SyncType.Clone;
                        break;
                    case SynchDirection.ReplaceAllToGallaVia:
                        _iContract_.OneWaySyncDirection = OneWaySyncDirection.SsoToDevice;
                        _iContract_.SyncType = iAnywhere.SyncApi.Contracts.SyncType.Clone;
                        break;
                    // A SynchDirection value not listed here throws after _direction has already
                    // been changed.
                    default:
                        throw new NotImplementedException();
                }
                TrackChanges(SynchConfigurationChangeList.Direction);
            }
            return true;
        }

        /// <summary>
        /// Built on first use. Initialize and TrySetEndpoint clear it so it is rebuilt against the
        /// current contract.
        /// </summary>
        public SyncFilterManager FilterManager
        {
            get
            {
                if (_filterManager == null)
                {
                    _filterManager = new SyncFilterManager(this, _engine, _profile, SyncObject.Instance);
                }
                return _filterManager;
            }
        }

        /// <summary>
        /// Null when this configuration does not support the events filter. Otherwise, the first
        /// read caches whether the filter manager has a future-event filter.
        /// </summary>
        public bool? IsSyncOnlyFutureEvents
        {
            get
            {
                if (!SupportsEventsFilter)
                {
                    return null;
                }
                if (!_isSyncOnlyFutureEvents.HasValue)
                {
                    _isSyncOnlyFutureEvents = (null != FilterManager.GetFutureEventFilter());
                }
                return _isSyncOnlyFutureEvents;
            }
            // A null value is ignored. Any non-null value flags Filter, even when it matches the
            // current value.
            set
            {
                if (value.HasValue)
                {
                    _isSyncOnlyFutureEvents = value.Value;
                    TrackChanges(SynchConfigurationChangeList.Filter);
                }
            }
        }

        /// <summary>
        /// Works like IsSyncOnlyFutureEvents, but uses the pending-task filter and
        /// SupportsTasksFilter.
        /// </summary>
        public bool? IsSyncOnlyPendingTasks
        {
            get
            {
                if (!SupportsTasksFilter)
                {
                    return null;
                }
                if (!_isSyncOnlyPendingTasks.HasValue)
                {
                    _isSyncOnlyPendingTasks = (null != FilterManager.GetPendingTaskFilter());
                }
                return _isSyncOnlyPendingTasks;
            }
            set
            {
                if (value.HasValue)
                {
                    _isSyncOnlyPendingTasks = value.Value;
                    TrackChanges(SynchConfigurationChangeList.Filter);
                }
            }
        }

        /// <summary>
        /// An instance is created only when the endpoint is Outlook. For any other endpoint the
        /// getter returns null and checks again on each call.
        /// </summary>
        public SyncFolderSettings SyncFolderSettings
        {
            get
            {
                if (_syncFolderSettings == null)
                {
                    if (_endpoint.HasValue)
                    {
                        Endpoint endPoint = _endpoint.Value;
                        if (endPoint == Endpoint.Outlook)
                        {
                            _syncFolderSettings = new OutlookSyncFolderSettings(this, _engine, _profile, SyncObject.Instance);
                        }
                    }
                }

                return _syncFolderSettings;
            }
        }

        /// <summary>
        /// Initialization must come first, because the mapping is built from the current contract.
        /// The mapping is created on the engine thread.
        /// </summary>
        public SynchFieldMapping FieldMapping
        {
            get
            {
                if (_fieldMapping == null)
                {
                    if (!_initialized)
                    {
                        Initialize();
                    }
                    _engine.EnqueueTaskSynchronous(delegate
                                                       {
                                                           _fieldMapping = new SynchFieldMapping(this, _engine,
                                                                                                 _profile);
                                                       });
                }
                return _fieldMapping;
            }
            private set { _fieldMapping = value; }
        }

        /// <summary>
        /// Flags are combined, not replaced. For example, an Endpoint change followed by a
        /// Direction change leaves both flags set until ApplyChanges succeeds.
        /// </summary>
        public void TrackChanges(SynchConfigurationChangeList configChangeList)
        {
            _changeList |= configChangeList;
        }

        /// <summary>
        /// The flags stay set when Apply fails, so the pending changes can be retried or cancelled.
        /// </summary>
        public bool ApplyChanges()
        {
            if (Apply(_changeList))
            {
                _changeList = SynchConfigurationChangeList.None;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Restores the contract saved at the original id, then reloads the settings from the saved
        /// configuration, which holds the last applied values. Always returns true.
        /// </summary>
        public bool CancelChanges()
        {
            _engine.EnqueueTaskSynchronous(delegate
                                               {
                                                   SyncAPI.ActiveProfile.RestoreContract(_originalContractId);
                                               });
            LoadConfiguration();
            _changeList = SynchConfigurationChangeList.None;
            return true;
        }

        /// <summary>
        /// Uses GetSection rather than LoadOrCreate, so it never creates sections. A missing level
        /// at any depth resets the endpoint, direction and pending flags to defaults.
        /// </summary>
        private void LoadConfiguration()
        {
            ConfigurationManager configurationManager;
            ConfigurationService configurationService;
            ConfigurationManagerFactory.GetLoadedConfigurationService(_profileConfigPath, out configurationService,
                                                                      out configurationManager);
            ConfigurationSection synchProfileConfiguration = configurationManager.DeviceConfiguration.GetSection(
                "SynchProfile");
            if (synchProfileConfiguration != null)
            {
                synchProfileConfiguration = synchProfileConfiguration.GetSection("CurrentSynchProfile");
                if (synchProfileConfiguration != null)
                {
                    synchProfileConfiguration = synchProfileConfiguration.GetSection("SynchConfigurations");
                    if (synchProfileConfiguration != null)
                    {
                        synchProfileConfiguration = synchProfileConfiguration.GetSection(Enum.GetName(typeof (PiCategory),
                                                                                                      _component));
                    }
                }
            }
            if (synchProfileConfiguration == null)
            {
                _endpoint = null;
                _direction = SynchDirection.TwoWay;
                _changeList = SynchConfigurationChangeList.None;
                configurationManager.Commit();
                return;
            }
            // Calls the abstract overload, which each subclass sends to
            // LoadConfigurationImplementation.
            LoadConfiguration(synchProfileConfiguration);
            configurationManager.Commit();
        }

        /// <summary>
        /// Returns true only when a SyncObject exists, an endpoint is set, the active profile has a
        /// contract for this category, its translator can be found, and that translator maps back
        /// to the same endpoint.
        /// </summary>
        internal bool HasValidSyncContract()
        {
            if (null != SyncObject.Instance && _endpoint.HasValue)
            {
                Contract c = null;
                c = SyncAPI.ActiveProfile.GetContract((SyncAppType)Component);
                if (null != c)
                {
                    int otherTransId = c.GetOtherTransId();
                    Translator t = SyncObject.Instance.GetTranslator(otherTransId);
                    if (null != t)
                    {
                        Endpoint? endpoint = EndpointManager.GetEndpointFromTransType(t.GetTranType());
                        if (endpoint.HasValue && endpoint == _endpoint)
                        {
                            return true;
                        }
                        // A mismatch is logged here, and then the general message below is logged
                        // as well.
                        LogService.Logger.ErrorFormat(
                            "Invalid contract for {0}. Expected endpoint {1}, actual endpoint {2}", Name,
                            Enum.GetName(typeof (Endpoint), _endpoint.Value), t.GetName());
                    }
                }
            }
            // Every path that returns false reaches this line.
            LogService.Logger.ErrorFormat("No valid sync contract found for {0}", Name);
            return false;
        }

        /// <summary>
        /// Initialize runs first so that _originalContractId is known before the backup.
        /// </summary>
        internal void BeginConfiguration()
        {
            Initialize();
            _engine.EnqueueTaskSynchronous(delegate
                                               {
                                                   // TargetEndpoint here still holds its value from
                                                   // before LoadConfiguration below, so a new instance
                                                   // with no endpoint makes no backup.
                                                   if (TargetEndpoint.HasValue)
                                                   {
                                                       SyncAPI.ActiveProfile.BackupContract(_originalContractId);
                                                   }
                                               });
            LoadConfiguration();
        }

        /// <summary>
        /// Reads the contract from the profile object, not from the active sync profile. It returns
        /// false when there is no contract or its id is 0. Otherwise it asks the translator's app
        /// on the engine.
        /// </summary>
        public bool IsPimDataSourceConfigurable()
        {
            Contract contract = _profile.GetContract(Component);
            if ((null == contract) || (0 == contract.ContractId))
            {
                return false;
            }
            bool result = false;
            _engine.EnqueueTaskSynchronous(delegate
                                               {
                                                   Translator t = SyncObject.Instance.GetTranslator(contract.GetOtherTransId());
                                                   TranslatorApp ta = t.GetApp(contract.SyncAppType);
                                                   result = ta.IsDataSourceConfigurable();
                                               });
            return result;
        }

        /// <summary>
        /// We are using a hack to perform the PIM-specific configuration.  The PIM translators support a plugin
        /// model that perform post download processing after the data is downloaded from the device.  They
        /// also support a live configuration model that allows for the translator to take up parameters.  These
        /// parameters are both stored with the contract.  Thus, it's a losing proposition for us to host this.
        /// We can run the parameters against a live device and that works because they are pushed to the device.
        ///
        /// The translator can also execute a generic Windows Forms.Control export handler export.  This export
        /// gets pushed into the contract as a variable type parameter, and we are then able to host it and
        /// because this configuration is saved to disk it actually works.
        ///
        ///ALWAYS: Commit before calling this function.
        /// </summary>
        public void ConfigurePimTranslator(bool settingsOrDataSource)
        {
            if (!_initialized)
            {
                Initialize();
            }
            // These values are read before the engine task, so Initialize's lookup runs on the
            // caller's thread.
            int profileId = SyncAPI.ActiveProfile.Id;
            int contractId = _iContract_.ContractId;
            int translatorId = _iContract_.GetOtherTransId();
            _engine.EnqueueTaskSynchronous(delegate
                                               {
                                                   // App types that do not map to a PiCategory are
                                                   // skipped without action.
                                                   if (Enum.IsDefined(typeof (PiCategory), (int) _iContract_.SyncAppType))
                                                   {
                                                       try
                                                       {
                                                           Translator t = SyncObject.Instance.GetTranslator(translatorId);
                                                           TranslatorApp ta = t.GetApp(_iContract_.SyncAppType);
                                                           int transType = t.GetTranType();
                                                           // Only the translator type handled below opens the
                                                           // data-source interaction. Any other type throws,
                                                           // and that exception is caught and logged, like
                                                           // every other exception in this block.
                                                           switch (transType)
                                                           {
                                                               case 302:
                                                                   {
                                                                       DataSources interaction = new DataSources(
                                                                           profileId, contractId, ta.GetAppID());
                                                                       // A new, empty Form is passed to the interaction.
                                                                       interaction.InvokeInteraction(new System.Windows.Forms.Form());
                                                                       break;
                                                                   }
                                                               default:
                                                                   {
                                                                       throw new NotImplementedException();
                                                                   }
                                                           }
                                                       }
                                                       catch (Exception e)
                                                       {
                                                           LogService.Logger.Error("Failed to configure PIM translator", e);
                                                       }
                                                   }
                                               });
        }

        /// <summary>
        /// Order matters. Validation comes first, then filters, then the field mapping, then the
        /// saved direction and endpoint, and finally the contract's defaults and save. Once success
        /// turns false, no later step runs.
        /// </summary>
        internal bool Apply(SynchConfigurationChangeList changeList)
        {
            bool success = true;
            LogService.Logger.Debug("Attempting to apply the changes made so far");

            // With no pending changes it returns true without validating or writing anything.
            if (SynchConfigurationChangeList.None == changeList)
            {
                return true;
            }
            // An invalid configuration returns false before anything is written, so the pending
            // flags survive for ApplyChanges.
            if (!IsValidConfiguration())
            {
                LogService.Logger.DebugFormat("Attempt to apply changes failed. isValid:{0}", IsValidConfiguration());
                success = false;
                return false;
            }

            if (success && (changeList & SynchConfigurationChangeList.Filter) == SynchConfigurationChangeList.Filter)
            {
                success = ApplyFilterChanges();
            }
            // Note that the field mapping is committed before the configuration sections are
            // touched.
            if (success && (changeList & SynchConfigurationChangeList.FieldMapping) == SynchConfigurationChangeList.FieldMapping)
            {
                FieldMapping.CommitChanges();
            }

            ConfigurationManager configurationManager;
            ConfigurationService configurationService;
            ConfigurationManagerFactory.GetLoadedConfigurationService(_profileConfigPath, out configurationService,
                                                                      out configurationManager);
            // The section path is created even when no direction or endpoint change will be
            // written.
            ConfigurationSection synchProfileConfiguration = configurationManager.LoadOrCreateConfigurationSection(
                configurationManager.DeviceConfiguration, "SynchProfile");
            synchProfileConfiguration = configurationManager.LoadOrCreateConfigurationSection(synchProfileConfiguration,
                                                                                              "CurrentSynchProfile");
            synchProfileConfiguration = configurationManager.LoadOrCreateConfigurationSection(synchProfileConfiguration,
                                                                                              "SynchConfigurations");
            synchProfileConfiguration = configurationManager.LoadOrCreateConfigurationSection(synchProfileConfiguration,
                                                                                              Enum.GetName(typeof(PiCategory),
                                                                                                           _component));
            if (success && (changeList & SynchConfigurationChangeList.Direction) == SynchConfigurationChangeList.Direction)
            {
                ConfigurationSetting setting = configurationManager.LoadOrCreateConfigurationSetting(
                    synchProfileConfiguration, "SynchDirection",
                    0);
                setting.SetValue((int) _direction);
                setting.Commit();
                configurationManager.Commit();
                configurationService.SaveConfiguration();
            }
            // IsValidConfiguration above requires an endpoint, so the nullable cast below always
            // has a value.
            if (success && (changeList & SynchConfigurationChangeList.Endpoint) == SynchConfigurationChangeList.Endpoint)
            {
                ConfigurationSetting setting = configurationManager.LoadOrCreateConfigurationSetting(
                    synchProfileConfiguration, "Endpoint",
                    0);
                setting.SetValue((int) TargetEndpoint);
                setting.Commit();
                configurationManager.Commit();
                configurationService.SaveConfiguration();
                // Filters are remapped after the endpoint is saved, because the filter manager may
                // have been rebuilt for the new contract.
                FilterManager.RemapFilters();
            }

            if (success)
            {
                // Setting Selected writes the selection to disk right away, through
                // WriteSynchSelection.
                Selected = true;
                // Every successful apply resets conflict handling to "newer wins" and sets
                // deletions to spread to the other app and the device, whatever was set before.
                _iContract_.TwoWayConflictResolution = TwoWayConflictResolutionMethod.UseNewer;
                _iContract_.SyncActionWhenDefaultSyncAppRecordDeleted =
                    SyncActionWhenSyncAppRecordDeleted.DeleteOnOtherSyncAppAndDevice;
                _iContract_.SyncActionWhenOtherSyncAppRecordDeleted =
                    SyncActionWhenSyncAppRecordDeleted.DeleteOnOtherSyncAppAndDevice;
                SaveContractImplementation(_iContract_);
                changeList = SynchConfigurationChangeList.None;
            }
            else
            {
                LogService.Logger.Error("Could not apply configuration.");
            }
            return success;
        }

        /// <summary>
        /// Forces the next SyncFolderSettings read to decide again from the current endpoint.
        /// </summary>
        public void ResetSyncFolderSettings()
        {
            _syncFolderSettings = null;
        }
    }

    /// <summary>
    /// Calendar configuration. It supports the future-events filter, which Apply adds or removes
    /// through the filter manager.
    /// </summary>
    internal sealed class CalendarSynchConfiguration : SynchConfigurationBase
    {
        internal CalendarSynchConfiguration(SynchEngine engine, SynchProfile profile, FolderPath profileConfigPath,
	                                        SyncObject syncObject)
            : base(PiCategory.Calendar, engine, profileConfigPath, profile)
        {
            SupportsEventsFilter = true;
        }

        public override bool IsValidConfiguration()
        {
            return IsValidConfigurationImplementation();
        }

        protected override void DeepCopy(SynchConfigurationBase copyFrom)
        {
            DeepCopyImplementation(copyFrom);
        }

        internal override void LoadConfiguration(ConfigurationSection section)
        {
            LoadConfigurationImplementation(section);
        }

        /// <summary>
        /// IsSyncOnlyFutureEvents always has a value here, because SupportsEventsFilter is true. An
        /// exception is logged and counts as failure, so in that case two errors are logged.
        /// </summary>
        protected override bool ApplyFilterChanges()
        {
            bool success = false;
            try
            {
                success = (IsSyncOnlyFutureEvents.Value
                              ? FilterManager.CreateFutureEventFilter()
                              : FilterManager.RemoveFutureEventFilter());
            }
            catch(Exception e)
            {
                LogService.Logger.Error("Failed to apply SyncOnlyFutureEvents option", e);
            }
            if (!success)
            {
                LogService.Logger.Error("Failed to apply SyncOnlyFutureEvents option");
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Tasks configuration. It supports the pending-tasks filter, which Apply adds or removes
    /// through the filter manager.
    /// </summary>
    internal sealed class TaskSynchConfiguration : SynchConfigurationBase
    {
        internal TaskSynchConfiguration(SynchEngine engine, SynchProfile profile, FolderPath profileConfigPath,
	                                    SyncObject syncObject)
            : base(PiCategory.Tasks, engine, profileConfigPath, profile)
        {
            SupportsTasksFilter = true;
        }

        public override bool IsValidConfiguration()
        {
            return IsValidConfigurationImplementation();
        }

        protected override void DeepCopy(SynchConfigurationBase copyFrom)
        {
            DeepCopyImplementation(copyFrom);
        }

        internal override void LoadConfiguration(ConfigurationSection section)
        {
            LoadConfigurationImplementation(section);
        }

        /// <summary>
        /// IsSyncOnlyPendingTasks always has a value here, because SupportsTasksFilter is true.
        /// Exceptions count as failure, so Apply stops before writing the direction or endpoint.
        /// </summary>
        protected override bool ApplyFilterChanges()
        {
            bool success = false;
            try {
                success = (IsSyncOnlyPendingTasks.Value ? FilterManager.CreatePendingTaskFilter() : FilterManager.RemovePendingTaskFilter());
            } catch(Exception e) {
                LogService.Logger.Error("Failed to apply SyncOnlyPendingTasks option", e);
            }

            if (!success)
            {
                LogService.Logger.Error("Failed to apply SyncOnlyPendingTasks option");
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Configuration for categories with no filter support. Filter changes always succeed and do
    /// nothing.
    /// </summary>
    internal sealed class SynchConfiguration : SynchConfigurationBase
    {
	    internal SynchConfiguration(PiCategory component, SynchEngine engine, SynchProfile profile, FolderPath profileConfigPath,
	                                SyncObject syncObject)
            : base(component, engine, profileConfigPath, profile)
        {
        }

        public override bool IsValidConfiguration()
        {
            return IsValidConfigurationImplementation();
        }

        protected override void DeepCopy(SynchConfigurationBase copyFrom)
        {
            DeepCopyImplementation(copyFrom);
        }

        internal override void LoadConfiguration(ConfigurationSection section)
        {
            LoadConfigurationImplementation(section);
        }

        protected override bool ApplyFilterChanges()
        {
            return true;
        }
    }

    /// <summary>
    /// Converts numerically, so it relies on PiCategory and SyncAppType sharing numbers.
    /// </summary>
    internal static class PiCategoryHelper
    {
        public static PiCategory GetPiCategory(SyncAppType iAnywhereContractSyncAppType)
        {
            // Throws ArgumentException for any sync app type number that is not a defined
            // PiCategory.
            if (!Enum.IsDefined(typeof (PiCategory), (int)iAnywhereContractSyncAppType))
            {
                throw new ArgumentException(String.Format("iAnywhereContractSyncAppId:{0} is not a known PiCategory!!!", iAnywhereContractSyncAppType), "iAnywhereContractSyncAppId");
            }
            return (PiCategory) Enum.ToObject(typeof (PiCategory), (int) iAnywhereContractSyncAppType);
        }

        /// <summary>
        /// Returns the same number as the enum value.
        /// </summary>
        public static int GetiAnywhereContractSyncAppType(PiCategory category)
        {
            return (int) category;
        }

        public static string GetiAnywhereStringForPiCategory(PiCategory category)
        {
            // Covers only Calendar, Contacts, Notes and Tasks. Any other category throws.
            switch (category)
            {
                case PiCategory.Calendar:
                    return "Calendar";
                case PiCategory.Contacts:
                    return "Contacts";
                case PiCategory.Notes:
                    return "Notes";
                case PiCategory.Tasks:
                    return "Tasks";
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// The category the sync API names so (as GetiAnywhereStringForPiCategory gives it); null
        /// for any other name.
        /// </summary>
        public static PiCategory? GetPiCategoryFromiAnywhereString(string iAnywhereString)
        {
            // Checks the four named categories in order with ordinal, case-sensitive equality, so
            // "calendar" gives null.
            foreach (PiCategory category in new[] { PiCategory.Calendar, PiCategory.Contacts, PiCategory.Notes, PiCategory.Tasks })
            {
                if (GetiAnywhereStringForPiCategory(category) == iAnywhereString)
                {
                    return category;
                }
            }
            return null;
        }
    }
}
