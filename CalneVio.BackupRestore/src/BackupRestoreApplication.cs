/*
 * Registers the backup-and-restore module with the host, merges its XAML resources into the
 * running WPF application, and adds a Backup page to the device options sheet. The constructor
 * publishes the instance through the static App property. The static Resolver, BackupRestoreConfig
 * and MainViewModel accessors read through App, so other classes can reach the container, settings
 * and view model without holding a reference. InitializeApplication loads the general settings,
 * creates the main view model and then registers HandleOptionsEnlistment on the shared options
 * command. When that command runs with a list, the handler builds the options views and appends
 * one sheet.
 */
namespace CalneVio.BackupRestore
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using Microsoft.Practices.Composite.Modularity;
    using Microsoft.Practices.Composite.Presentation.Commands;
    using Microsoft.Practices.Composite.Regions;
    using Microsoft.Practices.Unity;
    using CalneVio.BackupRestore.Model;
    using CalneVio.BackupRestore.ViewModel;
    using CalneVio.Common;
    using CalneVio.Common.Commands;
    using CalneVio.Common.ViewModel;
    using CalneVio.Services.Device;
    using CalneVio.Services.DeviceManager;

    /// <summary>
    /// BackupRestoreApplication
    /// </summary>
    [Module(ModuleName = "CalneVio.BackupRestore")]
    [ModuleDependency("CalneVio.Shell.MyGallaVia")]
    [ModuleDependency("CalneVio.Services.PolicyManager")]
    [ModuleDependency("CalneVio.Services.DeviceManager")]
    public class BackupRestoreApplication : ApplicationBase
    {
        /// <summary>
        /// Optional override for the container: once set, Resolver returns it in place of the
        /// module's own container.
        /// </summary>
        private static IUnityContainer __unityContainer;
        /// <summary>
        /// Static, so one configuration object is shared by every caller; it is created on first
        /// read of BackupRestoreConfig.
        /// </summary>
        private static BackupRestoreConfiguration _backupResoreConfig;
        private BackupRestoreMainViewModel _mainViewModel;

        public BackupRestoreApplication(IRegionManager regionManager, IUnityContainer unityContainer) : base(regionManager, unityContainer)
        {
            // Set first so the static accessors work during the rest of construction; a later
            // instance would replace it.
            App = this;
            LoadResourceDictionary();
        }

        private void LoadResourceDictionary()
        {
            ResourceDictionary resourceDictionary = new ResourceDictionary();
            // The pack URI loads the dictionary from this assembly; merging it into
            // Application.Current makes its resources visible application-wide, so a WPF
            // Application must already exist.
            resourceDictionary.Source = new Uri("pack://application:,,,/CalneVio.BackupRestore;Component/ApplicationResourceDictionary.xaml");
            Application.Current.Resources.MergedDictionaries.Add(resourceDictionary);
        }

        /// <summary>
        /// Initializes this module
        /// </summary>
        public override void InitializeApplication()
        {
            // The first read here constructs BackupRestoreConfiguration, which resolves
            // ConfigurationService through Resolver, so the container must already hold that
            // service.
            BackupRestoreConfig.LoadGeneralSettings();
            _mainViewModel = new BackupRestoreMainViewModel();
            // Registered last so that HandleOptionsEnlistment always finds _mainViewModel
            // assigned.
            SubscribeToEvents();
        }

        internal static BackupRestoreApplication App
        {
            get;
            private set;
        }

        /// <summary>
        /// The module's main view model (its backup location serves every backup and restore); null until the
        /// module is initialized.
        /// </summary>
        internal static BackupRestoreMainViewModel MainViewModel
        {
            get { return App == null ? null : App._mainViewModel; }
        }

        /// <summary>
        /// Provides access to the UnityContainer for the app
        /// </summary>
        internal static IUnityContainer Resolver
        {
            get
            {
                // An explicitly set container wins; otherwise the module's container is used, and
                // null is returned before any instance exists.
                return (__unityContainer != null) ? __unityContainer : App == null ? null : App.UnityContainer;
            }

            set
            {
                __unityContainer = value;
            }
        }

        internal static BackupRestoreConfiguration BackupRestoreConfig
        {
            get
            {
                // Lazy creation without a lock; the first reader builds the instance.
                if (_backupResoreConfig == null)
                {
                    _backupResoreConfig = new BackupRestoreConfiguration();
                }

                return _backupResoreConfig;
            }
        }

        private void SubscribeToEvents()
        {
            // The options command invokes this delegate with the list of sheets being collected,
            // which the handler appends to.
            InternalCommands.EnlistDeviceOptionsCommand.RegisterCommand(new DelegateCommand<List<PropertySheetViewModel>>(HandleOptionsEnlistment));
        }

        private void HandleOptionsEnlistment(List<PropertySheetViewModel> optionSource)
        {
            IDeviceManager deviceManager = Resolver.Resolve<IDeviceManager>();
            IDevice device = deviceManager.CurrentDevice;
            // With no current device, or a detached one, nothing is added and the options dialog
            // shows no Backup page.
            if (device != null && device.IsAttached)
            {
                _mainViewModel.InitializeOptions();
                // InitializeOptions can leave Options or its sheet view model unset, so the sheet
                // is built only when both exist.
                if (_mainViewModel.Options != null && _mainViewModel.Options.SheetViewModel != null)
                {
                    // The state is set and both views are attached before LoadOptions and
                    // LoadDeviceDatabases run, so the loaded data lands on views that already
                    // exist.
                    _mainViewModel.Options.SetState(BackupOptionsState.OPTIONS);
                    _mainViewModel.Options.SheetViewModel.BackupListView = new View.BackupListViewView(_mainViewModel.Options.SheetViewModel.BackupListViewModel);
                    _mainViewModel.Options.SheetViewModel.BackupLocationView = new BackupOptionLocationView(_mainViewModel.Options.SheetViewModel.BackupLocationViewModel);
                    _mainViewModel.Options.LoadOptions();
                    _mainViewModel.Options.LoadDeviceDatabases(null, null);

                    // Adds exactly one page, titled with the localized Backup string, wrapping the
                    // sheet view model prepared above.
                    optionSource.Add(new PropertySheetViewModel(Resources.Language.Backup, new View.BackupOptionsSheetView(_mainViewModel.Options.SheetViewModel)));
                }
            }
        }
    }
}
