/*
 * Wires a certificate-sync feature into a modular desktop shell: it adds a navigation entry and a
 * device options page when the feature is on, and removes them when it is off. The on/off state
 * lives in static fields, so static members such as DisableApplication can use it without an
 * instance. Three triggers drive it: configuration Load events that re-read the EnableCertSync
 * user setting, changes to MainViewModel.IsDeviceSupported, and the IT policy, which is read at
 * construction and again whenever the shared policy-changed command fires. The constructor sets
 * Resolver before anything else because the later steps and the static helpers resolve services
 * through it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Composite.Presentation.Commands;
using Microsoft.Practices.Composite.Regions;
using Microsoft.Practices.Unity;
using CalneVio.Common;
using CalneVio.Common.Commands;
using CalneVio.Common.Constants;
using CalneVio.Common.Events;
using CalneVio.Common.Policy;
using CalneVio.Common.ViewModel;
using CalneVio.CertSync.Model;
using CalneVio.CertSync.View;
using CalneVio.CertSync.ViewModel;
using CalneVio.Services.Configuration;
using CalneVio.Services.DeviceManager;
using CalneVio.Services.PolicyManager;
using System.ComponentModel;

namespace CalneVio.CertSync
{
    [Module(ModuleName = "CalneVio.CertSync")]
    [ModuleDependency("CalneVio.Services.PolicyManager")]
    [ModuleDependency("CalneVio.Services.DeviceManager")]
    [ModuleDependency("CalneVio.Services.BesIntegration")]
    public class CertSyncApplication : ApplicationBase
    {
        /// <summary>
        /// Static guard that makes EnableApplication and DisableApplication idempotent; it is set
        /// to true only after the guards in EnableApplication pass.
        /// </summary>
        private static Boolean _isApplicationEnabled;
        private readonly IPolicyManager _policyManger;
        private static MainNavigationCommand _navigationViewModel;
        /// <summary>
        /// The exact command instance registered on enable; DisableApplication must unregister this
        /// same instance to detach the options page.
        /// </summary>
        private static DelegateCommand<List<PropertySheetViewModel>> _command;
        private static SyncOptionsViewModel _currentSyncOptions;
        /// <summary>
        /// Ensures the two region views are registered with the region manager only once per
        /// process, however many times the options sheet is built.
        /// </summary>
        private static Boolean _regionViewsRegistered;


        /// <summary>
        /// Gets or sets the PolicyChanged command
        /// </summary>
        private ICommand PolicyChanged { get; set; }

        /// <summary>
        /// Gets the current device instance.
        /// </summary>
        private IDeviceManager DeviceManager { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CertSyncApplication"/> class.
        /// </summary>
        /// <param name="unityContainer">The unity container.</param>
        public CertSyncApplication(IRegionManager regionManager, IUnityContainer unityContainer) : base(regionManager, unityContainer)
        {
            // Must come first: LoadResources, the model's setting checks and the static
            // enable/disable paths all read the static Resolver.
            Resolver = unityContainer;
            LoadResources();
            RegisterPartialViews();
            DeviceManager = unityContainer.Resolve<IDeviceManager>();
            _policyManger = Resolver.Resolve<IPolicyManager>();

            // MainViewModel and the navigation command are static and are created only on the
            // first construction; a later instance reuses them, so the property-changed handler is
            // attached only once.
            if (MainViewModel == null)
            {
                MainViewModel = new MainViewModel();
                MainViewModel.PropertyChanged += OnModelPropertyChanged;
                string viewName = Resources.Language.FeatureName;
                _navigationViewModel = new MainNavigationCommand(new CommandViewModel(viewName,
                    new CommandBase(p => ShowMainView(MainViewModel)), "/CalneVio.CertSync;Component/Resources/CertSyncIcon.png"),
                    MainNavigationGroup.Options, 45);
            }

            // Shows the UI at startup when the setting is already on; EnableApplication still
            // refuses if the loader is not supported.
            if (CertSyncModel.IsCertSyncSettingEnabled(Resolver)) EnableApplication();

            var eventAggregator = Resolver.Resolve<IEventAggregator>();
            
            var configChangedEvent =
                    eventAggregator.GetEvent<ConfigurationEvent>();
            // Passing true asks Prism to keep a strong reference to the handler, so the
            // subscription does not lapse when nothing else holds this module.
            configChangedEvent.Subscribe(HandleConfigurationChanged, true);
            
            // Runs once now so AllowDisablingRNG and RandomSourceURL are set before any view reads
            // them; MainViewModel already exists at this point.
            CheckITPolicy();
            // The command is kept in a property; each time the composite policy-changed command
            // executes, it re-reads the policy set.
            PolicyChanged = new CommandBase(arg => CheckITPolicy());
            PolicyCommands.PolicyChangedCommand.RegisterCommand(PolicyChanged);
        }

        /// <summary>
        /// Gets or sets the resolver.
        /// </summary>
        /// <value>The resolver.</value>
        public static IUnityContainer Resolver { get; set; }

        /// <summary>
        /// Gets or sets the main view model.
        /// </summary>
        /// <value>The main view model.</value>
        public static MainViewModel MainViewModel { get; set; }

        /// <summary>
        /// Check IT policy if random number generator can be disabled.
        /// </summary>
        public static Boolean AllowDisablingRNG { get; set; }

        /// <summary>
        /// Loads the resources.
        /// </summary>
        private static void LoadResources()
        {
            // Merges the assembly's ApplicationResources.xaml into the application-wide dictionary
            // so its resources can be found by the feature's views.
            var applicationResourceDictionary = new ResourceDictionary
            {
                Source = new Uri(
                    @"pack://application:,,,/CalneVio.CertSync;Component/ApplicationResources.xaml")
            };

            Application.Current.Resources.MergedDictionaries.Add(applicationResourceDictionary);
        }

        /// <summary>
        /// Registers the partial views.
        /// </summary>
        private static void RegisterPartialViews()
        {
        }

        /// <summary>
        /// Reacts only to IsDeviceSupported changes while the user setting is on; an unsupported
        /// device hides the feature and a supported one shows it again.
        /// </summary>
        private void OnModelPropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            // If the setting is disabled the GUI enable or disable does not matter
            if (!CertSyncModel.IsCertSyncSettingEnabled(Resolver))
                return;

            if (e.PropertyName != "IsDeviceSupported")
                return;

            if (!MainViewModel.IsDeviceSupported)
                DisableApplication();
            else
                EnableApplication();
        }

        #region Policies
        /// <summary>
        /// Reads policies from device database
        /// </summary>
        private void CheckITPolicy()
        {
            IPolicySet policySet = _policyManger.GetPolicySet();
            // Defaults to allowing RNG disabling; it stays true when there is no policy set or the
            // item is absent, and becomes false only when the policy explicitly holds false.
            AllowDisablingRNG = true;

            if (policySet != null)
            {
                var policy = policySet.GetBoolValue(PolicyItem.CertSyncAllowDisablingRNG);
                // Even the policy not found, use default true

                // Get policy AllowDisablingRNG
                if (policy != null)
                    AllowDisablingRNG = policy.Value;

                // Assigned whenever a policy set exists, so a changed URL replaces the previous
                // value on each policy change.
                MainViewModel.RandomSourceURL = policySet.GetValue(PolicyItem.CertSyncRandomSourceURL);
            }
        }
        #endregion

        internal void EnableApplication()
        {
            // Three guards in order: already enabled, loader not supported (a static flag on the
            // model), and user setting off; any one of them leaves the UI untouched.
            if (_isApplicationEnabled) return;
            if (!CertSyncModel.IsLoaderSupported) return;
            if (!CertSyncModel.IsCertSyncSettingEnabled(Resolver)) return;

            LogService.Logger.Info("Enabling CertSync UI...");

            _isApplicationEnabled = true;

            var mainWindowViewModel = Resolver.Resolve<MainWindowViewModel>();

            // Avoids adding a duplicate navigation entry if it was never removed.
            if (!mainWindowViewModel.MainNavigationItems.Contains(_navigationViewModel))
                mainWindowViewModel.AddNavigationItem(_navigationViewModel);

            // Adds the DeviceOptions Enlistment to the Device Options View Command
            _command = new DelegateCommand<List<PropertySheetViewModel>>(DeviceOptionsEnlistment);
            // From now on, each execution of the shared enlist command calls
            // DeviceOptionsEnlistment, which adds this feature's sheet to the options list.
            InternalCommands.EnlistDeviceOptionsCommand.RegisterCommand(_command);
        }

        internal static void DisableApplication()
        {
            if (!_isApplicationEnabled) return;

            LogService.Logger.Info("Disabling CertSync UI...");

            _isApplicationEnabled = false;

            var mainWindowViewModel = Resolver.Resolve<MainWindowViewModel>();

            // If the user is currently viewing this feature, switch to the summary screen before
            // its navigation item disappears.
            if (_navigationViewModel != null && _navigationViewModel.Equals(mainWindowViewModel.CurrentNavigationItem))
                mainWindowViewModel.ShowSummaryScreen();

            if (mainWindowViewModel.MainNavigationItems.Contains(_navigationViewModel))
                mainWindowViewModel.RemoveNavigationItem(_navigationViewModel);

            InternalCommands.EnlistDeviceOptionsCommand.UnregisterCommand(_command);
        }

        private void ShowMainView(MainViewModel viewModel)
        {
            // Uses the instance container from the base class; the main window shows whatever view
            // model is put in Content.
            var mainWindowViewModel = UnityContainer.Resolve<MainWindowViewModel>();

            mainWindowViewModel.Content = viewModel;
        }

        private void DeviceOptionsEnlistment(List<PropertySheetViewModel> optionSource)
        {
            // Create 'Certificate Details' device option.
            var certificateUI = new SyncOptionsViewModel();
            // Kept in a static field because the region view factories below read it when they
            // create their views, so views created later bind to the most recent options view
            // model.
            _currentSyncOptions = certificateUI;
            var certSyncOptions = new SyncOptionsView { DataContext = certificateUI };

            // Appends the sheet to the caller's list; the caller owns the list and decides how to
            // show it.
            optionSource.Add(new PropertySheetViewModel(Resources.Language.CertDetailsTitle, certSyncOptions));

            // Register reset frequency view and random generator view
            var regionManager = Resolver.Resolve<IRegionManager>();

            if (!_regionViewsRegistered)
            {
                _regionViewsRegistered = true;
                // The factories capture the field, not the current instance, so they are
                // registered once and still see later replacements of _currentSyncOptions.
                regionManager.RegisterViewWithRegion("CertSyncFrequency", () => new CertSyncFrequency() { DataContext = _currentSyncOptions });
                regionManager.RegisterViewWithRegion("CertSyncRandomNG", () => new RandomNumberView() { DataContext = _currentSyncOptions });
            }
        }

        // Handles ApplicationOptions:EnableCertSync setting enabled/disabled
        private void HandleConfigurationChanged(ConfigurationActionEventArgs args)
        {
            // Only a configuration Load re-evaluates the setting; other actions are ignored. Both
            // branches also check the current state, so repeated Loads with an unchanged setting
            // do nothing.
            if (args.Action != ConfigurationAction.Load)
                return;

            if (CertSyncModel.IsCertSyncSettingEnabled(Resolver) && !_isApplicationEnabled)
            {
                EnableApplication();
            }
            else if (!CertSyncModel.IsCertSyncSettingEnabled(Resolver) && _isApplicationEnabled)
            {
                DisableApplication();
            }
            
        }

    }
}
