/*
 * Plugs the organizer sync feature into a Composite Application Library shell as a module. On
 * construction it merges its XAML resource dictionaries, builds its view model, navigation command
 * and two menu items, and registers a partial view with a wizard region. Enabling adds the
 * navigation item to the main window and the menu items to named regions, and disabling removes
 * them again. Both are driven by the view model's IsDeviceSupported change notification, and the
 * IsApplicationEnabled flag makes a second call in a row do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Composite.Regions;
using Microsoft.Practices.Unity;
using CalneVio.Common;
using CalneVio.Common.Constants;
using CalneVio.Common.ViewModel;
using CalneVio.DataSync.Organizer.ViewModel;
using CalneVio.DataSync.Organizer.View;
using CalneVio.DataSync.Organizer.Resources;

namespace CalneVio.DataSync.Organizer
{
   [Module(ModuleName = "CalneVio.DataSync.Organizer")]
   [ModuleDependency("CalneVio.Services.DeviceManager")]
   [ModuleDependency("CalneVio.Shell.MyGallaVia")]
   public class SyncApplication : ApplicationBase
   {
       /// <summary>
       /// Holds the container passed to the constructor; each construction replaces it.
       /// </summary>
       public static IUnityContainer Resolver { get; set; }

        private FrameworkElement SyncByTypeMenuItem { get; set; }

        private FrameworkElement OrganizerSyncLogMenuItem { get; set; }

        internal static MainNavigationCommand NavigationCommand;

        private MainViewModel MainViewModel;

        /// <summary>
        /// Gates both the constructor's setup and the reaction to IsDeviceSupported changes.
        /// </summary>
        private bool CanEnableApplication = true;

        private bool IsApplicationEnabled;

        public SyncApplication(IRegionManager regionManager, IUnityContainer unityContainer)
            : base(regionManager, unityContainer)
        {
            Resolver = unityContainer;
            // Starts false so the EnableApplication call below is not skipped by its own guard.
            IsApplicationEnabled = false;

            if (CanEnableApplication)
            {
                // load resources
                LoadResources();

                // initialize app components
                EnableApplication();

                // Must come after EnableApplication, which creates the MainViewModel that the view
                // factory reads.
                RegisterPartialViews();
            }
        }

        /// <summary>
        /// Merged into the application-wide dictionaries, where EnableApplication later looks up
        /// the Organizer and OrganizerSyncLog entries, so this must run first.
        /// </summary>
        private void LoadResources()
        {
            ResourceDictionary appResources = new ResourceDictionary();
            appResources.Source = new Uri("pack://application:,,,/CalneVio.DataSync.Organizer;Component/ApplicationResources.xaml");
            Application.Current.Resources.MergedDictionaries.Add(appResources);

            ResourceDictionary menuItemsResources = new ResourceDictionary();
            menuItemsResources.Source = new Uri("pack://application:,,,/CalneVio.DataSync.Organizer;Component/Resources/SyncMenuItems.xaml");
            Application.Current.Resources.MergedDictionaries.Add(menuItemsResources);
        }

        private void RegisterPartialViews()
        {
            RegionManagerExtensions.RegisterViewWithRegion(RegionManager,
                "FirstRunWizardDeviceOptionRegion.OrganizerOptions", 
                () => { return new AutoSyncView(MainViewModel.AutoSyncViewModel); });
        }
        
        private void EnableApplication()
        {
            // Repeated support notifications therefore do not add the navigation item and menu
            // items twice.
            if (IsApplicationEnabled)
            {
                return;
            }

            IsApplicationEnabled = true;
            
            // The view model, navigation command and menu items are built only once; later enables
            // re-add these same instances, which DisableApplication removes by reference.
            if (MainViewModel == null)
            {
                MainViewModel = new MainViewModel();

                // Event listens to property changed events to enable/disable the application
                MainViewModel.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(OnModelPropertyChanged);

                // Running the command puts MainViewModel into the main window content through
                // ShowMainView.
                NavigationCommand = new MainNavigationCommand(
                    new CommandViewModel(
                            Language.FeatureName,
                            new CommandBase(p => ShowMainView(MainViewModel)),
                            "/CalneVio.DataSync.Organizer;Component/Resources/Synchronize.png"
                        ),
                    MainNavigationGroup.MainTaskItem,
                    40);

                // Create and binds the menu item by type for later use on the sync by type dropdown
                SyncByTypeMenuItem = Application.Current.Resources["Organizer"] as FrameworkElement;
                SyncByTypeMenuItem.DataContext = MainViewModel.MenuItemsViewModel;

                OrganizerSyncLogMenuItem = Application.Current.Resources["OrganizerSyncLog"] as FrameworkElement;
                OrganizerSyncLogMenuItem.DataContext = MainViewModel.MenuItemsViewModel;

            }

            MainWindowViewModel mainWindowViewModel = Resolver.Resolve<MainWindowViewModel>();

            mainWindowViewModel.AddNavigationItem(NavigationCommand);

            // A region missing at this point gets no menu item; it is only tried again on a later
            // enable after a disable.
            if (RegionManager.Regions.ContainsRegionWithName("SyncByType"))
            {
                RegionManager.Regions["SyncByType"].Add(SyncByTypeMenuItem);
            }

            if (RegionManager.Regions.ContainsRegionWithName("SupportResources"))
            {
                RegionManager.Regions["SupportResources"].Add(OrganizerSyncLogMenuItem);
            }
        }

        private void DisableApplication()
        {
            if (!IsApplicationEnabled)
            {
                return;
            }

            IsApplicationEnabled = false;

            MainWindowViewModel mainWindowViewModel = Resolver.Resolve<MainWindowViewModel>();
            mainWindowViewModel.RemoveNavigationItem(NavigationCommand);

            // Removes only when the region exists and still holds the item, since adding may have
            // been skipped when enabling.
            if (RegionManager.Regions.ContainsRegionWithName("SyncByType") &&
                RegionManager.Regions["SyncByType"].Views.Contains(SyncByTypeMenuItem))
            {
                RegionManager.Regions["SyncByType"].Remove(SyncByTypeMenuItem);
            }

            if (RegionManager.Regions.ContainsRegionWithName("SupportResources") &&
                RegionManager.Regions["SupportResources"].Views.Contains(OrganizerSyncLogMenuItem))
            {
                RegionManager.Regions["SupportResources"].Remove(OrganizerSyncLogMenuItem);
            }
        }

        private void OnModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (!CanEnableApplication)
            {
                return;
            }

            // Only IsDeviceSupported changes matter; the enable and disable guards make a repeated
            // value a no-op.
            if (e.PropertyName != "IsDeviceSupported")
            {
                return;
            }

            if (!MainViewModel.IsDeviceSupported)
            {
                // The app is not supported for this device
                DisableApplication();
            }
            else
            {
                // The app is supported, so let's enable it
                EnableApplication();
            }
        }

        private void ShowMainView(MainViewModel viewModel)
        {
            // Setting Content switches the main window to this view model.
            var mainWindowViewModel = UnityContainer.Resolve<MainWindowViewModel>();
            mainWindowViewModel.Content = viewModel;
        }
    }
}
