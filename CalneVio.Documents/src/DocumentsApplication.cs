/*
 * Registers the Documents feature with the shell. It adds a navigation entry to the main window,
 * creates the documents and discovery view models, merges the feature's XAML resources and
 * registers a restore-defaults command. The entry's command switches the main window content to
 * either the discovery screen or the documents view, refreshing folders and starting the
 * controller first. After InitializeApplication subscribes to device-change events, the entry is
 * removed for devices that only support image reload and re-added otherwise. The static
 * Application and Resolver properties give other Documents code access to this instance and its
 * container.
 */
using System;
using System.Windows;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Composite.Presentation.Events;
using Microsoft.Practices.Composite.Regions;
using Microsoft.Practices.Unity;
using Torrora.Application.Logging;
using CalneVio.Common;
using CalneVio.Common.Commands;
using CalneVio.Common.Constants;
using CalneVio.Common.Resources;
using CalneVio.Common.ViewModel;
using CalneVio.Documents.Controllers;
using CalneVio.Documents.ViewModel;
using CalneVio.Services.Device;
using CalneVio.Services.DeviceManager;
using Torrora.Media;
using Torrora.Media.Device;

namespace CalneVio.Documents
{
    /// <summary>
    /// Declares that the DeviceManager services module must be loaded before this one, since the
    /// constructor resolves the device service from the container.
    /// </summary>
    [ModuleDependency("CalneVio.Services.DeviceManager")]
    public class DocumentsApplication : ApplicationBase
    {
        /// <summary>
        /// Container set through Resolver; while it is null, Resolver falls back to the
        /// application's own container.
        /// </summary>
        private static IUnityContainer __unityContainer;

        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentsApplication" /> class.
        /// </summary>
        /// <param name="regionManager">The region manager.</param>
        /// <param name="unityContainer">The unity container.</param>
        public DocumentsApplication(IRegionManager regionManager, IUnityContainer unityContainer)
            : base(regionManager, unityContainer)
        {
            // Set before anything else so that the static Application and Resolver properties
            // return this instance to code running later in the constructor.
            Application = this;
            // Uses the registered IDeviceService when there is one; otherwise the container builds
            // the concrete DeviceService.
            DeviceService = unityContainer.IsRegistered<IDeviceService>() ? unityContainer.Resolve<IDeviceService>() : unityContainer.Resolve<DeviceService>();
            DocumentsViewModel = new DocumentsViewModel();

            AddNavigationItem();

            DocumentsDiscoveryViewModel = new DocumentsDiscoveryViewModel(unityContainer, DocumentsViewModel);
            DocumentsDiscoveryViewModel.Initialize();

            LoadApplicationResources();

            InternalCommands.ResetToDefaultSettings.RegisterCommand(new RestoreDefaultsCommand());
        }

        /// <summary>
        /// Created once, on the first AddNavigationItem call, and then reused. Removing and
        /// re-adding therefore always work with the same command instance, which the Contains
        /// checks rely on.
        /// </summary>
        private MainNavigationCommand _documentsNavigationItem;

        /// <summary>
        /// Gets the documents application.
        /// </summary>
        /// <value>The documents application.</value>
        public static DocumentsApplication Application { get; private set; }

        internal IDeviceService DeviceService { get; private set; }

        private DocumentsViewModel DocumentsViewModel { get; set; }

        private DocumentsDiscoveryViewModel DocumentsDiscoveryViewModel { get; set; }

        internal static IEventAggregator Events
        {
            // Yields null when no resolver is available, that is before the constructor has set
            // Application and while no override container is set.
            get { return Resolver == null ? null : Resolver.Resolve<IEventAggregator>(); }
        }

        private MainWindowViewModel MainWindowViewModel
        {
            get { return UnityContainer.Resolve<MainWindowViewModel>(); }
        }

        private void LoadApplicationResources()
        {
            var resourceDictionary = new ResourceDictionary
                                     { Source = new Uri("pack://application:,,,/CalneVio.Documents;Component/ApplicationResources.xaml", UriKind.Absolute) };
            // Merging into the application-wide resources makes the dictionary's entries
            // resolvable from any window, not only from this module's views.
            System.Windows.Application.Current.Resources.MergedDictionaries.Add(resourceDictionary);
        }

        private void AddNavigationItem()
        {
            if (_documentsNavigationItem == null)
            {
                _documentsNavigationItem = new MainNavigationCommand(
                    new CommandViewModel(
                        Language.DocumentApplicationName, new CommandBase(p => ShowDocumentsView()), "/CalneVio.Documents;Component/Resources/Documents.png"),
                    MainNavigationGroup.Applications, 48);
            }

            // The Contains check means repeated calls, such as from several device-change events,
            // add the entry at most once.
            if (!MainWindowViewModel.MainNavigationItems.Contains(_documentsNavigationItem))
            {
                MainWindowViewModel.AddNavigationItem(_documentsNavigationItem);
            }
        }

        private void RemoveNavigationItem()
        {
            if (_documentsNavigationItem != null)
            {
                if (MainWindowViewModel.MainNavigationItems.Contains(_documentsNavigationItem))
                {
                    MainWindowViewModel.RemoveNavigationItem(_documentsNavigationItem);
                }
            }
        }

        private void ShowDocumentsView()
        {
            var mainWindowViewModel = UnityContainer.Resolve<MainWindowViewModel>();

            // The default directory is refreshed only while that command can run and the default
            // path and volume are not yet set up; in every other case the folders are refreshed
            // instead.
            if (DocumentsViewModel.RefreshDefaultDirectoryCommand.CanExecute(null) && !DocumentsViewModel.IsDefaultPathAndVolumeInitialized)
            {
                DocumentsViewModel.RefreshDefaultDirectoryCommand.Execute(null);
            }
            else
            {
                DocumentsViewModel.RefreshFoldersOnStartupCommand.Execute(null);
            }

            // The controller is started only when the documents view, not the discovery screen, is
            // about to be shown, and only if it is not already enabled.
            if (!(DocumentsDiscoveryViewModel.ShowDiscoveryScreen) && !DocumentsViewModel.Controller.IsEnabled)
            {
                ((DocumentsController) DocumentsViewModel.Controller).EnableAndStart();       
            }

            mainWindowViewModel.Content = !DocumentsDiscoveryViewModel.ShowDiscoveryScreen
                                              ? (object) DocumentsViewModel
                                              : DocumentsDiscoveryViewModel;
        }

        internal bool IsActiveFeature()
        {
            var mainWindowViewModel = UnityContainer.Resolve<MainWindowViewModel>();

            // Compares references, so the feature counts as active only while the main window
            // shows this instance's discovery or documents view model.
            return mainWindowViewModel != null && (mainWindowViewModel.Content == DocumentsDiscoveryViewModel || mainWindowViewModel.Content == DocumentsViewModel);
        }

        /// <summary>
        ///   Static access to a resolver. Defaults to the public Container, used in most applications.
        ///   The runner and tests can override this to their own containers.
        /// </summary>
        /// <value>The resolver.</value>
        internal static IUnityContainer Resolver
        {
            get { return __unityContainer ?? (Application == null ? null : Application.UnityContainer); }
            set { __unityContainer = value; }
        }

        #region "Events"
        
        private void CurrentDeviceChangedEvent(IDevice changedDevice)
        {
            if(changedDevice.IsImageReloadOnlyPeripheral)
            {
                LogManager.FENRETOLogger.WriteToLog(Torrora.Application.Utilities.Constants.LogConstants.LOG_DEFAULT_LEVEL, new[]  { "Device only supports debricking. Hiding Documents Feature." });

                // BeginInvoke queues the removal on the WPF dispatcher, so the navigation
                // collection is changed on the UI thread and this handler returns without waiting.
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(RemoveNavigationItem));		
            }
            else
            {
                LogManager.FENRETOLogger.WriteToLog(Torrora.Application.Utilities.Constants.LogConstants.LOG_ID_UBER_DEBUG, new[] { "Showing Documents Feature." });

                System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(AddNavigationItem));
            }
        }

        #endregion

        #region Overrides of ApplicationBase
        public override void InitializeApplication()
        {
            base.InitializeApplication();

            // Subscribing happens after base initialisation; from then on, each device change
            // toggles the navigation entry.
            SubscribeToEvents();
        }

        private void OnApplicationExit(bool result)
        {
            if(!result)
            {
                return;
            }
            // remove event subscriptions
            UnSubscribeFromEvents();
        }

        #endregion

        private void SubscribeToEvents()
        {
            Events.GetEvent<CurrentDeviceChangeEvent>().Subscribe(CurrentDeviceChangedEvent);
        }

        private void UnSubscribeFromEvents()
        {
            Events.GetEvent<CurrentDeviceChangeEvent>().Unsubscribe(CurrentDeviceChangedEvent);
        }
    }
}
