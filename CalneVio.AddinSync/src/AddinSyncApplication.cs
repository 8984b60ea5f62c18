/*
 * Integrates the add-in sync feature into the shell. It shows the feature's navigation entry and
 * its "SyncByType" menu item only while the EnableAddinSync policy allows it and the device is
 * supported. The constructor reads the policy and queues an enable or disable on the UI
 * dispatcher. Later, policy changes and the model's IsDeviceSupported changes call back into the
 * same pair of methods. Enable and disable are serialized by a static lock and a static flag, so
 * repeated calls in either direction do nothing.
 */
namespace CalneVio.AddinSync
{
   using System;
   using System.Windows;
   using System.Windows.Controls;
   using System.Windows.Input;
   using System.Windows.Threading;

   using Microsoft.Practices.Composite.Modularity;
   using Microsoft.Practices.Composite.Regions;
   using Microsoft.Practices.Unity;

   using CalneVio;
   using CalneVio.AddinSync.Model;
   using CalneVio.AddinSync.ViewModel;
   using CalneVio.AddinSync.Resources;
   using CalneVio.Common;
   using CalneVio.Common.Constants;
   using CalneVio.Common.Policy;
   using CalneVio.Common.ViewModel;
   using CalneVio.Services.Logging;
   using CalneVio.Services.PolicyManager;
   using CalneVio.Services.Tasks;

   [Module(ModuleName = "CalneVio.AddinSync")]
   [ModuleDependency("CalneVio.Services.DeviceManager")]
   [ModuleDependency("CalneVio.Services.PolicyManager")]
   [ModuleDependency("CalneVio.Shell.MyGallaVia")]   
   public class AddinSyncApplication : ApplicationBase
   {
      #region Internal definitions

      /// <summary>
      /// Static, like the flag it guards, so every instance of this module shares one
      /// enable/disable critical section.
      /// </summary>
      static readonly object _appEnableStateChangeLock = new object();

      #endregion

      #region Constructors

      public AddinSyncApplication(IRegionManager regionManager, IUnityContainer unityContainer)
         : base(regionManager, unityContainer)
      {
         // Stored statically because EnableApplication and DisableApplication resolve the shell's
         // MainWindowViewModel through it.
         Resolver = unityContainer;
         // Must run before EnableApplication, which looks up the "AddIns" element in the
         // application resources merged here.
         LoadResources();
         IsApplicationEnabled = false;
         // The feature defaults to allowed when there is no policy set or the policy has no
         // EnableAddinSync value.
         IsApplicationEnabledPolicy = true;
         _policyManger = Resolver.Resolve<IPolicyManager>();
         IPolicySet policySet = _policyManger.GetPolicySet();
         if (policySet != null)
         {
            // get application enabled policy
            bool? appEnabledPolicy = policySet.GetBoolValue(PolicyItem.EnableAddinSync);
            if (appEnabledPolicy.HasValue)
            {
               IsApplicationEnabledPolicy = appEnabledPolicy.Value;
            }
         }

         if (IsApplicationEnabledPolicy)
         {
            System.Windows.Threading.Dispatcher dispathcer = System.Windows.Application.Current.Dispatcher;
            // BeginInvoke defers the work until the dispatcher processes its queue, after this
            // constructor has returned. On this first pass MainViewModel is still null, so the
            // enable always goes ahead.
            dispathcer.BeginInvoke(new Action(() => {
               if (MainViewModel == null || MainViewModel.IsDeviceSupported)
               {
                  EnableApplication();
               }
            }));
         }
         else
         {
            System.Windows.Threading.Dispatcher dispathcer = System.Windows.Application.Current.Dispatcher;
            dispathcer.BeginInvoke(new Action(() => {
               DisableApplication();
            }));
         }

         // policy changed command
         PolicyChanged = new CommandBase(arg => { CheckITPolicy(); });
         // Hooks this module into the shared policy-changed command, so every policy update
         // re-runs CheckITPolicy.
         PolicyCommands.PolicyChangedCommand.RegisterCommand(PolicyChanged);
      }

      #endregion      

      #region Properties

      // IT policy changed, command
      private ICommand PolicyChanged { get; set; }

      #endregion

      #region Private Methods
      /// <summary>
      /// Re-reads the policy the same way the constructor does. It acts only on a transition:
      /// allowed while disabled queues an enable, and forbidden while enabled queues a disable. Any
      /// other combination leaves the state alone.
      /// </summary>
      private void CheckITPolicy()
      {
         IsApplicationEnabledPolicy = true;
         IPolicySet policySet = _policyManger.GetPolicySet();
         if (policySet != null)
         {
            // get application enabled policy
            bool? appEnabledPolicy = policySet.GetBoolValue(PolicyItem.EnableAddinSync);
            if (appEnabledPolicy.HasValue)
            {
               IsApplicationEnabledPolicy = appEnabledPolicy.Value;
            }
         }
         if (IsApplicationEnabledPolicy == true && IsApplicationEnabled == false)
         {
            System.Windows.Threading.Dispatcher dispathcer = System.Windows.Application.Current.Dispatcher;
            dispathcer.BeginInvoke(new Action(() =>
            {
               if (MainViewModel == null || MainViewModel.IsDeviceSupported)
               {
                  EnableApplication();
               }
            }));
         }
         else if (IsApplicationEnabledPolicy == false && IsApplicationEnabled == true)
         {
            System.Windows.Threading.Dispatcher dispathcer = System.Windows.Application.Current.Dispatcher;
            dispathcer.BeginInvoke(new Action(() => {
               DisableApplication();
            }));
         }
      }

      /// <summary>
      /// Only IsDeviceSupported changes matter here, and only while policy allows the feature. A
      /// policy-disabled feature is never re-enabled by a device change.
      /// </summary>
      private void OnModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
      {
         if (e.PropertyName != "IsDeviceSupported")
         {
            return;
         }

         if (!IsApplicationEnabledPolicy)
         {
            return;
         }

         // Add or remove menu item.
         if (!MainViewModel.IsDeviceSupported)
         {
            DisableApplication();
         }
         else
         {
            EnableApplication();
         }
      }

      /// <summary>
      /// Merges the module's resource dictionaries into the application resources by pack URI. The
      /// "AddIns" menu element comes from these dictionaries.
      /// </summary>
      private void LoadResources()
      {
         // Add all menu items resources
         ResourceDictionary dictionary = new ResourceDictionary();
         dictionary.Source = new System.Uri("pack://application:,,,/CalneVio.AddinSync;Component/ApplicationResources.xaml");
         Application.Current.Resources.MergedDictionaries.Add(dictionary);
         ResourceDictionary syncMenuItemsDictionary = new ResourceDictionary();
         syncMenuItemsDictionary.Source = new System.Uri("pack://application:,,,/CalneVio.AddinSync;Component/Resources/SyncMenuItems.xaml");
         Application.Current.Resources.MergedDictionaries.Add(syncMenuItemsDictionary);
      }

      /// <summary>
      /// Becomes visible to the user only if the model reports at least one plugin. The enabled
      /// flag is still set when the list is empty.
      /// </summary>
      private void EnableApplication()
      {
         lock (_appEnableStateChangeLock)
         {
            //Make sure to enable only once and disable only once
            if (IsApplicationEnabled)
            {
               return;
            }

            // The flag is set before any UI work. A second call returns early even if this one
            // added nothing because there were no plugins.
            IsApplicationEnabled = true;
            MainWindowViewModel mainViewModel = Resolver.Resolve<MainWindowViewModel>();
            // MainViewModel and the navigation command are created once and reused by every later
            // enable, including enables after a disable.
            if (MainViewModel == null)
            {
               // Init objects
               MainViewModel = new MainViewModel();
               MainViewModel.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(OnModelPropertyChanged);
               _navigationViewModel = new MainNavigationCommand(
                  new CommandViewModel(Language.FeatureName, new CommandBase((p) =>
                  {
                     ShowAddinSyncView(MainViewModel);
                  }), "/CalneVio.AddinSync;Component/Resources/synchronize.png"), MainNavigationGroup.Sync, 30);
            }

            // Add Navigation
            if (MainViewModel.Plugins.Count > 0)
            {
               // Add the navigation item to Main Navigation
               if (!(mainViewModel.MainNavigationItems.Contains(_navigationViewModel)))
               {
                  // The Contains checks here and for the region keep a repeated enable from adding
                  // duplicate entries.
                  mainViewModel.AddNavigationItem(_navigationViewModel);
               }

               // force the Menu item Region to redis
               Microsoft.Practices.Composite.Presentation.Regions.RegionManager.UpdateRegions();

               // Fetched from the resources merged by LoadResources. After the region is ensured
               // to contain the element, its DataContext is re-pointed at the current menu items
               // view model.
               SyncByTypeMenuItem = Application.Current.Resources["AddIns"] as FrameworkElement;
               if (!RegionManager.Regions["SyncByType"].ActiveViews.Contains(SyncByTypeMenuItem))
               {
                  RegionManager.Regions["SyncByType"].Add(SyncByTypeMenuItem);
               }

               SyncByTypeMenuItem.DataContext = MainViewModel.MenuItemsViewModel;
               
            }
         }
      }

      public static IUnityContainer Resolver { get; set; }
      // contdol the visiblity of the menu items and the main navigation menu item
      private FrameworkElement SyncByTypeMenuItem { get; set; }
      private MainViewModel MainViewModel { get; set; }

      /// <summary>
      /// Mirror of EnableApplication under the same lock and flag. It leaves MainViewModel and
      /// _navigationViewModel in place so a later enable can reuse them.
      /// </summary>
      private void DisableApplication()
      {
         lock (_appEnableStateChangeLock)
         {
            if (!IsApplicationEnabled)
            {
               return;
            }

            IsApplicationEnabled = false;
            MainWindowViewModel mainViewModel = Resolver.Resolve<MainWindowViewModel>();

            // If the main navigation is showing, then switch to the initial view.
            if (_navigationViewModel != null && _navigationViewModel.Equals(mainViewModel.CurrentNavigationItem))
            {
               // Switching away first keeps the shell from showing content whose navigation entry
               // is about to be removed.
               mainViewModel.ShowSummaryScreen();
            }

            // Remove from main menu navigation
            mainViewModel.RemoveNavigationItem(_navigationViewModel);

            // Remove the menu items 
            if (RegionManager.Regions["SyncByType"].Views.Contains(SyncByTypeMenuItem))
            {
               // Uses Views rather than ActiveViews, so the element is removed even when it is not
               // active.
               RegionManager.Regions["SyncByType"].Remove(SyncByTypeMenuItem);
            }
         }
      }

      private void ShowAddinSyncView(MainViewModel viewModel)
      {
         // Shows the feature by making the given view model the shell's content; the view comes
         // from whatever template the shell binds to it.
         MainWindowViewModel mwvm = UnityContainer.Resolve<MainWindowViewModel>();
         mwvm.Content = viewModel;
      }

      /// <summary>
      /// Static, so the enabled state is shared across instances, while IsApplicationEnabledPolicy
      /// is per instance.
      /// </summary>
      static private bool IsApplicationEnabled;
      private readonly IPolicyManager _policyManger;
      private bool IsApplicationEnabledPolicy;
      static private MainNavigationCommand _navigationViewModel = null;

      #endregion
   }
}
