/*
 * Plugs media sync into the desktop shell. It merges XAML resources, registers option views with
 * regions, and adds or removes three Media navigation entries and a set of menu elements.
 * Visibility depends on two flags: one comes from the MediaSync_Visibility policy and one from the
 * connected device, and items are shown only while both allow it. The constructor loads resources
 * and applies the initial policy; InitializeApplication later starts the BBMusicSyncAPI instance,
 * builds the view models and subscribes to policy, device, options and exit notifications. Policy
 * and device handlers update the flags and queue UI changes to the WPF dispatcher, and a shared
 * lock serializes the add/remove work. On a confirmed exit it unsubscribes, saves configuration
 * and disposes the view models and API.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Composite.Presentation.Commands;
using Microsoft.Practices.Composite.Presentation.Events;
using Microsoft.Practices.Composite.Regions;
using Microsoft.Practices.Unity;
using Torrora.Common.Utilities;
using CalneVio.Common;
using CalneVio.Common.Commands;
using CalneVio.Common.Configuration;
using CalneVio.Common.Constants;
using CalneVio.Common.Extensions;
using CalneVio.Common.Policy;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Device;
using CalneVio.Services.DeviceManager;
using CalneVio.Services.PolicyManager;
using CalneVio.Common.Resources;
using Torrora.Media;
using Torrora.Media.Sync;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Application.Utilities;
using CalneVio.Media.Controllers;
using CalneVio.Media.ViewModel;
using CalneVio.Media.ViewModel.Videos;
using CalneVio.Media.ViewModel.Pictures;
using CalneVio.Media.ViewModel.Music;
using CalneVio.Media.Model;
using MediaType = CalneVio.Media.Model.MediaType;

namespace CalneVio.Media
{
    /// <summary>
    /// Media sync module class. Its constructor and InitializeApplication are two separate start-up
    /// stages, and the static Application and Resolver members let other types in this assembly
    /// reach the running instance and its container.
    /// </summary>
    [ModuleDependency("CalneVio.Services.DeviceManager")]
    [ModuleDependency("CalneVio.Services.PolicyManager")]
    [ModuleDependency("CalneVio.Shell.MyGallaVia")]
    public class MediaSyncApplication : ApplicationBase
    {
        #region Static Fields

        /// <summary>
        /// Container override that Resolver returns ahead of the instance's own container; it stays
        /// null unless the Resolver setter is used.
        /// </summary>
        private static IUnityContainer __unityContainer;

        #endregion

        #region Fields

        /// <summary>
        /// Created in InitializeApplication around the BBMusicSyncAPI instance and used by each
        /// Show*View method, so those views depend on initialization having run.
        /// </summary>
        private EncryptionHelper _encryptionHelper;
        /// <summary>
        /// The three command fields keep the exact DelegateCommand instances registered in
        /// SubscribeToEvents, because UnSubscribeFromEvents must pass the same objects to
        /// UnregisterCommand.
        /// </summary>
        private DelegateCommand<bool> _applicationExitCommand;
        private DelegateCommand<List<PropertySheetViewModel>> _deviceOptionsCommand;
        private DelegateCommand<PolicySet> _policyChangedCommand;
        /// <summary>
        /// The button that displays the Wifi section.
        /// </summary>
        private FrameworkElement _enableWifiButton;
        /// <summary>
        /// The main window  View Model object for the desktop application.
        /// </summary>
        private readonly MainWindowViewModel _mainWindowViewModel;
        /// <summary>
        /// Whether or not to disable media sync features based on policy.
        /// </summary>
        private bool _isMediaSyncVisiblePolicy;
        /// <summary>
        /// Whether or not the currently connected peripheral supports media sync..
        /// </summary>
        private bool _isMediaSyncVisibleDevice;
        /// <summary>
        /// The list of navigational items.
        /// </summary>
        private List<IMainNavigationItemViewModel> _navigationItemsList;
        /// <summary>
        /// The list of menus to created.
        /// </summary>
        private Dictionary<string, KeyValuePair<string, FrameworkElement>> _menuItemList;
        /// <summary>
        /// The policy manager instance.
        /// </summary>
        private IPolicyManager _policyManager;
        /// <summary>
        /// The media options view controller.
        /// </summary>
        private MediaOptionsController _mediaOptionsController;
        /// <summary>
        /// Lock object to avoid race conditions when enabling the model.
        /// </summary>
        private readonly object _modelEnableStateChangeLock = new object();

        #endregion

        #region Constructors

        public MediaSyncApplication(IRegionManager regionManager, IUnityContainer unityContainer) : base(regionManager, unityContainer)
        {
            //Assign Refences
            Application = this;
            // Resolver already works here because Application was assigned on the previous line
            // and Resolver falls back to that instance's UnityContainer.
            _mainWindowViewModel = Resolver.Resolve<MainWindowViewModel>();

            //Loading application resource
            LoadApplicationResources();

            //Add Media Options
            ResourceDictionary partialView = new ResourceDictionary();
            // One dictionary instance serves both region registrations below; GetRegionContent
            // looks each view up using the region name as the key.
            partialView.Source = new Uri("pack://application:,,,/CalneVio.Media;Component/Resources/PartialViews.xaml");
            // The delegate runs when the region asks for its view, not now, so it reads
            // MediaOptionsViewModel at that moment; that property is only assigned in
            // InitializeApplication, so a view produced before then gets a null DataContext.
            base.RegionManager.RegisterViewWithRegion("FirstRunWizardDeviceOptionRegion.MediaStorageSettings", delegate()
            {
                return GetRegionContent(partialView, "FirstRunWizardDeviceOptionRegion.MediaStorageSettings", MediaOptionsViewModel);
            });

            base.RegionManager.RegisterViewWithRegion("AutoMediaSync", delegate()
            {
                return GetRegionContent(partialView, "AutoMediaSync", MediaOptionsViewModel);
            });

            // Both flags start true so that media sync is shown when there is no policy set or the
            // set has no value for it; the device flag is changed later only by
            // HandleCurrentDeviceChanged.
            _isMediaSyncVisibleDevice = true;
            _isMediaSyncVisiblePolicy = true;
            IPolicySet policySet = PolicyManager.GetPolicySet();

            if (policySet != null)
            {
                bool? visibility = policySet.GetBoolValue(PolicyItem.MediaSync_Visibility);
                if (visibility != null)
                {
                    // The policy value is inverted: a stored true hides the feature. For example,
                    // GetBoolValue returning true sets the flag to false, and EnableModel(false)
                    // then removes the navigation and menu items.
                    _isMediaSyncVisiblePolicy = !(bool)visibility;
                }
            }

            // Must follow LoadApplicationResources, because AddMenuItems reads the menu elements
            // looked up there; it also writes the registry value and publishes the initial state
            // through Events.
            EnableModel(_isMediaSyncVisiblePolicy);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets an instance of PolicyManager
        /// </summary>
        private IPolicyManager PolicyManager
        {
            get
            {
                // Resolved lazily on first use and cached; the constructor's GetPolicySet call is
                // the first access.
                if (_policyManager == null)
                {
                    _policyManager = Resolver.Resolve<IPolicyManager>();
                }
                return _policyManager;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Applies the combined visibility under _modelEnableStateChangeLock. Items are added only
        /// when the given policy value and _isMediaSyncVisibleDevice are both true, and are removed
        /// otherwise; for example, policy true with a device flag of false removes them. The
        /// registry value and the published MediaSyncPolicyChangedEvent carry only the policy
        /// value, not the device flag.
        /// </summary>
        private void EnableModel(bool isMediaSyncVisiblePolicy)
        {
            lock (_modelEnableStateChangeLock)
            {
                if (isMediaSyncVisiblePolicy && _isMediaSyncVisibleDevice)
                {
                    AddNavigationItems();
                    AddMenuItems();
                }
                else
                {
                    RemoveNavigationItems();
                    RemoveMenuItems();
                }

                RegistryManagerMediaSync.SetMediaSyncEnabled(isMediaSyncVisiblePolicy);
                Events.GetEvent<MediaSyncPolicyChangedEvent>().Publish(isMediaSyncVisiblePolicy);
            }
        }

        /// <summary>
        /// Builds the three navigation items once, on the first call. Each call then adds any of
        /// them not already in MainNavigationItems, so repeated calls do not duplicate entries.
        /// </summary>
        private void AddNavigationItems()
        {
            CultureInfo ci = Thread.CurrentThread.CurrentCulture;
            // The group header text depends on the current thread culture: LCID 1033 selects the
            // media navigation title string, and any other culture selects the media label string.
            string navLabel = ci.LCID == 1033 ? Language.___MediaNavigationTitle : Language.___MediaLabel;

            if (_navigationItemsList == null)
            {
                // The header is set only when the list is first built, so later calls keep the
                // label chosen by the first call even if the culture has changed since.
                _mainWindowViewModel.SetGroupHeader(MainNavigationGroup.Media, navLabel);

                // Each item binds its command to one Show*View method and an icon from
                // GetMediaIcon; the last argument is 60, 70 and 90 for music, pictures and videos.
                IMainNavigationItemViewModel musicNavigationItem = new MainNavigationCommand(new CommandViewModel(Language.___Music, new CommandBase(p => ShowMusicView()), GetMediaIcon(MediaType.Music)), MainNavigationGroup.Media, 60);
                IMainNavigationItemViewModel picturesNavigationItem = new MainNavigationCommand(new CommandViewModel(Language.___Pictures, new CommandBase(p => ShowPicturesView()), GetMediaIcon(MediaType.Picture)), MainNavigationGroup.Media, 70);
                IMainNavigationItemViewModel videoNavigationItem = new MainNavigationCommand(new CommandViewModel(Language.___Videos, new CommandBase(p => ShowVideosView()), GetMediaIcon(MediaType.Video)), MainNavigationGroup.Media, 90);

                _navigationItemsList = new List<IMainNavigationItemViewModel>();
                _navigationItemsList.Add(musicNavigationItem);
                _navigationItemsList.Add(picturesNavigationItem);
                _navigationItemsList.Add(videoNavigationItem);
            }

            foreach (IMainNavigationItemViewModel item in _navigationItemsList)
            {
                if (!_mainWindowViewModel.MainNavigationItems.Contains(item))
                {
                    _mainWindowViewModel.AddNavigationItem(item);
                }
            }
        }

        /// <summary>
        /// Removes only items currently present in the main window. A call before
        /// AddNavigationItems has ever run does nothing, because the list is still null.
        /// </summary>
        private void RemoveNavigationItems()
        {
            if (_navigationItemsList != null)
            {
                bool removedAnyItem = false;

                foreach (IMainNavigationItemViewModel item in _navigationItemsList)
                {
                    if (_mainWindowViewModel.MainNavigationItems.Contains(item))
                    {
                        _mainWindowViewModel.RemoveNavigationItem(item);
                        removedAnyItem = true;
                    }
                }

                // The summary screen is shown only when something was actually removed, so
                // repeated hide calls leave the current screen unchanged.
                if (removedAnyItem)
                {
                    _mainWindowViewModel.ShowSummaryScreen();
                }
            }
        }

        /// <summary>
        /// This method is used by the HostShell to request each module to initialize itself.
        /// When it is called all modules with which the module has a ModuleDependency have already been initialized.
        /// </summary>
        public override void InitializeApplication()
        {

            // Localized strings handed to the music sync API when Startup is called below.
            var resourcesInfo = new LocalizedStrings(
                Language.___AutofillTrack,
                Language.___Unknown,
                Language.___Compilations,
                Language.___ThirdPartyPlaylistName,
                Language.___DeviceSelectedPlaylistName,
                Language.___Unavailable,
                Language.___AllMusic,
                Language.___VariousArtists);

            // Registers handlers with shared composite commands so the shell can trigger restoring
            // defaults and forgetting a device.
            InternalCommands.ResetToDefaultSettings.RegisterCommand(new RestoreDefaultsCommand());
            InternalCommands.ForgetDeviceCommand.RegisterCommand(new ForgetDeviceCommand());
            BBMusicSyncAPI instance = new BBMusicSyncAPI(Resolver);
            // Subscribed before Startup is called so the completion notification cannot be missed;
            // the handler uses _mediaOptionsController, which is therefore also created before
            // Startup.
            instance.StartupCompleted += OnBootstrapperStartupCompleted;
            _encryptionHelper = new EncryptionHelper(instance);
            WifiMediaOptionsViewModel = new WifiMediaOptionsViewModel();
            MediaOptionsViewModel = new MediaOptionsViewModel();
            _mediaOptionsController = new MediaOptionsController(MediaOptionsViewModel, WifiMediaOptionsViewModel);
            instance.Startup(Resolver, resourcesInfo);
            // The music, picture and video view models are created only after Startup has been
            // called on the API.
            MusicViewModel = new MusicViewModel();
            WmpListener.DataContext = MusicViewModel;
            PictureViewModel = new PictureViewModel();
            VideoViewModel = new VideoViewModel();
            MultiProgressViewModel = new ProgressViewModel<MultiServiceProgressController>();
            // All six menu elements found in LoadApplicationResources share this one MenuViewModel
            // as DataContext, while WmpListener gets MusicViewModel instead.
            MenuViewModel = new MediaMenusViewModel();
            AlbumArtImportMenu.DataContext = MenuViewModel;
            SyncMediaMenu.DataContext = MenuViewModel;
            WifiEnableMenu.DataContext = MenuViewModel;
            WifiHelpMenu.DataContext = MenuViewModel;
            MediaSharingMenu.DataContext = MenuViewModel;
            MediaOptionsMenu.DataContext = MenuViewModel;
            // WirelessServiceViewModel is created in LoadApplicationResources during construction,
            // so this assertion relies on the constructor having run first; the view model is then
            // bound to the API's MusicService.
            Validate.AssertNotNull(WirelessServiceViewModel);
            WirelessServiceViewModel.Initialize(instance.GetService<MusicService>());
            // Subscribing last means policy, device, options and exit notifications arrive only
            // after all view models and the options controller exist.
            SubscribeToEvents();
        }

        /// <summary>
        /// Runs once: it detaches itself from StartupCompleted before initializing the options
        /// controller. The sender is expected to be the API instance that raised the event.
        /// </summary>
        private void OnBootstrapperStartupCompleted(object sender, EventArgs args)
        {
            IBBMusicSyncAPI api = sender as IBBMusicSyncAPI;
            api.StartupCompleted -= OnBootstrapperStartupCompleted;
            _mediaOptionsController.Initialize();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Set by the constructor to the instance being built; the static Resolver and Events
        /// members go through it.
        /// </summary>
        internal static MediaSyncApplication Application { get; private set; }

        /// <summary>
        /// Returns the override container when one has been set, otherwise the current instance's
        /// UnityContainer, and null while no instance has been constructed.
        /// </summary>
        internal static IUnityContainer Resolver
        {
            get
            {
                if (__unityContainer != null)
                {
                    return __unityContainer;
                }

                if (Application == null)
                {
                    return null;
                }

                return Application.UnityContainer;
            }

            set
            {
                __unityContainer = value;
            }
        }

        /// <summary>
        /// Resolves the event aggregator from the container on every access and yields null while
        /// Resolver is null, so constructor-time callers depend on Application already being set.
        /// </summary>
        internal static IEventAggregator Events
        {
            get
            {
                if (Resolver == null)
                {
                    return null;
                }

                return Resolver.Resolve<IEventAggregator>();
            }
        }

        /// <summary>
        /// Gets or sets the media options view model.
        /// </summary>
        /// <value>The media options view model.</value>
        internal MediaOptionsViewModel MediaOptionsViewModel { get; set; }

        /// <summary>
        /// Gets or sets the wifi Media Options view model.
        /// </summary>
        /// <value>The wifi media options view model.</value>
        internal WifiMediaOptionsViewModel WifiMediaOptionsViewModel { get; set; }

        /// <summary>
        /// Gets the music view model.
        /// </summary>
        /// <value>The music view model.</value>
        internal MusicViewModel MusicViewModel { get; private set; }

        /// <summary>
        /// Gets the picture view model.
        /// </summary>
        /// <value>The picture view model.</value>
        internal PictureViewModel PictureViewModel { get; private set; }

        /// <summary>
        /// Gets the video view model.
        /// </summary>
        /// <value>The video view model.</value>
        internal VideoViewModel VideoViewModel { get; private set; }

        /// <summary>
        /// Gets the wireless sync menu view model.
        /// </summary>
        /// <value>The wireless sync menu view model.</value>
        internal MediaMenusViewModel MenuViewModel { get; private set; }

        /// <summary>
        /// Gets the multi progress view model.
        /// </summary>
        /// <value>The multi progress view model.</value>
        internal ProgressViewModel<MultiServiceProgressController> MultiProgressViewModel { get; private set; }

        /// <summary>
        /// Gets the wireless server view model object.
        /// </summary>
        /// <value>The wireless server view model object.</value>
        internal WirelessServerViewModel WirelessServiceViewModel { get; private set; }

        /// <summary>
        /// Gets or sets the import album art menu.
        /// </summary>
        /// <value>The import album art menu.</value>
        private FrameworkElement AlbumArtImportMenu { get; set; }

        /// <summary>
        /// Gets or sets the wifi enable menu.
        /// </summary>
        /// <value>The wifi enable menu.</value>
        private FrameworkElement WifiEnableMenu { get; set; }

        /// <summary>
        /// Gets or sets the media sharing menu.
        /// </summary>
        /// <value>The media sharing menu.</value>
        private FrameworkElement MediaSharingMenu { get; set; }

        /// <summary>
        /// Gets or sets the media options menu.
        /// </summary>
        /// <value>The media options menu.</value>
        private FrameworkElement MediaOptionsMenu { get; set; }

        /// <summary>
        /// Gets or sets the wifi help menu.
        /// </summary>
        /// <value>The wifi help menu.</value>
        private FrameworkElement WifiHelpMenu { get; set; }

        /// <summary>
        /// Gets or sets the sync media menu.
        /// </summary>
        /// <value>The sync media menu.</value>
        private FrameworkElement SyncMediaMenu { get; set; }

        /// <summary>
        /// Gets or sets the wmp listener.
        /// </summary>
        /// <value>The wmp listener.</value>
        private FrameworkElement WmpListener { get; set; }

        #endregion

        #region Private Methods

        /// <summary>
        /// Loads the application resources.
        /// </summary>
        private void LoadApplicationResources()
        {
            //Load the Resources
            ResourceDictionary appResources = new ResourceDictionary();
            // The three dictionaries are merged into the WPF application's resources, so the keyed
            // lookups below search every merged dictionary.
            appResources.Source = new Uri("pack://application:,,,/CalneVio.Media;Component/ApplicationResources.xaml");
            System.Windows.Application.Current.Resources.MergedDictionaries.Add(appResources);

            ResourceDictionary wirelessSyncResources = new ResourceDictionary();
            wirelessSyncResources.Source = new Uri("pack://application:,,,/CalneVio.Media;Component/Resources/WirelessSync.xaml");
            System.Windows.Application.Current.Resources.MergedDictionaries.Add(wirelessSyncResources);

            // Loading WirelessServer Modeule.
            WirelessServiceViewModel = new WirelessServerViewModel();

            // The wifi access button is optional: when the key is missing or its value is not a
            // FrameworkElement, no button is added to the WirelessSync region.
            _enableWifiButton = System.Windows.Application.Current.Resources["WirelessSyncAccessButton"] as FrameworkElement;
            if (_enableWifiButton != null)
            {
                _enableWifiButton.DataContext = WirelessServiceViewModel;
                this.RegionManager.Regions["WirelessSync"].Add(_enableWifiButton);
            }

            ResourceDictionary mediaMenuResources = new ResourceDictionary();
            mediaMenuResources.Source = new Uri("pack://application:,,,/CalneVio.Media;Component/Resources/MediaMenus.xaml");
            System.Windows.Application.Current.Resources.MergedDictionaries.Add(mediaMenuResources);

            // These six menu elements come from the merged application resources, while
            // WmpListener is read straight from the menu dictionary. A missing key or a
            // non-element value leaves the property null.
            this.AlbumArtImportMenu = System.Windows.Application.Current.Resources["ImportITunesAlbumArt"] as FrameworkElement;
            this.WifiEnableMenu = System.Windows.Application.Current.Resources["RemoteMediaServer"] as FrameworkElement;
            this.WifiHelpMenu = System.Windows.Application.Current.Resources["WifiHelp"] as FrameworkElement;
            this.SyncMediaMenu = System.Windows.Application.Current.Resources["Media"] as FrameworkElement;
            this.MediaSharingMenu = System.Windows.Application.Current.Resources["MediaSharingOptions"] as FrameworkElement;
            this.MediaOptionsMenu = System.Windows.Application.Current.Resources["MediaOptions"] as FrameworkElement;
            this.WmpListener = mediaMenuResources["WmpListener"] as FrameworkElement;

        }

        /// <summary>
        /// Builds the element map once, keyed by each element's ToString text; Dictionary.Add
        /// throws if two elements give the same text, and all seven elements must be non-null at
        /// this point. Each call then adds only elements not already in their region, so the method
        /// can run repeatedly.
        /// </summary>
        private void AddMenuItems()
        {
            if (_menuItemList == null)
            {
                _menuItemList = new Dictionary<string, KeyValuePair<string, FrameworkElement>>();
                // Each value pairs a target region name with its element: four elements go to
                // MediaMenu, and SyncByType, HelpMenu and WmpListener take one each.
                _menuItemList.Add(this.AlbumArtImportMenu.ToString(), new KeyValuePair<string, FrameworkElement>("MediaMenu", this.AlbumArtImportMenu));
                _menuItemList.Add(this.WifiEnableMenu.ToString(), new KeyValuePair<string, FrameworkElement>("MediaMenu", this.WifiEnableMenu));
                _menuItemList.Add(this.MediaSharingMenu.ToString(), new KeyValuePair<string, FrameworkElement>("MediaMenu", this.MediaSharingMenu));
                _menuItemList.Add(this.MediaOptionsMenu.ToString(), new KeyValuePair<string, FrameworkElement>("MediaMenu", this.MediaOptionsMenu));
                _menuItemList.Add(this.SyncMediaMenu.ToString(), new KeyValuePair<string, FrameworkElement>("SyncByType", this.SyncMediaMenu));
                _menuItemList.Add(this.WifiHelpMenu.ToString(), new KeyValuePair<string, FrameworkElement>("HelpMenu", this.WifiHelpMenu));
                _menuItemList.Add(this.WmpListener.ToString(), new KeyValuePair<string, FrameworkElement>("WmpListener", this.WmpListener));
            }

            foreach (KeyValuePair<string, KeyValuePair<string, FrameworkElement>> item in _menuItemList)
            {
                if (!RegionManager.Regions[item.Value.Key].Views.Contains(item.Value.Value))
                {
                    // The help menu item is placed at a fixed position.
                    if (item.Value.Key == "HelpMenu")
                    {
                        // The value 12 is passed to Add here, while every other element goes
                        // through RegionExtensions.Add below.
                        RegionManager.Regions[item.Value.Key].Add(item.Value.Value, 12);
                    }
                    else
                    {
                        RegionExtensions.Add(RegionManager.Regions[item.Value.Key], item.Value.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors AddMenuItems by removing each mapped element from its region only if it is
        /// present; it does nothing before the map has been built.
        /// </summary>
        private void RemoveMenuItems()
        {
            if (_menuItemList != null)
            {
                foreach (KeyValuePair<string, KeyValuePair<string, FrameworkElement>> item in _menuItemList)
                {
                    if (RegionManager.Regions[item.Value.Key].Views.Contains(item.Value.Value))
                    {
                        RegionManager.Regions[item.Value.Key].Remove(item.Value.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Looks the region name up as a key in the given dictionary. When that yields a
        /// FrameworkElement, its DataContext is set to the view model; otherwise null is returned.
        /// </summary>
        private FrameworkElement GetRegionContent(ResourceDictionary dictionary, string region, object viewModel)
        {
            FrameworkElement content = dictionary[region] as FrameworkElement;
            if (content != null)
            {
                content.DataContext = viewModel;
            }

            return content;
        }

        /// <summary>
        /// Shows the music view.
        /// </summary>
        private void ShowMusicView()
        {
            // ShowMusicView, ShowPicturesView and ShowVideosView follow the same sequence. Each
            // may force the discovery screen, then re-reads ShowDiscoveryScreen to choose between
            // the feature view model and its discovery screen as main content, then warns if media
            // is encrypted.
            ForceDiscoveryScreenIfRequired(this.MusicViewModel);
            // The main window view model is resolved from the container here rather than taken
            // from _mainWindowViewModel.
            MainWindowViewModel mainWindowViewModel = base.UnityContainer.Resolve<MainWindowViewModel>();
            mainWindowViewModel.Content = MusicViewModel.DiscoveryScreenViewModel.ShowDiscoveryScreen == false ? (ViewModelBase)MusicViewModel : MusicViewModel.DiscoveryScreenViewModel;

            this._encryptionHelper.WarnIfMediaEncrypted();
        }

        /// <summary>
        /// Shows the pictures view.
        /// </summary>
        private void ShowPicturesView()
        {
            // Same steps as ShowMusicView, applied to PictureViewModel.
            ForceDiscoveryScreenIfRequired(this.PictureViewModel);
            MainWindowViewModel mainWindowViewModel = base.UnityContainer.Resolve<MainWindowViewModel>();
            mainWindowViewModel.Content = PictureViewModel.DiscoveryScreenViewModel.ShowDiscoveryScreen == false ? (ViewModelBase)PictureViewModel : PictureViewModel.DiscoveryScreenViewModel;

            this._encryptionHelper.WarnIfMediaEncrypted();
        }

        /// <summary>
        /// Shows the videos view.
        /// </summary>
        private void ShowVideosView()
        {
            // Same steps as ShowMusicView, applied to VideoViewModel.
            ForceDiscoveryScreenIfRequired(this.VideoViewModel);
            MainWindowViewModel mainWindowViewModel = base.UnityContainer.Resolve<MainWindowViewModel>();
            mainWindowViewModel.Content = VideoViewModel.DiscoveryScreenViewModel.ShowDiscoveryScreen == false ? (ViewModelBase)VideoViewModel : VideoViewModel.DiscoveryScreenViewModel;

            this._encryptionHelper.WarnIfMediaEncrypted();
        }

        /// <summary>
        /// Acts only while the discovery screen is not already shown and the controller is a
        /// MediaDiscoveryScreenController. A disabled sync service forces the screen and returns
        /// early; otherwise a disabled import service forces it. A null service is skipped rather
        /// than treated as disabled.
        /// </summary>
        private static void ForceDiscoveryScreenIfRequired(MediaFeatureViewModel viewModel)
        {
            Validate.AssertNotNull(viewModel);
            Validate.AssertNotNull(viewModel.DiscoveryScreenViewModel);

            if (!viewModel.DiscoveryScreenViewModel.ShowDiscoveryScreen)
            {
                MediaDiscoveryScreenController controller = viewModel.DiscoveryScreenViewModel.Controller as MediaDiscoveryScreenController;

                if (controller == null)
                {
                    return;
                }

                // Example: a SyncService with IsEnabled false forces the screen, and the import
                // service is then never checked.
                if (controller.SyncService != null && !controller.SyncService.IsEnabled)
                {
                    viewModel.DiscoveryScreenViewModel.ForceDiscoveryScreenForCurrentSession();
                    return;
                }

                if (controller.ImportService != null && !controller.ImportService.IsEnabled)
                {
                    viewModel.DiscoveryScreenViewModel.ForceDiscoveryScreenForCurrentSession();
                }
            }
        }

        /// <summary>
        /// Gets the media icon.
        /// </summary>
        /// <param name="mediaType">The media type.</param>
        private string GetMediaIcon(MediaType mediaType)
        {
            // Starts as null, so any media type not matched by the switch returns null.
            string icon = null;

            // Maps each listed media type to a component-relative pack path in this assembly; only
            // Music, Picture and Video are requested within this class.
            switch (mediaType)
            {
                case MediaType.Music:
                    icon = "/CalneVio.Media;Component/Resources/Music.png";
                    break;

                case MediaType.Picture:
                    icon = "/CalneVio.Media;Component/Resources/Picture.png";
                    break;

                case MediaType.Video:
                    icon = "/CalneVio.Media;Component/Resources/Video.png";
                    break;
                case MediaType.Podcast:
                    icon = "/CalneVio.Media;Component/Resources/Podcast.png";
                    break;
                case MediaType.Options:
                    icon = "/CalneVio.Media;Component/Resources/Options-icon.png";
                    break;
            }

            return icon;
        }

        /// <summary>
        /// Handles the Desktop options enlistment.
        /// </summary>
        /// <param name="optionSource">Source of the option.</param>
        private void HandleOptionsEnlistment(List<PropertySheetViewModel> optionSource)
        {
            // Sheets are offered only while the policy flag allows media sync; the device flag is
            // not consulted here. The wifi sheet is added only when IsRemoteMediaSupported is
            // true.
            if (_isMediaSyncVisiblePolicy)
            {
                optionSource.Add(new PropertySheetViewModel(Language.___Media, MediaOptionsViewModel, PropertySheetId.MediaSyncId));

                if (WifiMediaOptionsViewModel.IsRemoteMediaSupported)
                {
                    optionSource.Add(new PropertySheetViewModel(Language.___WiFiMusicSyncTitle, WifiMediaOptionsViewModel, PropertySheetId.WifiMusicSyncId));
                }
            }
        }

        /// <summary>
        /// Handle the event when the user's device is updated.
        /// </summary>
        /// <param name="changedDevice"></param>
        private void HandleCurrentDeviceChanged(IDevice changedDevice)
        {
            var device = changedDevice;

            // IR devices should hide the media sync UI
            lock (_modelEnableStateChangeLock)
            {
                // A null device counts as supporting media sync, and only a device with
                // IsImageReloadOnlyPeripheral true clears the flag. The flag is written under the
                // lock on the calling thread, while the navigation and menu changes are queued to
                // the dispatcher.
                _isMediaSyncVisibleDevice = !(device != null && device.IsImageReloadOnlyPeripheral);
            }

            if (!_isMediaSyncVisibleDevice)
            {
                Torrora.Application.Logging.LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_DEFAULT_LEVEL, "Device only supports debricking. Hiding Media Sync Features.");
                // BeginInvoke queues the work to run later on the UI thread, and the lambda takes
                // the same lock as EnableModel so the two cannot interleave.
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    lock (_modelEnableStateChangeLock)
                    {
                        RemoveNavigationItems();
                        RemoveMenuItems();
                    }
                }));
            }
            else
            {
                Torrora.Application.Logging.LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_UBER_DEBUG, "Showing Media Sync Features.");
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    lock (_modelEnableStateChangeLock)
                    {
                        // Showing also requires the policy flag, read when the queued work runs;
                        // unlike EnableModel, this path neither writes the registry nor publishes
                        // MediaSyncPolicyChangedEvent.
                        if (_isMediaSyncVisiblePolicy)
                        {
                            AddNavigationItems();
                            AddMenuItems();
                        }
                    }
                }));
            }
        }

        /// <summary>
        /// Handle when the policy is changed.
        /// </summary>
        /// <param name="arg"></param>
        private void PolicyChangedHandler(object arg)
        {
            // An argument that is null or not a PolicySet, or a policy with no
            // MediaSync_Visibility value, leaves the flag at true, so media sync is shown.
            CalneVio.Common.Policy.PolicySet policies = arg as CalneVio.Common.Policy.PolicySet;
            // Set the visibility based on policy.
            this._isMediaSyncVisiblePolicy = true;
            if (policies != null)
            {
                // Hide the Media Sync feature if policy disabled.
                bool? visibility = policies.GetBoolValue(CalneVio.Common.Policy.PolicyItem.MediaSync_Visibility);
                if (visibility != null)
                {
                    this._isMediaSyncVisiblePolicy = !(bool)visibility;
                }
            }
            //Perform UI updates on Dispatcher thread.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // The lambda reads the field when it runs, not when it is queued, so if several
                // policy changes arrive first, each queued call applies the latest value.
                EnableModel(_isMediaSyncVisiblePolicy);
            }));
        }

        /// <summary>
        /// On application exit.
        /// </summary>
        /// <param name="result">if set to <c>true</c> [result].</param>
        private void OnApplicationExit(bool result)
        {
            // Cleanup happens only for a true argument; false leaves subscriptions, configuration
            // and view models untouched.
            if (result)
            {
                // Unsubscribing first means no further policy, device, options or exit
                // notifications reach this instance while the objects below are torn down.
                UnSubscribeFromEvents();

                // Configuration is saved through the container before any view model is disposed.
                SimpleConfiguration.SaveConfiguration(Resolver);

                this.AlbumArtImportMenu.DataContext = null;
                this.SyncMediaMenu.DataContext = null;
                this.WifiEnableMenu.DataContext = null;
                this.WifiHelpMenu.DataContext = null;
                this.MediaSharingMenu.DataContext = null;

                this.MusicViewModel.Dispose();
                this.PictureViewModel.Dispose();
                this.VideoViewModel.Dispose();
                this.WirelessServiceViewModel.Dispose();
                this.MenuViewModel.Dispose();
                this._mediaOptionsController.Dispose();
                this.RegionManager.Regions["WirelessSync"].Remove(this._enableWifiButton);
                this._enableWifiButton.DataContext = null;
                // The API is resolved from the container here rather than taken from the local
                // instance created in InitializeApplication, and it is disposed last.
                IBBMusicSyncAPI api = Resolver.Resolve<IBBMusicSyncAPI>();
                api.Dispose();
            }

        }

        #region Event Subscriptions

        /// <summary>
        /// Each command is wrapped in a DelegateCommand, stored in a field and registered with its
        /// composite command; the device-change handler is subscribed on the event aggregator by
        /// method group.
        /// </summary>
        private void SubscribeToEvents()
        {
            _applicationExitCommand = new DelegateCommand<bool>(OnApplicationExit);
            InternalCommands.ApplicationExit.RegisterCommand(_applicationExitCommand);

            _deviceOptionsCommand = new DelegateCommand<List<PropertySheetViewModel>>(HandleOptionsEnlistment);
            InternalCommands.EnlistDeviceOptionsCommand.RegisterCommand(_deviceOptionsCommand);

            _policyChangedCommand = new DelegateCommand<PolicySet>(PolicyChangedHandler);
            PolicyCommands.PolicyChangedCommand.RegisterCommand(_policyChangedCommand);

            Events.GetEvent<CurrentDeviceChangeEvent>().Subscribe(HandleCurrentDeviceChanged);
        }

        /// <summary>
        /// Reverses SubscribeToEvents using the same command instances and handler; it is called
        /// only from OnApplicationExit.
        /// </summary>
        private void UnSubscribeFromEvents()
        {
            InternalCommands.ApplicationExit.UnregisterCommand(_applicationExitCommand);
            InternalCommands.EnlistDeviceOptionsCommand.UnregisterCommand(_deviceOptionsCommand);
            PolicyCommands.PolicyChangedCommand.UnregisterCommand(_policyChangedCommand);
            Events.GetEvent<CurrentDeviceChangeEvent>().Unsubscribe(HandleCurrentDeviceChanged);
        }

        #endregion

        #endregion
    }
}
