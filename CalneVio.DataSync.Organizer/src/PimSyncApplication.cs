/*
 * Prism module entry point for the organizer sync feature. It is declared to depend on two other
 * modules so that it loads after them. Its constructor publishes the Unity container through the
 * static Resolver, merges the module's XAML resource dictionaries into the application resources,
 * and creates the PimSynchApplicationManager.
 */
using System;
using System.Windows;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Unity;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;
using Torrora.Common.Utilities.Notification;
using CalneVio.Common;
using CalneVio.Common.Notifications;
using CalneVio.Common.ViewModel;
using CalneVio.DataSync.Organizer.Model;
using CalneVio.DataSync.Organizer.View;
using CalneVio.DataSync.Organizer.ViewModel;
using CalneVio.DataSync.PiSynchFacade;
using CalneVio.DataSync.PiSynchFacade.Events;
using CalneVio.DataSync.BldbGatewayInterface;
using CalneVio.Services.Common;
using CalneVio.Services.Common.Scheduler;
using CalneVio.Services.Device;
using CalneVio.Services.Logging;
using CalneVio.Services.Device.Events;

namespace CalneVio.DataSync.Organizer
{
    [ModuleDependency("CalneVio.Shell.MyGallaVia")]
    [ModuleDependency("CalneVio.Services.DeviceManager")]
    [Module(ModuleName="CalneVio.DataSync.Organizer")]
    public class PimSyncApplication : ApplicationBase
    {
        /// <summary>
        /// Static, so it holds the container from the most recently constructed instance.
        /// PimSyncDeviceManagerModel resolves its notification service through it.
        /// </summary>
        public static IUnityContainer Resolver { get; private set; }

        private PimSynchApplicationManager _applicationManager;
        private bool _isApplicationEnabled;

        private FrameworkElement _OrganizerSyncLogMenuItem;

        public PimSyncApplication(IRegionManager regionManager, IUnityContainer unityContainer)
            : base(regionManager, unityContainer)
        {
            // Assigned before the manager is created, so the container is already available when
            // the manager starts.
            Resolver = unityContainer;
            LoadResources();
            EnableApplication(unityContainer, regionManager);

            RegisterPartialViews();
        }

        /// <summary>
        /// Both dictionaries are merged into Application.Current.Resources, so their keys are
        /// visible application-wide. Setting Source loads the XAML from the module's assembly. For
        /// duplicate keys, the dictionary added later takes precedence.
        /// </summary>
        private void LoadResources()
        {
            ResourceDictionary resourceDict = new ResourceDictionary();
            resourceDict.Source = new Uri("pack://application:,,,/CalneVio.DataSync.Organizer;Component/ApplicationResources.xaml");

            Application.Current.Resources.MergedDictionaries.Add(resourceDict);


            ResourceDictionary menuResources = new ResourceDictionary();
            menuResources.Source = new Uri("pack://application:,,,/CalneVio.DataSync.Organizer;Component/Resources/SyncMenuItems.xaml");

            Application.Current.Resources.MergedDictionaries.Add(menuResources);
        }

        private void RegisterPartialViews()
        {
        }

        /// <summary>
        /// The flag makes only the first call on an instance create the manager; later calls return
        /// without creating a second one.
        /// </summary>
        private void EnableApplication(IUnityContainer unityContainer, IRegionManager regionManager)
        {
            if (_isApplicationEnabled)
            {
                return;
            }

            _isApplicationEnabled = true;

            _applicationManager = new PimSynchApplicationManager(unityContainer, regionManager);
        }
    }
}
