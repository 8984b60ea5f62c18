using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Win32;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Commands;
using Microsoft.Practices.Composite.Regions;
using Microsoft.Practices.Unity;
using CalneVio.Common;
using CalneVio.Common.Commands;
using CalneVio.Common.Dialogs;
using CalneVio.Common.ViewModel;
using CalneVio.DataSync.PiSynchFacade;
using CalneVio.DataSync.Organizer.Model;
using CalneVio.DataSync.Organizer.Resources;
using CalneVio.DataSync.Organizer.View;
using CalneVio.DataSync.Organizer.ViewModel.DeviceSwitch;
using CalneVio.Services.Device;
using CalneVio.Services.Device.Events;
using CalneVio.Services.DeviceManager;
using CalneVio.Services.Tasks;
using CalneVio.Common.View;
using CalneVio.Common.Extensions;
using CalneVio.Services.Configuration;


namespace CalneVio.DataSync.Organizer.ViewModel
{
  /// <summary>
  /// View model for the Desktop Application main page. This represents the main window data and logic.
  /// </summary>
  /// <remarks>
  /// The View Model controls what is shown on the main page, and how it should be shown.
  /// </remarks>
  internal class MainViewModel : ApplicationContentViewModel, IDeviceClient
  {
    private ConfigurationSetting _isIntellisyncMigrationVerificationNotificationPopupRequired;
    private ConfigurationSetting _intellisyncSettingsMigrated;
    private ConfigurationSetting _intellisyncMigratedSections;
    private ConfigurationSetting _isSplatOnNavigationIconRequired;
    private ConfigurationSection _configSection;
    private bool _edited;
    private IDevice _currentDevice;
    private bool _isDeviceSupported;
    private SynchEngine _engine;
    private SynchProfile _profile;
    private string _deviceSpecificConfigFilePath;
    private StatusMessageViewModel _connectDeviceMessage;
    private object _statusMessageViewModel;
    private string _deviceClientStatus;
    private ObservableCollection<SyncSectionViewModel> _syncSections;
    private bool _hasReadOnlySection;
    private bool _hasSyncableSection;

    /// <summary>
    /// This flag is used to pop up a dialog to verify the data migrated from Intellisync is correct after the upgrade.
    /// </summary>
    internal bool IsIntellisyncMigrationVerificationNotificationPopupRequired
    {
      get
      {
        // Settings are read lazily; the field is still null when there is no device or profile.
        if (_isIntellisyncMigrationVerificationNotificationPopupRequired == null)
        {
          ReadConfigSettings();
        }
        if (_isIntellisyncMigrationVerificationNotificationPopupRequired == null)
        {
          LogService.Logger.Debug("_isIntellisyncMigrationVerificationNotificationPopupRequired is null. Profile must have unexpectedly been equal to null. Can happen for several reasons including if you had intellisync settings but no iAnywhere installation");
          return false;
        }
        return _isIntellisyncMigrationVerificationNotificationPopupRequired.GetValue<bool>(false);
      }

      set
      {
        _edited = true;
        if (_isIntellisyncMigrationVerificationNotificationPopupRequired == null)
        {
          ReadConfigSettings();
        }
        // The setter relies on ReadConfigSettings having found a device and a profile.
        _isIntellisyncMigrationVerificationNotificationPopupRequired.SetValue<bool>(value);
      }
    }

    /// <summary>
    /// This flag is used to record if Intellisync migration is complete.
    /// </summary>
    internal bool IntellisyncSettingsMigrated
    {
      get
      {
        if (_intellisyncSettingsMigrated == null)
        {
          ReadConfigSettings();
        }
        return _intellisyncSettingsMigrated != null && _intellisyncSettingsMigrated.GetValue<bool>(false);
      }

      set
      {
        _edited = true;
        if (_intellisyncSettingsMigrated == null)
        {
          ReadConfigSettings();
        }
        _intellisyncSettingsMigrated.SetValue<bool>(value);
      }
    }

    /// <summary>
    /// This value records the sections migrated from Intellisync.
    /// </summary>
    internal int IntellisyncMigratedSections
    {
      get
      {
        if (_intellisyncMigratedSections == null)
        {
          ReadConfigSettings();
        }
        return _intellisyncMigratedSections != null ? _intellisyncMigratedSections.GetValue<int>(0) : 0;
      }

      set
      {
        _edited = true;
        if (_intellisyncMigratedSections == null)
        {
          ReadConfigSettings();
        }
        _intellisyncMigratedSections.SetValue<int>(value);
      }
    }

    /// <summary>
    /// This flag is used to display the splat on the navigation icon, which tips users that some sections require reconfiguration after migration.
    /// </summary>
    internal bool IsSplatOnNavigationIconRequired
    {
      get
      {
        if (_isSplatOnNavigationIconRequired == null)
        {
          ReadConfigSettings();
        }
        return _isSplatOnNavigationIconRequired != null && _isSplatOnNavigationIconRequired.GetValue<bool>(false);
      }

      set
      {
        _edited = true;
        if (_isSplatOnNavigationIconRequired == null)
        {
          ReadConfigSettings();
        }
        UpdateNavigationIcon(value);
        _isSplatOnNavigationIconRequired.SetValue<bool>(value);
      }
    }

    /// <summary>
    /// This method updates the navigation icon depending on whether it should display the splat on top of the icon or not.
    /// The work is marshalled to the dispatcher thread.
    /// </summary>
    /// <param name="showSplat"></param>
    private void UpdateNavigationIcon(bool showSplat)
    {
      string iconPath;

      if (showSplat)
      {
        iconPath = @"/CalneVio.DataSync.Organizer;Component/Resources/SynchronizeNotify.png";
      }
      else
      {
        iconPath = @"/CalneVio.DataSync.Organizer;Component/Resources/Synchronize.png";
      }

      // The icon change runs on the UI thread at background priority, so callers on other threads
      // can use it.
      Dispatcher.BeginInvoke(DispatcherPriority.Background, new SendOrPostCallback(delegate { SyncApplication.NavigationCommand.ImageSource = iconPath; }), null);
    }

    private void ReadConfigSettings()
    {
      // Without a device and a profile nothing is read, and the setting fields stay null.
      if (CurrentDevice != null && _profile != null)
      {
        _configSection = _profile.ProfileCustomConfigurationSection;

        // Each missing setting is created with a default stored as an invariant string, so the
        // GetSetting that follows returns a setting.
        if (_configSection.GetSetting("NotifiedForIntelliMigration") == null)
        {
          _configSection.AddSetting<string>("NotifiedForIntelliMigration", false.ToString(CultureInfo.InvariantCulture));
        }
        _isIntellisyncMigrationVerificationNotificationPopupRequired = _configSection.GetSetting("NotifiedForIntelliMigration");

        if (_configSection.GetSetting("IntellisyncSettingsMigrated") == null)
        {
          _configSection.AddSetting<string>("IntellisyncSettingsMigrated", false.ToString(CultureInfo.InvariantCulture));
        }
        _intellisyncSettingsMigrated = _configSection.GetSetting("IntellisyncSettingsMigrated");

        if (_configSection.GetSetting("IntellisyncMigratedSections") == null)
        {
          _configSection.AddSetting<string>("IntellisyncMigratedSections", 0.ToString(CultureInfo.InvariantCulture));
        }
        _intellisyncMigratedSections = _configSection.GetSetting("IntellisyncMigratedSections");

        if (_configSection.GetSetting("ShowMigrationNotification") == null)
        {
          _configSection.AddSetting<string>("ShowMigrationNotification", false.ToString(CultureInfo.InvariantCulture));
        }
        _isSplatOnNavigationIconRequired = _configSection.GetSetting("ShowMigrationNotification");

        if (_isSplatOnNavigationIconRequired != null)
        {
          // Assigning through the property setter refreshes the navigation icon and marks the
          // settings as edited.
          IsSplatOnNavigationIconRequired = _isSplatOnNavigationIconRequired.GetValue<bool>();
        }
      }
    }

    private void WriteConfigSettings()
    {
      if (CurrentDevice != null && _edited && _profile != null)
      {
        // Commits only when a setting was changed through one of the setters.
        _profile.CommitChangesToProfileCustomConfigurationSection();
      }
    }

    private void LoadAutomationSettings(uint devicePin)
    {
    }

    private bool MigrateIfNotMigrated(uint devicePin)
    {
      ReadConfigSettings();

      // Migration runs at most once per profile; once the migrated flag is set, later calls return
      // false.
      if (IntellisyncSettingsMigrated)
      {
        return false;
      }

      ConfigurationData configurationData = new ConfigurationData(devicePin, false);

      if (_profile == null)
      {
        LogService.Logger.Info("Profile is null.");
        return false;
      }
      IntellisyncMigrationUtil migrateIntellisync = new IntellisyncMigrationUtil(this, _profile, _engine, configurationData);

      bool isMigrationRequired = false;

      // To determine if it's necessary to migrate we check what data types are available on the device.
      // If NOT even a single data type is available then we do not need to migrate.
      if (configurationData.Sections != null && configurationData.Sections.Count > 0
        && CurrentDeviceDataBaseInfo.Any(p => p.Value.DbStatus == SyncDbStatus.Present))
      {
        LogService.Logger.Info("Intellisync begin migration.");
        migrateIntellisync.InitializeConfigObject();
        migrateIntellisync.MigrateIntellisyncSettings(configurationData.IntelliSyncFilePath);
        isMigrationRequired = true;
      }
      else
      {
        // No Intellisync sections were found, or no data was ever synced with the device.
        IsIntellisyncMigrationVerificationNotificationPopupRequired = false;
        isMigrationRequired = false;
      }

      WriteConfigSettings();

      return isMigrationRequired;
    }

    /// <summary>
    /// This method pops up the migration verification dialog box if it has not been displayed before.
    /// </summary>
    /// <remarks>
    /// This method should be called after all other migration is complete.
    /// </remarks>
    /// <param name="devicePin">The pin of the device being verified for migration.</param>
    private void PopupIntelliSyncMigrationVerificationDialogIfRequired(uint devicePin)
    {
      ReadConfigSettings();

      if (IsIntellisyncMigrationVerificationNotificationPopupRequired)
      {
        LogService.Logger.Info("Begin Intellisync migration verification popup");
        MainWindowViewModel mainWindowViewModel = SyncApplication.Resolver.Resolve<MainWindowViewModel>();
        if (_profile == null)
        {
          LogService.Logger.Info("Profile is null.");
          return;
        }
        MessageBoxResult result = MessageBoxResult.None;
        // BeginInvoke queues the dialog without waiting, so the result is only acted on inside the
        // delegate.
        Dispatcher.BeginInvoke(DispatcherPriority.Background, new SendOrPostCallback(delegate
        {
          result = OrganizerModel.DisplayDialog(
          "/CalneVio.Common;component/Resources/Warning.png",
          Language.IntellisyncMigrationReconfigTitle1,
          Language.IntellisyncMigrationReconfigDescription1,
          new DialogButton[]
          {
            new DialogButton(Language.UpdateNow, MessageBoxResult.Yes),
            new DialogButton(Language.UpdateLater, MessageBoxResult.Cancel)
          });
          if (result == MessageBoxResult.Yes)
          {
            mainWindowViewModel.CurrentNavigationItem = SyncApplication.NavigationCommand;
          }
        }), null);

        // Cleared as soon as the dialog is queued, so the prompt appears at most once, whichever
        // button the user picks.
        IsIntellisyncMigrationVerificationNotificationPopupRequired = false;
      }
    }

    /// <summary>
    /// Gets the command that invokes the sync option form
    /// </summary>
    public CommandBase SyncOptionsCommand { get; private set; }

    /// <summary>
    /// Gets the command that invokes the synchronize process
    /// </summary>
    public CommandBase SynchronizeCommand { get; private set; }

    /// <summary>
    /// Gets the command that invokes the reset configuration (delete data sync profile)   
    /// </summary>
    public CommandBase ResetCommand { get; private set; }
    public AutoSyncViewModel AutoSyncViewModel { get; internal set; }

    /// <summary>
    /// Gets or sets the current device's device manager
    /// </summary>
    private IDeviceManager DeviceManager { get; set; }

    /// <summary>
    /// Gets or sets the device that the app is considered to be "connected"
    /// to.
    /// </summary>
    private IDevice CurrentDevice
    {
      get
      {
        return _currentDevice;
      }

      set
      {
        _currentDevice = value;

        // Notify the status bar (via the main window view model) that our
        // visibility state change so that the menu associated with the sync
        // button will be displayed correctly.
        OnPropertyChanged("IsDeviceConnected");
      }
    }

    /// <summary>
    /// Gets or sets the device currented being depicted in the app
    /// </summary>
    private IDevice CurrentDeviceDisplayed { get; set; }

    internal Dictionary<PiCategory, SyncDbInfoCache> CurrentDeviceDataBaseInfo { get; set; }

    /// <summary>
    /// Gets or sets a value whether the device is supported
    /// </summary>
    public bool IsDeviceSupported
    {
      get
      {
        return _isDeviceSupported;
      }

      set
      {
        // The change notification is raised only on an actual change.
        if (value == _isDeviceSupported)
        {
          return;
        }

        _isDeviceSupported = value;
        OnPropertyChanged("IsDeviceSupported");
      }
    }

    /// <summary>
    /// Gets a value whether a device is connected or not
    /// </summary>
    public bool IsDeviceConnected
    {
      // Connected means a current device exists and it is online.
      get { return CurrentDevice != null && CurrentDevice.IsOnline; }
    }

    /// <summary>
    /// Instance of translatorInteraction model
    /// </summary>
    private TranslatorInteractionModel TranslatorInteraction { get; set; }

    /// <summary>
    /// The client's name
    /// </summary>
    public string Name => "DataSync.Organizer";

    /// <summary>
    /// The client's status
    /// </summary>
    public string Status => _deviceClientStatus;

    /// <summary>
    /// Loads user friendly instance of any operation ID specified
    /// </summary>
    /// <param name="id">ID to get string for</param>
    /// <param name="v">Buffer that user friendly string will be placed</param>
    /// <returns>true if successful; otherwise, false</returns>
    public bool LoadOperationContextString(DeviceClientOperationContextString id, ref string v)
    {
      return false;
    }

    public ObservableCollection<SyncSectionViewModel> SyncSections
    {
      get
      {
        return _syncSections;
      }

      set
      {
        _syncSections = value;
        OnPropertyChanged("SyncSections");
      }
    }

    /// <summary>
    /// Gets or sets whether at least one section has read-only state
    /// </summary>
    public bool HasReadOnlySection
    {
      get
      {
        return _hasReadOnlySection;
      }

      set
      {
        _hasReadOnlySection = value;
        OnPropertyChanged("HasReadOnlySection");
      }
    }

    /// <summary>
    /// Gets HasSyncableSection if reconfiguration is not required.
    /// </summary>
    public bool HasSyncableSection
    {
      get
      {
        // Don't sync if after migration the user still hasn't reconfigured for all sections and lost settings/data.
        return _hasSyncableSection && !IsSplatOnNavigationIconRequired;
      }

      set
      {
        _hasSyncableSection = value;
      }
    }

    /// <summary>
    /// Provides menu commands.
    /// </summary>
    public SyncMenuItemsViewModel MenuItemsViewModel { get; internal set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="MainViewModel"/> class that
    /// has a standard configuration.
    /// </summary>
    public MainViewModel()
    {
      // Prepare the UI to start the synchronization engine.
      // This means showing a message informing the user that the device needs to
      // be connected before PIM synchronization can begin.
      StatusMessageViewModel statusMessageVM = new StatusMessageViewModel
      {
        ShowProgressBar = false,
        ShowConnectDeviceImage = true,
      };

      _isDeviceSupported = true;
      _connectDeviceMessage = statusMessageVM;
      StatusMessage = _connectDeviceMessage;

      // Command that opens the sync options
      SyncOptionsCommand = new CommandBase(p => OnSyncOptions(p), p => CanChangeSyncOptions(p));

      // Command that triggers the synchronization process
      SynchronizeCommand = new CommandBase(p => OnSynchronize(p, null, null), p => CanSynchronize(p));

      // Command that triggers the reset process
      ResetCommand = new CommandBase(p => OnResetConfiguration(p), p => CanReset(p));

      // Command that triggers the sync all process
      Common.Commands.ApplicationCommands.OrganizerSyncCommand = new CommandBase(null, p => CanSynchAll(p));

      MenuItemsViewModel = new SyncMenuItemsViewModel()
      {
        SyncByTypeCommand = SynchronizeCommand,
        OrganizerSyncLogCommand = new CommandBase(p => OnOpenSyncLog(p), p => CanOpenSyncLog(p)),
      };

      // Get a reference to the unity resolver.
      IUnityContainer resolver = SyncApplication.Resolver;

      // Needed in order for the 'forever blue' projects to properly localize
      // the strings that will show up in the title bar.
      Language.Culture = Thread.CurrentThread.CurrentUICulture;

      // Subscribe to current device change event and IDeviceLoginChanged messages
      AutoSyncViewModel = new AutoSyncViewModel(resolver, this);
      DeviceManager = resolver.Resolve<IDeviceManager>();
      DeviceManager.RegisterDeviceLoginHandler(this, DevicePriority.Normal, TransportType.Any, HandleDeviceLoginChanged);

      IEventAggregator eventAggregator = resolver.Resolve<IEventAggregator>();
      eventAggregator.GetEvent<CurrentDeviceChangeEvent>()
          .Subscribe(HandleCurrentDeviceChangedEvent, Microsoft.Practices.Composite.Presentation.Events.ThreadOption.UIThread);

      eventAggregator.GetEvent<DeviceAttributesChangedEvent>()
        .Subscribe(HandleDeviceAttributesChangedEvent, Microsoft.Practices.Composite.Presentation.Events.ThreadOption.UIThread);

      DelegateCommand<List<TaskViewModel>> syncAllCommand = new DelegateCommand<List<TaskViewModel>>(HandleSyncEnlistment);
      CalneVio.Common.Commands.InternalCommands.EnlistSyncAllTasksCommand.RegisterCommand(syncAllCommand);
      DelegateCommand<bool> appExitCommand = new DelegateCommand<bool>(UnInitialize);
      CalneVio.Common.Commands.InternalCommands.ApplicationExit.RegisterCommand(appExitCommand);

      DelegateCommand<List<IForeignDataMigrationHandler>> deviceSwitchDataMigrationCommand = new DelegateCommand<List<IForeignDataMigrationHandler>>(HandleForeignDataMigrationEnlistment);
      CalneVio.Common.Commands.InternalCommands.EnlistForeignDataMigrationCommand.RegisterCommand(deviceSwitchDataMigrationCommand);

      Common.Commands.InternalCommands.ForgetDeviceCommand.RegisterCommand(new CommandBase(d => ForgetDevice(d as IDevice)));

      // Migrate the data folders if needed
      if (!OrganizerDataFolderUtility.MigrateDataFolders())
      {
        LogService.Logger.Error("Failed to migrate old data folders");
      }

      // Initialize the synchronization engine.
      _engine = SynchEngine.InitializeSynchEngine(OrganizerDataFolderUtility.GetDataFolderPath());
      _engine.ErrorsAndWarnings += ShowErrorOrWarning;

      // Initialize the Translator interaction model.
      TranslatorInteraction = new TranslatorInteractionModel();
      _engine.SyncTranslatorInteractionEvent += TranslatorInteraction.HandleTranslatorInteraction;

      // Create the VM for the Sync Log enable setting view and then instantiate the view
      EnableSyncLogSettingViewModel enableSyncLogSettingViewModel = new EnableSyncLogSettingViewModel(_engine);

      // register the sync log enable setting view
      IRegionManager regionManager = resolver.Resolve<IRegionManager>();
      // A failure to register the regions is logged, and the constructor still completes.
      try
      {
        regionManager.RegisterViewWithRegion("SyncLoggingOptions", () => new EnableSyncLogSettingView(enableSyncLogSettingViewModel));
        regionManager.RegisterViewWithRegion("AutoPIMSyncHelp", () => new AutoSyncHelpView(this));
        regionManager.RegisterViewWithRegion("AutoPIMSync", () => new AutoSyncView(AutoSyncViewModel));
      }
      catch (Exception e)
      {
        LogService.Logger.Error("Problem during CAG region registration", e);
      }
    }

    /// <summary>
    /// Performs any cleanup required by the view model
    /// </summary>
    /// <param name="applicationExiting">parameter is true when the code is called at organizer exit. otherwise false</param>
    public void UnInitialize(bool applicationExiting)
    {
      try
      {
        if (applicationExiting)
        {
          // Pending setting changes are committed before the engine shuts down.
          WriteConfigSettings();

          LogService.Logger.Debug("Existing Organizer sync");
          // Handlers are detached before the engine is disposed and dropped.
          _engine.ErrorsAndWarnings -= ShowErrorOrWarning;
          _engine.SyncTranslatorInteractionEvent -= TranslatorInteraction.HandleTranslatorInteraction;
          _engine.Dispose();
          _engine = null;
        }
      }
      catch (Exception e)
      {
        LogService.Logger.Debug(e);
      }
    }

    /// <summary>
    /// Performs the logic needed to handle a current device change event
    /// </summary>
    internal void HandleCurrentDeviceChangedEvent(IDevice device)
    {
      LogService.Logger.Info("DataSync.Organizer current device change event.");

      // The outgoing device's settings are saved before CurrentDevice is replaced.
      if (CurrentDevice != null)
      {
        WriteConfigSettings();
      }

      // Remember the current device so that we can query it later (such as when
      // the user clicks on the Synchronize button)
      CurrentDevice = device;

      if (CurrentDevice == null)
      {
        LogService.Logger.Info("DataSync.Organizer current device change event - current device is null, remove the sync button.");
        SetStatusContent();
        UpdateNavigationIcon(false);
        // With no device there is no device-specific config folder, so the path is cleared.
        _deviceSpecificConfigFilePath = null;
        return;
      }

      _deviceSpecificConfigFilePath = OrganizerDataFolderUtility.GetDeviceSyncConfigFolderPath(CurrentDevice.PIN);

      IsDeviceSupported = CurrentDevice.Capabilities.ServiceDatabaseSupported;

      LogService.Logger.Info("DataSync.Organizer " + (IsDeviceSupported ? "Device supported" : "Device not supported"));

      // If the current device is not supported, remove the sync button.
      if (!IsDeviceSupported)
      {
        LogService.Logger.Info("DataSync.Organizer current device change event - current device is not supported, remove the sync button.");
        StatusBarContent = null;
        UpdateNavigationIcon(false);
      }
      else
      {
        // If the current device is supported, send the sync button to the status bar and make it visible.
        LogService.Logger.Info("DataSync.Organizer current device change event - set the sync button.");
        SetStatusContent();

        // Refresh the autosync view when we get a device change event.  We need to do this in case autosync
        // got turned off because the user hit cancel on a PEG or intellisync migration dialog.
        AutoSyncViewModel.Refresh(device);
      }
    }

    internal void HandleDeviceLoginChanged(IDevice device, object token, DeviceAcquireResult result)
    {
      if (device == null)
      {
        return;
      }

      if (device != CurrentDevice)
      {
        return;
      }

      // Check if the device is supported
      if (!IsDeviceSupported)
      {
        LogService.Logger.Info("DataSync.Organizer current device is not supported by Organizer App.");
        return;
      }

      LogService.Logger.Info("DataSync.Organizer current device attribute changed - online attribute changed, set the sync button.");

      // A fresh profile is created per device before the databases are read, since building the
      // section view models reads _profile.
      ResetSynchEngineForNewDevice();
      if (_profile == null)
      {
        Dispatcher.Invoke(DispatcherPriority.Background, new SendOrPostCallback(delegate
        {
          ShowErrorOrWarning(Language.SyncEngineInitFailedErrorHeadline, Language.SyncEngineInitFailedErrorDescription, true);
        }), null);
        return;
      }

      ReadDatabases(device, token);

      // When migration ran, the profile is rebuilt and the databases are re-read with the migrated
      // settings, and auto sync is not started on this login.
      if (MigrateIfNotMigrated(CurrentDevice.PIN))
      {
        ResetSynchEngineForNewDevice();
        ReadDatabases(device, token);
        return;
      }

      // Auto sync is skipped while the migration splat is pending, because HasSyncableSection is
      // false in that case.
      if (HasSyncableSection && AutoSyncViewModel.AutoSyncEnabled && HasSyncableSection)
      {
        LogService.Logger.Debug("Begin Organizer AutoSync");
        ManualResetEvent autoSyncComplete = new ManualResetEvent(false);

        // OnSynchronize runs on the UI thread. The login token is passed on so the sync reuses
        // this session instead of acquiring the device again.
        Dispatcher.Invoke(DispatcherPriority.Background, new SendOrPostCallback(delegate
        {
          OnSynchronize(null, token, autoSyncComplete);
        }), null);

        // Blocks the device login handler until the sync signals completion, so the session behind
        // the login token stays in use for the whole sync.
        autoSyncComplete.WaitOne();
        LogService.Logger.Debug("End Organizer AutoSync");
      }
    }

    internal void HandleDeviceAttributesChangedEvent(IDeviceAttributeChangedEventData eventData)
    {
      LogService.Logger.Info("DataSync.Organizer current device attribute changed.");

      if (!eventData.Device.Equals(CurrentDevice))
      {
        return;
      }

      // Check if the device is supported
      if (!IsDeviceSupported)
      {
        LogService.Logger.Info("DataSync.Organizer current device is not supported by Organizer App.");
        return;
      }

      // The organizer sync button may need to change because its state has
      // changed. We check against the on-line attribute because the other
      // potentially changed attributes do not affect the sync button.
      if (eventData.ChangedAttribute != DeviceAttributeChangeItem.DeviceOnLine)
      {
        return;
      }

      SetStatusContent();

      // Notify the status bar (via the main window view model) that our
      // visibility state change so that the menu associated with the sync
      // button will be displayed correctly.
      OnPropertyChanged("IsDeviceConnected");
      if (IsDeviceConnected)
      {
        PopupIntelliSyncMigrationVerificationDialogIfRequired(CurrentDevice.PIN);
      }
    }

    private void HandleSyncEnlistment(List<TaskViewModel> tasks)
    {
      if (!IsDeviceSupported)
      {
        LogService.Logger.Info("DataSync.Organizer current device is not supported by Organizer App.");
        return;
      }

      // Only launch if there is something to sync
      if (HasSyncableSection)
      {
        LaunchSyncProgressUI(tasks, null, null);
      }
    }

    private void LaunchSyncProgressUI(List<TaskViewModel> tasks, object token, ManualResetEvent syncComplete)
    {
      bool launchWindow = false;

      // A null list means a standalone sync that shows its own progress window. A non-null list
      // comes from a sync-all enlistment whose owner shows the tasks.
      if (tasks == null)
      {
        tasks = new List<TaskViewModel>();
      }
      else
      {
        launchWindow = true;
      }

      SyncProgressViewModel progressViewModel = new SyncProgressViewModel();
      TaskResultViewModel taskResultViewModel = new TaskResultViewModel();
      bool syncFailed = false;

      progressViewModel.CancelEvent += OnCancelOperation;

      // operation: PIM Sync
      var task = new CalneVio.Services.Tasks.Task(Language.SyncTaskName);
      TaskViewModel taskViewModel = new TaskViewModel(task, progressViewModel, taskResultViewModel);
      task.AddOperation(new Operation(() =>
        {
          if (syncComplete == null)
          {
            syncComplete = new ManualResetEvent(false);
          }

          // The progress view model's completion releases the operation thread that waits below.
          progressViewModel.CompleteEvent += (p) => { syncComplete.Set(); };
          Dispatcher.BeginInvoke(DispatcherPriority.Background, new SendOrPostCallback(delegate
            {
              LogService.Logger.DebugFormat("Enlistment organizer sync - device {0}", CurrentDevice.PIN);
              OnOperationExecute(CurrentDevice, token, progressViewModel, _engine.StartSynch);
              Common.Commands.ApplicationCommands.UpdateSyncTimeCommand.Execute(null);
            }), null);

          // The operation's thread waits here while the sync itself runs on the UI dispatcher.
          syncComplete.WaitOne();
          LogService.Logger.DebugFormat("Enlistment organizer sync completed");
        }));

      task.WhenEnded(new Operation(() =>
        {
          try
          {
            SynchResultsSummary synchResults = _profile.GetSynchResultsSummary();

            // The sync counts as failed only when the results summary lists at least one failed
            // record.
            syncFailed = synchResults != null && synchResults.FailedRecordsDetails != null && synchResults.FailedRecordsDetails.Count > 0;
            if (syncFailed)
            {
              SyncResultsPageViewModel syncResultsPage = new SyncResultsPageViewModel(synchResults);

              taskViewModel.Status = CalneVio.Common.ViewModel.TaskStatus.Complete;

              Dispatcher.Invoke(DispatcherPriority.Background, new SendOrPostCallback(delegate
              {
                SyncResultSummaryUserControl syncResultSummary = new SyncResultSummaryUserControl();
                syncResultSummary.DataContext = syncResultsPage;
                taskResultViewModel.AddDetail(Language.SyncCompleteWithErrorsLabel, null, syncResultSummary);
              }), null);
            }
          }
          catch (Exception e)
          {
            LogService.Logger.Error("LaunchSyncProgressUI: Result Summary/n", e);
          }

          // Signals again after the results are collected, so an auto-sync caller waiting on the
          // same event is released.
          if (syncComplete != null)
          {
            syncComplete.Set();
          }
        }));

      tasks.Add(taskViewModel);

      // Run operation
      if (!launchWindow)
      {
        string name = string.Format(Common.Resources.Language.SyncDescription, CurrentDevice.FriendlyName);
        TaskProgressViewModel taskProgressViewModel = new TaskProgressViewModel(tasks, name);
        TaskProgressView taskProgressView = new TaskProgressView(taskProgressViewModel);

        taskProgressView.ShowModalWindow(SyncWindowUtility.GetActiveWindow());
      }
    }

    private void HandleForeignDataMigrationEnlistment(List<IForeignDataMigrationHandler> foreignDataMigrationHandlers)
    {
      LogService.Logger.Info("DataSync.Organizer Device Switch Enlistment event is being handled.");

      // Check if the device is supported
      if (!IsDeviceSupported)
      {
        LogService.Logger.Info("DataSync.Organizer current device is not supported by Organizer App.");
        return;
      }

      // Check if foreign data migration is activated by user.
      bool isActivated = false;
      RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Research In Motion\Gallavia\Synchronize\iAnywhere");
      if (key != null)
      {
        foreach (string subKeyName in key.GetValueNames())
        {
          // Value names are matched without regard to case.
          if (string.Compare(subKeyName, "EnableDataMigration", true) == 0)
          {
            if (key.GetValueKind(subKeyName) == RegistryValueKind.DWord)
            {
              // Only a DWORD value enables migration: any nonzero value turns it on, and a value
              // of another kind leaves it off.
              isActivated = ((int)key.GetValue(subKeyName) == 0) ? false : true;
            }
            break;
          }
        }
      }

      if (!isActivated)
      {
        return;
      }

      SyncProgressViewModel progressVM = new SyncProgressViewModel();
      progressVM.CancelEvent += OnCancelOperation;
      foreignDataMigrationHandlers.Add(new ForeignDataMigrationHandler(progressVM, BackupForeignDevice, SyncWithForeignData));
    }

    private void SetStatusContent()
    {
      LogService.Logger.Info("DataSync.Organizer set the sync button.");

      if (CurrentDevice != null && CurrentDevice.IsOnline)
      {
        StatusMessage = null;
        LogService.Logger.Info("DataSync.Organizer set the sync button - device is online, add the sync button.");
        List<SyncMenuItemViewModel> listOfMenuOptions = new List<SyncMenuItemViewModel>
        {
          new SyncMenuItemViewModel(SynchronizeCommand, Language.SyncOrganizer, SyncMenuItemImageType.Organizer),
          new SyncMenuItemViewModel(CalneVio.Common.Commands.ApplicationCommands.SyncAllCommand, Common.Resources.Language.SyncAll)
        };
        StatusBarContent = new List<SyncViewModel>
        {
          new SyncViewModel(listOfMenuOptions)
        };
      }
      else
      {
        StatusMessage = _connectDeviceMessage;
        LogService.Logger.Info("DataSync.Organizer set the sync button - device is offline, remove the sync button.");
        StatusBarContent = null;
      }
    }

    public object StatusMessage
    {
      get
      {
        return _statusMessageViewModel;
      }

      set
      {
        _statusMessageViewModel = value;
        OnPropertyChanged("StatusMessage");
      }
    }

    /// <summary>
    /// Read sync DBs from the device DS. These are the synch DBs that are actually used to sync data with.
    /// </summary>
    /// <param name="dbInfoLocal">The sync DB information by data type.</param>
    private void RefreshDbInfo(Dictionary<string, SyncDbInfoCache> dbInfoLocal)
    {
      CurrentDeviceDataBaseInfo = new Dictionary<PiCategory, SyncDbInfoCache>();
      foreach (KeyValuePair<string, SyncDbInfoCache> dbInfo in dbInfoLocal)
      {
        // Keys that match none of the four data types are dropped.
        if (dbInfo.Key.CompareTo(SyncDbDataType.AddressBook) == 0)
        {
          CurrentDeviceDataBaseInfo.Add(PiCategory.AddressBook, dbInfo.Value);
        }
        else if (dbInfo.Key.CompareTo(SyncDbDataType.Calendar) == 0)
        {
          CurrentDeviceDataBaseInfo.Add(PiCategory.Calendar, dbInfo.Value);
        }
        else if (dbInfo.Key.CompareTo(SyncDbDataType.Memos) == 0)
        {
          CurrentDeviceDataBaseInfo.Add(PiCategory.Memos, dbInfo.Value);
        }
        else if (dbInfo.Key.CompareTo(SyncDbDataType.Tasks) == 0)
        {
          CurrentDeviceDataBaseInfo.Add(PiCategory.Tasks, dbInfo.Value);
        }
      }
    }

    /// <summary>
    /// Refreshes the UI in synch section after a synch section confriguration is udpated.
    /// </summary>
    internal void RefreshSyncSectionsUi()
    {
      LogService.Logger.DebugFormat("Begin UpdateSync Section at {0}", DateTime.Now);

      base.Dispatcher.BeginInvoke(
        DispatcherPriority.Normal,
        new SendOrPostCallback(
          delegate
          {
            UpdateSyncSectionViewModels();

            LogService.Logger.DebugFormat("End UpdateSync Section at {0}", DateTime.Now);
          }),
        null);
    }

    /// <summary>
    /// Create new sync engine and profile when device is changed
    /// </summary>
    private void ResetSynchEngineForNewDevice()
    {
      _profile = null;

      if (_engine == null)
      {
        LogService.Logger.Fatal("No active sync engine");
        return;
      }

      _profile = _engine.InitializeProfile(OrganizerModel.GetDevicePin(CurrentDevice), CurrentDevice.GallaViaAppsVersion, CurrentDevice.CoreApplicationVersion);
      if (_profile == null)
      {
        LogService.Logger.Fatal("Failed to instantiate sync profile");
      }
    }

    /// <summary>
    /// Read synch databases from the current device.
    /// </summary>
    /// <param name="acquiredDevice">The device to read the DBs from. The method assumes that the DEVICE IS ACQUIRED</param>
    /// <param name="acquiredToken">The token needed to do the actual operations on the acquired device.</param>
    private void ReadDatabases(IDevice acquiredDevice, object acquiredToken)
    {
      DeviceDbServiceAccessManager dbSrvAccessMgr = DeviceDbServiceAccessManager.Instance;
      if (dbSrvAccessMgr.GrantDeviceAccess(acquiredDevice, acquiredToken))
      {
        SyncDbInfoManager syncDbInfoManager = SyncDbInfoManager.CreateInstance();

        this.ReadDatabases(acquiredDevice, acquiredDevice, dbSrvAccessMgr, syncDbInfoManager);

        SyncDbInfoManager.DestroyInstance();
        // Access is released for the token granted above.
        dbSrvAccessMgr.RemoveDeviceAccess(CurrentDevice, acquiredToken);
      }
    }

    private void ReadDatabases(IDevice acquiredDevice, object acquiredToken, DeviceDbServiceAccessManager dbSrvAccessMgr, SyncDbInfoManager syncDbInfoManager)
    {
      Dictionary<string, SyncDbInfoCache> dbs = new Dictionary<string, SyncDbInfoCache>();
      string[] SyncDataTypeMembers = { SyncDbDataType.AddressBook, SyncDbDataType.Calendar, SyncDbDataType.Memos, SyncDbDataType.Tasks };
      foreach (string dataType in SyncDataTypeMembers)
      {
        // Every data type starts with an entry built from no sync DB, so the dictionary stays
        // complete even when loading fails.
        dbs.Add(dataType, new SyncDbInfoCache(null));
      }
      if (syncDbInfoManager.LoadSyncDbInfo(dbSrvAccessMgr.AcquireDeviceDbService(), _deviceSpecificConfigFilePath))
      {
        foreach (string dataType in SyncDataTypeMembers)
        {
          SyncDbChangeInfo changeInfo = syncDbInfoManager.GetServiceChangeInfo(dataType);
          dbs[dataType] = new SyncDbInfoCache((changeInfo == null) ? null : changeInfo.GetSyncDb());
        }
      }
      else
      {
        LogService.Logger.ErrorFormat("Failed to load sync DB info. Treating as if the DBs aren't existing");
      }

      this.RefreshDbInfo(dbs);
      this.RefreshSyncSectionsUi();
    }

    /// <summary>
    /// Determines whether the sync DB of the given category is present on the current device.
    /// </summary>
    /// <param name="category"></param>
    /// <returns></returns>
    public bool IsDbAvailable(PiCategory category)
    {
      if (!CurrentDeviceDataBaseInfo.ContainsKey(category))
      {
        return false;
      }

      SyncDbStatus status = CurrentDeviceDataBaseInfo[category].DbStatus;

      if (status == SyncDbStatus.Present)
      {
        return true;
      }

      return false;
    }

    public void ConfigurationEdited(PiCategory category)
    {
      // Editing any section after migration clears the migrated-section count and the splat, which
      // lets HasSyncableSection become true again.
      if (IntellisyncMigratedSections != 0)
      {
        IntellisyncMigratedSections = 0;
        IsSplatOnNavigationIconRequired = false;
      }

      RefreshHasSyncableSection();
    }

    /// <summary>
    /// Updates the data displayed by the SyncSections collection
    /// </summary>
    internal void UpdateSyncSectionViewModels()
    {
      // create the  new list of sync section view models
      ObservableCollection<SyncSectionViewModel> sections = new ObservableCollection<SyncSectionViewModel>();

      ICollection<IBasicSynchConfiguration> configurations = _profile.GetAllConfigurations();
      HasReadOnlySection = false;
      foreach (IBasicSynchConfiguration config in configurations)
      {
        // The indexer expects an entry for every configured component. ReadDatabases always fills
        // all four data types.
        SyncDbInfoCache dbInfo = CurrentDeviceDataBaseInfo[config.Component];
        // A section whose DB is not present is deselected, so it is never synced.
        if (dbInfo.DbStatus != SyncDbStatus.Present)
        {
          // This section is readonly because the device does not implement XmlChg Translator.
          // This section is readonly because the user marked the DB as sync OFF.
          config.Selected = false;
        }

        // Accumulates across all sections; it was reset to false before the loop.
        HasReadOnlySection |= dbInfo.DbStatus == SyncDbStatus.ReadOnly;

        sections.Add(new SyncSectionViewModel(config, RefreshSyncSectionsUi, dbInfo, _engine, _profile, OnError, new SyncSectionViewModel.ConfigurationEditedCallback(ConfigurationEdited)));
      }

      RefreshHasSyncableSection();

      // set the fully initialized collection on the ViewModel
      if (sections.Count > 0 || SyncSections == null)
      {
        SyncSections = sections;
      }
    }

    private void RefreshHasSyncableSection()
    {
      if (_profile != null)
      {
        HasSyncableSection = _profile.IsAnyPimSelectedForSync();
      }
    }

    #region CanOpenSyncLog, OnOpenSyncLog

    internal bool CanOpenSyncLog(object parameter)
    {
      if (_engine == null)
      {
        return false;
      }

      string logPath = _engine.SyncLogFilePath;

      // The log command is only enabled when the engine reports a non-empty path that exists on
      // disk.
      return logPath != null && logPath.Length > 0 && File.Exists(logPath);
    }

    internal void OnOpenSyncLog(object parameter)
    {
      string logPath = _engine.SyncLogFilePath;
      if (logPath != null && logPath.Length > 0 && File.Exists(logPath))
      {
        try
        {
          Process.Start(logPath);
        }
        catch (Exception e)
        {
          LogService.Logger.ErrorFormat("Error viewing organizer sync log file", e);
        }
      }
    }

    #endregion CanOpenSyncLog, OnOpenSyncLog

    #region CanChangeSyncOptions, OnSyncOptions

    internal bool CanChangeSyncOptions(object parameter)
    {
      return null != _profile;
    }

    internal void OnSyncOptions(object parameter)
    {
      LogService.Logger.InfoFormat(CultureInfo.InvariantCulture, "[User UI Activation][main page]: User clicked on Sync Options button");

      SyncOptionsViewModel syncOptionsVM = new SyncOptionsViewModel(_engine);
      SyncOptionsView syncOptionsView = new SyncOptionsView()
      {
        DataContext = syncOptionsVM,
        Owner = Application.Current.MainWindow
      };

      syncOptionsView.ShowDialog();
    }

    #endregion CanChangeSyncOptions, OnSyncOptions

    #region CanSynchronize, OnSynchronize

    /// <summary>
    /// Determines whether this instance can synchronize.
    /// </summary>
    /// <param name="parameter">The parameter.</param>
    /// <returns>
    ///   <c>true</c> if this instance can synchronize; otherwise, <c>false</c>.
    /// </returns>
    internal bool CanSynchronize(object parameter)
    {
      // A sync can occur only if there is a device connected
      return this.CurrentDevice != null && this.CurrentDevice.IsOnline && this._profile != null;
    }

    internal bool CanSynchAll(object parameter)
    {
      return this.HasSyncableSection && this.CanSynchronize(parameter);
    }

    /// <summary>
    /// Called when a synchronization needs to be performed.
    /// </summary>
    /// <remarks>
    /// This will start off a synchronization process. PIM Data will be synchronized according to the current profile.
    /// </remarks>
    internal void OnSynchronize(object parameter, object token, ManualResetEvent syncComplete)
    {
      LogService.Logger.Info("[User UI Activation][Main page]: User clicked on Synchronize button on main page");

      if (_profile == null)
      {
        LogService.Logger.Info("Attempting to synchronize while no profile has been configured");
        return;
      }

      if (!HasSyncableSection)
      {
        if (!_profile.IsAnyPimSelectedForSync())
        {
          LogService.Logger.Debug("Synch cancelled as no configution was selected.");
          ShowErrorOrWarning(null, Language.SelectDataToSync, false);
        }

        // These sections have no settings to configure so they will not be discovered as not configured. Because of that
        // we also check the intelli migrated section count.
        if (IsSplatOnNavigationIconRequired)
        {
          LogService.Logger.Debug("Synch cancelled as no reconfiguration after migration.");
          ShowErrorOrWarning(Language.IntellisyncMigrationReconfigTitle2, Language.IntellisyncMigrationReconfigDescription2, false);
        }

        return;
      }

      LaunchSyncProgressUI(null, token, syncComplete);
    }

    private bool SyncConfigured()
    {
      bool state = false;

      return state;
    }

    internal void ForgetDevice(IDevice device)
    {
      if (device == null)
      {
        LogService.Logger.InfoFormat("[ForgetDevice] null input device"); 
        return;
      }

      LogService.Logger.InfoFormat("[ForgetDevice] Handle forget device.  Device: {0}", device);

      // If this device is connected to an organizer window, disconnect it
      if (device.Equals(this.CurrentDevice))
      {
        LogService.Logger.InfoFormat("[ForgetDevice] Forget current device.  Reset device to null.");
        // Detaching first clears the status bar and the config path before the device's settings
        // are reset.
        this.HandleCurrentDeviceChangedEvent(null);
      }

      // The profile is not reinitialized, because the forgotten device no longer has a view.
      this.ResetConfiguration(device, false, null);
    }

    #endregion CanSynchronize, OnSynchronize

    /// <summary>
    /// Determines whether this instance can reset the specified parameter.
    /// </summary>
    /// <param name="parameter">The parameter.</param>
    /// <returns>
    ///   <c>true</c> if this instance can reset the specified parameter; otherwise, <c>false</c>.
    /// </returns>
    internal bool CanReset(object parameter)
    {
      return null != _profile;
    }

    /// <summary>
    /// Called when a reset needs to be performed.
    /// </summary>
    /// <remarks>
    /// This will start off a reset process.
    /// </remarks>
    internal void OnResetConfiguration(object sender)
    {
      LogService.Logger.InfoFormat("[User UI Activation][Main page]:  User clicked on Reset button");
      DesktopMessageBoxViewModel dialogVM = new DesktopMessageBoxViewModel(MessageBoxButton.YesNo);
      DesktopDialogWindow dialog = new DesktopDialogWindow(dialogVM);

      dialogVM.MessageText = Language.ResetWarningHeadline;
      dialogVM.ExplanationText = Language.ResetWarningDescription;
      dialogVM.Image = "/CalneVio.Common;component/Resources/warning.png";

      dialog.Owner = Application.Current.MainWindow;
      dialog.ShowDialog();

      if (dialogVM.Result != MessageBoxResult.Yes)
      {
        LogService.Logger.InfoFormat("[OnResetConfiguration] User cancelled reset.");
        return;
      }

      // Reset the default translator settings, regardless of the setting on the device
      ResetConfiguration(CurrentDevice, true, sender as Window);
      // After the reset the device is acquired again with no timeout, and its databases are
      // re-read so the sections show the defaults.
      CurrentDevice.AcquireDeviceRequest(
        this, DevicePriority.Normal, -1, TransportType.Any,
        delegate(IDevice acquiredDevice, object acquiredToken, DeviceAcquireResult result)
        {
          if (result == DeviceAcquireResult.Success)
          {
            ReadDatabases(CurrentDevice, acquiredToken);
          }
        });
    }

    internal void ResetConfiguration(IDevice device, bool reinitializeProfile, Window parent)
    {
      LogService.Logger.InfoFormat("[ResetConfiguration] Device: {0}", device);

      // Reset translator
      string devicePin = OrganizerModel.GetDevicePin(device);
      OrganizerModel.LaunchWaitSpinnerDialog(
        () =>
        {
          // Runs inside the wait-spinner task. The profile is rebuilt only when the reset
          // succeeded and the caller asked for it.
          bool resetResult = _engine.Reset(devicePin);
          if (resetResult)
          {
            if (reinitializeProfile)
            {
              _profile = _engine.InitializeProfile(devicePin, device.GallaViaAppsVersion, device.CoreApplicationVersion);
            }
          }

          if (!resetResult)
          {
            Dispatcher.Invoke(DispatcherPriority.Background, new SendOrPostCallback(delegate
            {
              OnError(string.Format(Language.ResetFailed, device == null ? string.Empty : device.FriendlyName));
            }), null);
          }
        },
        "ResetProfileTask",
        Language.ResetSettings,
        Language.Wait,
        null,
        delegate(bool isFailed)
        {
          if (isFailed)
          {
            Dispatcher.Invoke(DispatcherPriority.Background, new SendOrPostCallback(delegate
            {
              OnError(string.Format(Language.ResetFailed, device == null ? string.Empty : device.FriendlyName));
            }), null);
          }

          if (reinitializeProfile)
          {
            // call configuration edited as the reset restored the sections to their default settings
            this.ConfigurationEdited(PiCategory.AddressBook);
          }
        },
        parent ?? SyncWindowUtility.GetActiveWindow());
    }
    #region Operations execution

    internal delegate void OperationDelegate();

    /// <summary>
    /// Acquires access to the device so this application can perform its sync. This is (per PSDK) supposed to be the device
    /// acquisition point. After the device is acquired, the application will perform whatever operation is necessary.
    /// </summary>
    /// <param name="device">The device to operate on</param>
    /// <param name="operationDelegate">The operation that requires device acquisition.</param>
    internal void OnOperationExecute(IDevice device, object token, SyncProgressViewModel progressViewModel, OperationDelegate operationDelegate)
    {
      _deviceClientStatus = "Performing operation " + operationDelegate;
      LogService.Logger.DebugFormat("Performing operation {0} on device {1}", operationDelegate, device.PIN);

      // Without a token the device is acquired here. With a token the caller already holds the
      // session, and the work runs on the thread pool.
      if (token == null)
      {
        DeviceAcquireResult result = device.AcquireDeviceRequest(this, DevicePriority.Normal, -1, TransportType.Any,
          delegate (IDevice acquiredDevice, object acquiredToken, DeviceAcquireResult dar)
          {
            if (dar == DeviceAcquireResult.Success)
            {
              ExecuteOperation(acquiredDevice, acquiredToken, progressViewModel, operationDelegate);
            }
            else
            {
              progressViewModel.Finish();
            }
          });

        // Finish is called on an immediate acquisition failure as well as on a failed callback, so
        // waiters are always released.
        if (result != DeviceAcquireResult.Success)
        {
          LogService.Logger.ErrorFormat("Failed to acquire device. Error: {0}", result);
          progressViewModel.Finish();
        }
      }
      else
      {
        CalneVio.Services.Tasks.Task task = new CalneVio.Services.Tasks.Task("AutoSync");

        task.AddOperation(new Operation(
          () =>
          {
            LogService.Logger.DebugFormat("Execute organizer operation in an already acquired device session.");
            ExecuteOperation(device, token, progressViewModel, operationDelegate);
            progressViewModel.Finish();
          }));

        task.RunOnThreadPool();
      }

      LogService.Logger.DebugFormat("Finished operation {0}", operationDelegate);
    }

    internal void ExecuteOperation(IDevice device, object token, SyncProgressViewModel progressViewModel, OperationDelegate operationDelegate)
    {
      DeviceDbServiceAccessManager dbSrvAccessMgr = DeviceDbServiceAccessManager.Instance;
      if (dbSrvAccessMgr.GrantDeviceAccess(device, token))
      {
        bool isSyncCancelled = false;
        SyncDbInfoManager syncDbInfoManager = SyncDbInfoManager.CreateInstance();

        // If the sync DB info cannot be loaded, the operation is not run at all.
        if (syncDbInfoManager.LoadSyncDbInfo(dbSrvAccessMgr.AcquireDeviceDbService(), _deviceSpecificConfigFilePath))
        {
          // Check if there are any PIM data services changed
          if (!this.CheckAndResolveSyncDbServiceChanges(dbSrvAccessMgr, syncDbInfoManager))
          {
            // Cancel sync if above SyncDbService has been changed
            isSyncCancelled = true;
          }

          if (!isSyncCancelled)
          {
            // We acquired the device sucesfully... Carry on with the sync operation..
            // Subscribe to the sync progress event
            this.ReadDatabases(device, token, dbSrvAccessMgr, syncDbInfoManager);
            // The handlers are kept in locals so exactly these instances can be unsubscribed once
            // the operation returns.
            SynchEngine.ProgressValueUpdateEventHandler ProgressEvent = new SynchEngine.ProgressValueUpdateEventHandler(
              delegate(double progressPercentage) { progressViewModel.ProgressPercentage = progressPercentage; });
            SynchEngine.ProgressDescriptionUpdateEventHandler Callback = new SynchEngine.ProgressDescriptionUpdateEventHandler(
              delegate(string operationText, string description)
              {
                progressViewModel.Description = operationText + Environment.NewLine + description;
              });

            _engine.ProgressEvent += ProgressEvent;
            _engine.ProgressDescriptionUpdate += Callback;
            _engine.SyncConfirmation += ActiveSynchProfile_SyncConfirmation;
            _engine.ConflictResolution += ActiveSynchProfile_ConflictResolution;
            // Adds IsDbAvailable to the engine's multicast availability check rather than
            // replacing any existing handler.
            _engine.IsDeviceAvailableForSyncingPiCategory = (SynchEngine.IsDbAvailableForSync)Delegate.Combine(_engine.IsDeviceAvailableForSyncingPiCategory, new SynchEngine.IsDbAvailableForSync(IsDbAvailable));

            try
            {
              // Invoke desired operation on the device...
              operationDelegate();
            }
            catch (Exception e)
            {
              LogService.Logger.Error("Exception: ", e);
            }

            // Un-Subscribe to the sync progress event
            _engine.ProgressEvent -= ProgressEvent;
            _engine.ProgressDescriptionUpdate -= Callback;
            _engine.SyncConfirmation -= ActiveSynchProfile_SyncConfirmation;
            _engine.ConflictResolution -= ActiveSynchProfile_ConflictResolution;
            // Removing a newly created delegate works because delegates compare equal by target
            // and method.
            _engine.IsDeviceAvailableForSyncingPiCategory = (SynchEngine.IsDbAvailableForSync)Delegate.Remove(_engine.IsDeviceAvailableForSyncingPiCategory, new SynchEngine.IsDbAvailableForSync(IsDbAvailable));
          }
        }

        // After the sync operation is a true moment to update the DBs on the device...
        this.ReadDatabases(device, token, dbSrvAccessMgr, syncDbInfoManager);
        SyncDbInfoManager.DestroyInstance();
      }

      dbSrvAccessMgr.RemoveDeviceAccess(device, token);

      // Finished with this task.
      progressViewModel.Finish();
    }

    public void ActiveSynchProfile_SyncConfirmation(MidSyncStatus status)
    {
      base.Dispatcher.Invoke(DispatcherPriority.Background, new SendOrPostCallback(delegate
      {
        ConfirmationDialogViewModel confirmationDlgVM = new ConfirmationDialogViewModel(status, _engine);
        ConfirmationDialog confirmationDlg = new ConfirmationDialog();

        confirmationDlg.DataContext = confirmationDlgVM;

        confirmationDlg.DoubleClickedEvent += confirmationDlgVM.confirmationDlg_DoubleClickedEvent;
        confirmationDlg.CloseEvent += confirmationDialog_CloseEvent;
        confirmationDlg.Owner = SyncWindowUtility.GetActiveWindow();
        confirmationDlg.ShowDialog();
        confirmationDlg.DoubleClickedEvent -= confirmationDlgVM.confirmationDlg_DoubleClickedEvent;
        confirmationDlg.CloseEvent -= confirmationDialog_CloseEvent;

        confirmationDlg = null;
        confirmationDlgVM = null;
      }), null);
    }

    public void confirmationDialog_CloseEvent(bool ok)
    {
      if (ok == false)
      {
        // Closing a confirmation or conflict dialog with anything but OK cancels the running sync.
        _engine.CancelSyncAsync();
      }
    }

    public void ActiveSynchProfile_ConflictResolution(ConflictsDescriptor Conflicts)
    {
      base.Dispatcher.Invoke(DispatcherPriority.Background, new SendOrPostCallback(delegate
      {
        if (Conflicts != null
          && Conflicts.ConflictDescriptors != null
          && Conflicts.ConflictDescriptors.Count > 0)
        {
          ConflictsDialogMainViewModel conflictDialogViewModel = new ConflictsDialogMainViewModel(Conflicts);
          ConflictDialogMain conflictDialog = new ConflictDialogMain(conflictDialogViewModel);
          conflictDialog.CloseEvent += new ConflictDialogMain.CloseEventHandler(confirmationDialog_CloseEvent);
          conflictDialog.Owner = SyncWindowUtility.GetActiveWindow();
          conflictDialog.ShowDialog();
          conflictDialog.CloseEvent -= new ConflictDialogMain.CloseEventHandler(confirmationDialog_CloseEvent);

          conflictDialog = null;
          conflictDialogViewModel.Dispose();
          conflictDialogViewModel = null;
        }
      }), null);
    }

    #endregion Operations execution

    #region Error handling

    /// <summary>
    /// Error reporting method.
    /// </summary>
    /// <param name="errorMessage">The error message to show.</param>
    public void OnError(string errorMessage)
    {
      ShowErrorOrWarning(Language.SynchError, errorMessage, true);
    }

    public void ShowErrorOrWarning(string header, string errorOrWarningMessage, bool isError)
    {
      base.Dispatcher.Invoke(DispatcherPriority.Background, new SendOrPostCallback(delegate
      {
        // A missing header falls back to the generic error or warning title.
        string errorTitle = string.IsNullOrEmpty(header) ? (isError ? Language.SynchError : Language.SynchWarning) : header;
        DesktopMessageBoxViewModel dialogVM = new DesktopMessageBoxViewModel(MessageBoxButton.OK);
        DesktopDialogWindow dialog = new DesktopDialogWindow(dialogVM);

        dialogVM.MessageText = errorTitle;
        dialogVM.ExplanationText = errorOrWarningMessage;
        dialogVM.Image = isError ? "/CalneVio.Common;component/Resources/Error.png" : "/CalneVio.Common;component/Resources/Warning.png";
        dialog.Owner = SyncWindowUtility.GetActiveWindow();
        dialog.ShowDialog();
      }), null);
    }

    internal void OnCancelOperation(object sender)
    {
      LogService.Logger.InfoFormat(CultureInfo.InvariantCulture,
        "[User UI Activation][progress view model]:  User clicked on Cancel button");

      // Cancel the operation
      _engine.CancelSyncAsync();
    }

    #endregion Error handling

    #region Foreign Data Migration.  For testing purpose, just fan a fake progress

    /// <summary>
    /// Backup foreign device data into the organizer managed folder
    /// </summary>
    /// <param name="progressViewModel"></param>
    private void BackupForeignDevice(SyncProgressViewModel progressViewModel)
    {
      LogService.Logger.DebugFormat("Back up data from foreign device");

      progressViewModel.Reset();
      progressViewModel.ProgressMaxValue = 100;
      // 100 steps of 50 ms give about five seconds of progress.
      for (int i = 0; i < progressViewModel.ProgressMaxValue; i++)
      {
        Thread.Sleep(50);
        progressViewModel.Description = string.Format("Retrieving record {0}/{1}", i, progressViewModel.ProgressMaxValue);
        progressViewModel.ProgressValue = i;
      }

      progressViewModel.ProgressValue = progressViewModel.ProgressMaxValue;
      progressViewModel.Finish();
      LogService.Logger.DebugFormat("Back up data from foreign device completed");
    }

    /// <summary>
    /// Perform sync with the given foreign device data
    /// </summary>
    /// <param name="progressViewModel"></param>
    /// <param name="device">either the foreign device or the current device that supports foreign device data synching</param>
    private void SyncWithForeignData(SyncProgressViewModel progressViewModel, IDevice device)
    {
      LogService.Logger.DebugFormat("Restore foreign data to device: {0}", device != null ? device.PIN : 0);

      ManualResetEvent operationComplete = new ManualResetEvent(false);
      progressViewModel.CompleteEvent += (p) => { operationComplete.Set(); };

      DeviceAcquireResult result = device.AcquireDeviceRequest(this, DevicePriority.Normal, -1, TransportType.Any,
        delegate(IDevice acquiredDevice, object acquiredToken, DeviceAcquireResult dar)
        {
          if (dar != DeviceAcquireResult.Success)
          {
            progressViewModel.Finish();
            return;
          }

          LogService.Logger.DebugFormat("Begin syncing with foreign data");

          progressViewModel.Reset();
          progressViewModel.ProgressMaxValue = 100;

          for (int i = 0; i < progressViewModel.ProgressMaxValue; i++)
          {
            Thread.Sleep(50);
            progressViewModel.Description = string.Format("Updating record {0}/{1}", i, progressViewModel.ProgressMaxValue);
            progressViewModel.ProgressValue = i;
          }

          progressViewModel.ProgressValue = progressViewModel.ProgressMaxValue;
          progressViewModel.Finish();

          LogService.Logger.DebugFormat("End syncing with foreign data");
        });

      if (result != DeviceAcquireResult.Success)
      {
        LogService.Logger.ErrorFormat("Failed to acquire device. Error: {0}", result);
        progressViewModel.Finish();
      }

      // Blocks until the progress view model reports completion, either from the callback or from
      // a failed acquisition.
      operationComplete.WaitOne();
      LogService.Logger.DebugFormat("Restore foreign data completed");
    }
    #endregion



    /// <summary>
    /// Verify that SyncDbServices are not changed unexpectedly from the last sync.
    /// </summary>
    /// <returns>true if no service change or service change is properly resolved through user confirmation.</returns>
    private bool CheckAndResolveSyncDbServiceChanges(DeviceDbServiceAccessManager dbSrvAccessMgr, SyncDbInfoManager syncDbInfoManager)
    {
      // Stays true; the check fails only when the user cancels the service-change dialog.
      bool serviceChangeResolved = true; // Assume no service change so that the PIM sync will not be cancelled.
      System.Collections.Generic.Dictionary<string, IBasicSynchConfiguration> configuredDataTypes = new Dictionary<string, IBasicSynchConfiguration>();
      List<string> enabledDataTypes = new List<string>(); //// List of data types that are marked 'Enabled' in the configuration page.
      ICollection<IBasicSynchConfiguration> configurations = _profile.GetAllConfigurations();

      // Gather the PIM config settings that are used in checking subsequent SyncDbService auto-save.
      foreach (IBasicSynchConfiguration config in configurations)
      {
        string dataType = null;
        switch (config.Component)
        {
          case PiCategory.Calendar:
            dataType = SyncDbDataType.Calendar;
            break;
          case PiCategory.AddressBook:
            dataType = SyncDbDataType.AddressBook;
            break;
          case PiCategory.Memos:
            dataType = SyncDbDataType.Memos;
            break;
          case PiCategory.Tasks:
            dataType = SyncDbDataType.Tasks;
            break;
        }

        if (!string.IsNullOrEmpty(dataType))
        {
          configuredDataTypes.Add(dataType, config);
          if (config.Selected == true)
            enabledDataTypes.Add(dataType);
        }
      }

      bool serviceAutoSaveRequired = false;
      List<SyncDbChangeInfo> listDbChanges = new List<SyncDbChangeInfo>();
      foreach (string dataType in configuredDataTypes.Keys)
      {
        SyncDbChangeInfo changeInfo = syncDbInfoManager.GetServiceChangeInfo(dataType);
        // Only data types selected for sync are checked for service changes.
        if (changeInfo != null && enabledDataTypes.Contains(dataType))
        {
          if (changeInfo.Change != SyncDbChangeInfo.ChangeType.None)
          {
            listDbChanges.Add(changeInfo);
            serviceAutoSaveRequired = true;
          }
          else if (string.IsNullOrEmpty(changeInfo.PreviousServiceName))
          {
            // A brand new sync DB PIM backup service email registry scenario
            changeInfo.SetAction(SyncDbChangeInfo.ActionType.RestorePreviousService);
            serviceAutoSaveRequired = true;
          }
        }
      }

      bool isCancelled = false;
      if (listDbChanges.Count > 0)
      {
        base.Dispatcher.Invoke(DispatcherPriority.Normal, new SendOrPostCallback(delegate(object state)
        {
          MultiServiceSettingViewModel multiServiceSettingViewModel = new MultiServiceSettingViewModel(listDbChanges);
          MultiServiceSettingView multiServiceSettingView = new MultiServiceSettingView(multiServiceSettingViewModel);

          multiServiceSettingView.Owner = CalneVio.DataSync.Organizer.Model.SyncWindowUtility.GetActiveWindow();
          multiServiceSettingView.ShowDialog();
          isCancelled = multiServiceSettingViewModel.IsCancelled;

          // Data types the user chose to skip are deselected for this and later syncs.
          if (!isCancelled && multiServiceSettingViewModel.SkippedDataTypes != null)
          {
            foreach (string outlook6DataType in multiServiceSettingViewModel.SkippedDataTypes)
            {
              IBasicSynchConfiguration config = null;
              if (configuredDataTypes.TryGetValue(outlook6DataType, out config) && config != null)
              {
                config.Selected = false;
              }
            }
          }
        }), null);
      }

      // Refresh the device with the latest PIM data service configuration
      if (!isCancelled)
      {
        if (serviceAutoSaveRequired)
        {
          List<string> configuredSyncDbServicesList = new List<string>(configuredDataTypes.Keys);
          // The saved service list covers every configured type, not only those that changed.
          syncDbInfoManager.SaveSyncDbInfo(dbSrvAccessMgr.AcquireDeviceDbService(), _deviceSpecificConfigFilePath, configuredSyncDbServicesList);

          foreach (SyncDbChangeInfo changeInfo in listDbChanges)
          {
            SyncDbInfo syncDbInfo = changeInfo.GetSyncDb();
            if (syncDbInfo != null)
            {
              IBasicSynchConfiguration config = null;
              if (configuredDataTypes.TryGetValue(syncDbInfo.ServiceInfo.DataType, out config) && config != null)
              {
                GallaViaSettingsData btSettings = config.GetGallaViaSettingsData();
                // The preferred DB is pinned per device id so later syncs use the service that was
                // chosen.
                btSettings.SetPreferredDbMsscid(dbSrvAccessMgr.GetDeviceId(), syncDbInfo.ServiceInfo.MSSCID);
                btSettings.SetPreferredDbSid(dbSrvAccessMgr.GetDeviceId(), syncDbInfo.ServiceInfo.SID);
                btSettings.Save();
              }
            }
          }
        }
      }

      return serviceChangeResolved && !isCancelled;
    }
  }
}
