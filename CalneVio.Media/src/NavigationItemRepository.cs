/*
 * Builds and keeps one ApplicationLayoutViewModel per device PIN, plus PIN 0 for the entry whose
 * device view model has no device, and fills each layout's left, top-left, top-main and
 * application areas from four shared media feature view models (music, pictures, video,
 * documents). OnDeviceListUpdated, registered in Initialize, creates the layout, navigation
 * commands and operation tabs for each newly listed PIN and tears down nonzero PINs that are no
 * longer listed. SetApplicationContent then switches a device's layout to a media type when a tab,
 * navigation command or music-source change asks for it. SelectedDevicePin and the per-PIN
 * CurrentNavigationType are shared state that most methods read. _mainContentLock guards
 * MainContent and _deviceViewModelsLocker guards _deviceViewModels. Initialize must be called, or
 * device list updates are never received.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity;
using Torrora.Application.Logging;
using Torrora.Application.Utilities;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Utilities;
using CalneVio.Common;
using CalneVio.Common.Commands;
using CalneVio.Common.Constants;
using CalneVio.Common.Controllers;
using CalneVio.Common.Dialogs;
using CalneVio.Common.Resources;
using CalneVio.Common.ViewModel;
using CalneVio.Media.ViewModel;
using CalneVio.Media.ViewModel.Docs;
using CalneVio.Media.ViewModel.Music;
using CalneVio.Media.ViewModel.Pictures;
using CalneVio.Media.ViewModel.Settings;
using CalneVio.Media.ViewModel.Videos;
using Torrora.Media;
using Torrora.Media.Device;
using Torrora.Media.Source;
using Torrora.Media.Source.iTunes;
using Torrora.Media.Sync;

namespace CalneVio.Media
{
	/// <summary>
	/// Acts as the IMediaFeatureNotification sink through the two SetNotificationMessage overloads
	/// and ClearNotificationMessage, and owns every per-device media layout.
	/// </summary>
	public class NavigationItemRepository : DisposableBase, IMediaFeatureNotification
	{
		/// <summary>
		/// Holds, per PIN, the NavigationViewModel built in GetNavigationItems.
		/// SetApplicationContent, OnActiveMusicSourceChanged and SetSecondaryNavigationItems look
		/// items up here by PIN and by Order == (int)MediaType.
		/// </summary>
		private readonly MainNavigationCommandPool _mainNavigationCommandPool;
		/// <summary>
		/// Has entries only for nonzero PINs, created in InitializeMediaView. SetApplicationContent
		/// and OnDeviceListUpdated index it directly, so any nonzero PIN reaching them must have
		/// gone through InitializeMediaView first.
		/// </summary>
		private readonly Dictionary<uint, DeviceSettingsViewModel> _deviceSettingViewModels = new Dictionary<uint, DeviceSettingsViewModel>();
		private readonly ICommand _selectedDeviceChangedCommand;
		/// <summary>
		/// One device view model per PIN, added only when that PIN's layout is first created. Each
		/// entry with a device has OnDeviceFriendlyNameChanged hooked until the PIN is forgotten or
		/// this object is disposed.
		/// </summary>
		private readonly IDictionary<uint, IDeviceViewModel> _deviceViewModels = new Dictionary<uint, IDeviceViewModel>();
		private readonly IBBMusicSyncAPI _api;
		private readonly object _deviceViewModelsLocker = new object();
		/// <summary>
		/// Guards MainContent. OnDeviceListUpdated holds it for its whole run and takes
		/// _deviceViewModelsLocker inside it.
		/// </summary>
		private readonly object _mainContentLock = new object();
		/// <summary>
		/// Stays null until AddDesktopSettings runs, and OnNodeMemoryUpdated drops memory updates
		/// until then.
		/// </summary>
		private MemoryController _memoryController;

		/// <summary>
		/// The four feature view models are created before SubscribeToEvents, because that method
		/// hooks MusicViewModel.ActiveMusicSourceChanged. The sync API is resolved from
		/// MediaSyncApplication.Resolver rather than from the container passed in.
		/// </summary>
		public NavigationItemRepository(IUnityContainer resolver)
		{
			Resolver = resolver;
			CurrentNavigationType = new Dictionary<uint, MediaType>();
			_mainNavigationCommandPool = new MainNavigationCommandPool();
			MusicViewModel = new MusicViewModel();
			PictureViewModel = new PictureViewModel();
			VideoViewModel = new VideoViewModel();
			DocsViewModel = new DocsViewModel();
			MainContent = new Dictionary<uint, ApplicationLayoutViewModel>();
			// The delegate command is kept in a field because it is registered with the shared
			// SelectedDeviceChangedCommand. Selection changes raised anywhere through that command
			// therefore reach OnSelectedDeviceChanged.
			_selectedDeviceChangedCommand = new DelegateCommand<CalneVio.Services.Device.IDevice>(OnSelectedDeviceChanged);
			InternalCommands.SelectedDeviceChangedCommand.RegisterCommand(_selectedDeviceChangedCommand);
			_api = MediaSyncApplication.Resolver.Resolve<IBBMusicSyncAPI>();
			SubscribeToEvents();
		}

		public IUnityContainer Resolver { get; set; }

		#region Property

		// Note::  There is a DIFFERENT main content for EVERY device.  This MainContent 
		// Is used to hold all of those different main contents, indexed on device PIN.
		private IDictionary<uint, ApplicationLayoutViewModel> MainContent { get; set; }

		private DocsViewModel DocsViewModel { get; set; }

		private VideoViewModel VideoViewModel { get; set; }

		private PictureViewModel PictureViewModel { get; set; }

		private MusicViewModel MusicViewModel { get; set; }

		private DesktopLibrariesViewModel DesktopLibrariesViewModel  { get; set; }

		private MemoryViewModel MemoryViewModel  { get; set; }

		private DeviceMediaSettingsViewModel DeviceMediaSettingsViewModel { get; set; }

		private CopyDeviceMediaWizardViewModel CopyDeviceMediaWizardViewModel { get; set; }

		private DesktopLibrariesFirstLaunchViewModel DesktopLibrariesFirstLaunchViewModel { get; set; }

		// This is the LIST of current Navigation Types, indexed on Device PIN.        
		private Dictionary<uint, MediaType> CurrentNavigationType { get; set; }

		// This is the PIN of the currently active device.
		private uint SelectedDevicePin { get; set; }
		#endregion

		/// <summary>
		/// Converts the MediaSource to its MediaType and delegates. The MediaType overload shows
		/// the message globally, so devicePin does not affect where it appears.
		/// </summary>
		public void SetNotificationMessage(MediaSource mediaSource, uint devicePin, string message, string title)
		{
			SetNotificationMessage(MediaTypeHelper.ToMediaType(mediaSource), devicePin, message, title);
		}

		/// <summary>
		/// Looks up the layout through a copy of the PIN, so a fallback to PIN 0 inside
		/// GetContentForDevice does not change the PIN handed to the controller. The cast relies on
		/// InitializeMediaView having set a TopMainContentViewModel as the top-main content.
		/// </summary>
		public void ClearNotificationMessage(MediaSource mediaSource, uint devicePin, string message)
		{
			var actualDevicePin = devicePin;
			var navigationContent = GetContentForDevice(ref actualDevicePin);
			var toolbarContentViewModel = navigationContent.TopMainContent as TopMainContentViewModel;
			toolbarContentViewModel.Controller.ClearNotificationMessage(devicePin, MediaTypeHelper.ToMediaType(mediaSource), message);
		}

		/// <summary>
		/// The layout is rebuilt only when the selected device is currently showing Music. The
		/// Music item's secondary pane is replaced in every case, so its collections match the new
		/// source.
		/// </summary>
		private void OnActiveMusicSourceChanged(object sender, EventArgs e)
		{
			// This reads the navigation type of SelectedDevicePin and lays out for the same pin.
			MediaType selectedNavigationType;
			if(CurrentNavigationType.TryGetValue(SelectedDevicePin, out selectedNavigationType) && selectedNavigationType == MediaType.Music)
			{
				SetFeatureApplicationLayout(MusicViewModel, selectedNavigationType, SelectedDevicePin);				
			}

			// First finds the Music item because GetNavigationItems gives it Order ==
			// (int)MediaType.Music. This lookup needs SelectedDevicePin to have commands
			// registered in the pool.
			_mainNavigationCommandPool.NavigationItems[SelectedDevicePin].NavigationContent.MainNavigationItems.First(
				i => i.Order == (int)MediaType.Music).SecondaryNavigationPane = MusicViewModel.GetCollectionsViewModel(SelectedDevicePin);
		}

		/// <summary>
		/// Resolves the embedded-view service on each call and raises an info box with a single OK
		/// button and a callback that does nothing. The title is used both as the constructor
		/// argument and as HeaderText, and devicePin is not used.
		/// </summary>
		public void SetNotificationMessage(MediaType mediaType, uint devicePin, string message, string title)
		{
			var modalViewer = Resolver.Resolve<IDesktopEmbeddedViewService>();
			var messageBoxViewModel = new MessageBoxViewModel(MessageBoxType.Info, MessageBoxButton.OK, (sender, result) => { }, title) { HeaderText = title, MessageText = message };
			modalViewer.RaiseGlobalDesktopEmbeddedView(messageBoxViewModel);
		}

		/// <summary>
		/// After disposal, selection changes are ignored. Otherwise only the PIN is recorded and no
		/// layout is redrawn here; a null device maps to PIN 0.
		/// </summary>
		private void OnSelectedDeviceChanged(CalneVio.Services.Device.IDevice device)
		{
			if(IsDisposed)
			{
				return;
			}

			var devicePin = GetDevicePin(device);
			SelectedDevicePin = devicePin;
		}

		private uint GetDevicePin(CalneVio.Services.Device.IDevice device)
		{
			return device != null ? device.PIN : 0;
		}

		/// <summary>
		/// Returns an empty string when no device view model is registered for the PIN. The lookup
		/// runs under _deviceViewModelsLocker.
		/// </summary>
		private string GetDeviceName(uint devicePin)
		{
			lock(_deviceViewModelsLocker)
			{
				IDeviceViewModel deviceViewModel;
				if(_deviceViewModels.TryGetValue(devicePin, out deviceViewModel))
				{
					return deviceViewModel.DeviceName;
				}
			}

			return string.Empty;
		}

		/// <summary>
		/// Returns without change for Home or any other type with no feature view model, and when
		/// the feature has no content for this PIN. Content that exists must implement
		/// IToolbarContentProvider, and it becomes the toolbar of the device's top-main area.
		/// </summary>
		private void SetToolbar(uint devicePin, MediaType mediaType)
		{
			var nodeViewModel = GetNodeFeatureViewModel(mediaType);
			if(nodeViewModel == null)
			{
				return;
			}

			var content = nodeViewModel.GetContentViewModel(devicePin);
			if(content == null)
			{
				return;
			}

			var toolbarContent = content as IToolbarContentProvider;
			Validate.AssertNotNull(toolbarContent);

			// The lookup uses a copy of the PIN, so a fallback to PIN 0 leaves devicePin unchanged
			// for the caller.
			var actualDevicePin = devicePin;
			var navigationContent = GetContentForDevice(ref actualDevicePin);

			var toolbarContentViewModel = navigationContent.TopMainContent as TopMainContentViewModel;
			toolbarContentViewModel.ToolBar = toolbarContent;
		}

		private void ShowCurrentView()
		{
			ShowCurrentView(SelectedDevicePin);
		}

		/// <summary>
		/// Redraws the PIN's layout for its stored navigation type. The indexer throws
		/// KeyNotFoundException for a PIN that was never given a type, Home leaves the layout as it
		/// is, and any other enum value throws.
		/// </summary>
		private void ShowCurrentView(uint devicePin)
		{
			switch(CurrentNavigationType[devicePin])
			{
				case MediaType.Music:
					SetApplicationContent(devicePin, MediaType.Music, MusicViewModel);
					break;
				case MediaType.Picture:
					SetApplicationContent(devicePin, MediaType.Picture, PictureViewModel);
					break;
				case MediaType.Video:
					SetApplicationContent(devicePin, MediaType.Video, VideoViewModel);
					break;
				case MediaType.Document:
					SetApplicationContent(devicePin, MediaType.Document, DocsViewModel);
					break;
				case MediaType.Home:
					// No action needed
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Creates the settings view model first so it can be attached to the navigation built
		/// below. GetContentForDevice takes devicePin by ref, so if no layout exists the remaining
		/// steps run for PIN 0. OnDeviceListUpdated stores MainContent[pin] before calling this,
		/// which keeps the real PIN.
		/// </summary>
		private void InitializeMediaView(uint devicePin)
		{
			if (devicePin != 0)
			{
                _deviceSettingViewModels[devicePin] = new DeviceSettingsViewModel(devicePin);					
			}

			var navigationContent = GetContentForDevice(ref devicePin);

			var deviceMediaContent = GetNavigationItems(devicePin);
			if (devicePin != 0)
			{
                deviceMediaContent.SettingContent = _deviceSettingViewModels[devicePin];
			}

			navigationContent.SetLeftContent(deviceMediaContent);

			// The top-main and top-left areas share the same NavigationContent object as the left
			// pane, so a selection made in one shows in the others.
			var mainContent = new TopMainContentViewModel{ NavigationContent = deviceMediaContent.NavigationContent};
			navigationContent.SetTopMainContent(mainContent);

			var leftContent = new TopLeftContentViewModel { MainNavigationContent = deviceMediaContent.NavigationContent, DeviceName = GetDeviceName(devicePin).ToUpperInvariant() };
			navigationContent.SetTopLeftContent(leftContent);
		}

		/// <summary>
		/// Switches devicePin's layout to newNavigationType. The layout is rebuilt only when the
		/// type changed, when the device's layout is not the wireframe content currently in the
		/// main window, or when devicePin is not the selected device. For example, with PIN 5
		/// selected, on screen and already on Music, clicking Music again only resets the
		/// highlighted item. CurrentNavigationType[devicePin] must already exist;
		/// OnDeviceListUpdated seeds it with Home.
		/// </summary>
		private void SetApplicationContent(uint devicePin, MediaType newNavigationType, NodeFeatureViewModel featureViewModel)
		{
			var wireframeContent = Resolver.Resolve<MainWindowViewModel>().ApplicationWireframeContent;
			// Passing devicePin by ref means an unknown PIN turns into 0 here, and
			// SelectedDevicePin is reset to 0 too. Everything below then works on the PIN 0
			// layout.
			var content = GetContentForDevice(ref devicePin);
			var isDirty = !content.Equals(wireframeContent);
			var wasWasNavigationTypeChanged = !(CurrentNavigationType[devicePin] == newNavigationType);
			var wasSelectedDeviceChanged = !(SelectedDevicePin == devicePin);
			CurrentNavigationType[devicePin] = newNavigationType;

			// The highlight is set on the selected device's navigation, while the settings content
			// goes to devicePin's navigation item.
			var contentNavigationViewModel = _mainNavigationCommandPool.NavigationItems[SelectedDevicePin].NavigationContent;
			var mainNavigationViewModel = _mainNavigationCommandPool.NavigationItems[devicePin];
            if (devicePin != 0)
            {
                mainNavigationViewModel.SettingContent = _deviceSettingViewModels[devicePin].GetLibraryContent(newNavigationType);					
            }

			var mainNavSequence = (int)newNavigationType;
            var selectedItemViewModel = mainNavigationViewModel.NavigationContent.MainNavigationItems.FirstOrDefault(nvm => nvm.Order == mainNavSequence);
			// Clearing to null first makes the next assignment a change from null, even when the
			// same item was already current.
			contentNavigationViewModel.CurrentNavigationItem = null;
			contentNavigationViewModel.CurrentNavigationItem = selectedItemViewModel;

			if (wasWasNavigationTypeChanged || isDirty || wasSelectedDeviceChanged)
			{
				SetFeatureApplicationLayout(featureViewModel, newNavigationType, devicePin);

				var leftContent = GetTopLeftContentViewModel(devicePin);
				// Home has no case here, so a switch to Home keeps the previous page title and
				// image.
				switch (newNavigationType)
				{
					case MediaType.Music:
						leftContent.PageTitle = Language.___Music;
						leftContent.ImageSource = new Uri("pack://application:,,,/CalneVio.Media;Component/Resources/noContent_music_61x61.png");
						break;
					case MediaType.Video:
						leftContent.PageTitle = Language.___Videos;
						leftContent.ImageSource = new Uri("pack://application:,,,/CalneVio.Media;Component/Resources/noContent_video_61x61.png");
						break;
					case MediaType.Document:
						leftContent.PageTitle = Language.___Documents;
						leftContent.ImageSource = new Uri("pack://application:,,,/CalneVio.Media;Component/Resources/noContent_document_61x61.png");
						break;
					case MediaType.Picture:
						leftContent.PageTitle = Language.___Pictures;
						leftContent.ImageSource = new Uri("pack://application:,,,/CalneVio.Media;Component/Resources/noContent_pictures_61x61.png");
						break;
				}				
			}
		}

		/// <summary>
		/// Returns the layout for devicePin. For an unknown PIN it sets both the ref argument and
		/// SelectedDevicePin to 0 and returns the PIN 0 layout, and it throws KeyNotFoundException
		/// if PIN 0 has no layout either. Callers that must keep their PIN pass a copy.
		/// </summary>
		private ApplicationLayoutViewModel GetContentForDevice(ref uint devicePin)
		{
			lock(_mainContentLock)
			{
				ApplicationLayoutViewModel deviceContent;
				if(!MainContent.TryGetValue(devicePin, out deviceContent))
				{
					// If we don't have a target for this device, we must have lost it somehow, so revert to Device Management
					devicePin = SelectedDevicePin = 0;
					return MainContent[SelectedDevicePin];
				}
				return deviceContent;
			}
		}

		/// <summary>
		/// Uses a copy of the PIN so the caller's value survives a fallback. The result is null if
		/// the top-left content is of another type.
		/// </summary>
		private TopLeftContentViewModel GetTopLeftContentViewModel(uint devicePin)
		{
			var actualDevicePin = devicePin;
			var wireframeContent = GetContentForDevice(ref actualDevicePin);
			return wireframeContent.TopLeftContent as TopLeftContentViewModel;
		}

		/// <summary>
		/// Same lookup as above for the top-main area. Dispose uses this to reach each toolbar view
		/// model.
		/// </summary>
		private TopMainContentViewModel GetTopMainContentViewModel(uint devicePin)
		{
			var actualDevicePin = devicePin;
			var wireframeContent = GetContentForDevice(ref actualDevicePin);
			return wireframeContent.TopMainContent as TopMainContentViewModel;
		}

		/// <summary>
		/// Home clears the current navigation selection; every other type puts the feature's
		/// per-device content into the application area.
		/// </summary>
		private void SetFeatureApplicationLayout(NodeFeatureViewModel featureViewModel, MediaType navigationType, uint devicePin)
		{
			switch (navigationType)
			{
				case MediaType.Home:
					SetHomeApplicationLayout(devicePin);
					break;
				default:
					SetMediaFeatureApplicationLayout(featureViewModel, navigationType, devicePin);
					break;
			}
		}

		/// <summary>
		/// Clears the current item on both the top-left navigation content and the left
		/// NavigationViewModel, so no media entry stays highlighted on Home.
		/// </summary>
		private void SetHomeApplicationLayout(uint devicePin)
		{
			var leftContent = GetTopLeftContentViewModel(devicePin);
			leftContent.NavigationContent.CurrentNavigationItem = null;
			var deviceContent = GetContentForDevice(ref devicePin);

			var navigationViewModel = deviceContent.LeftContent as NavigationViewModel;
			navigationViewModel.NavigationContent.CurrentNavigationItem = null;
		}

		/// <summary>
		/// The toolbar is set before the application content, both for the PIN that
		/// GetContentForDevice leaves in devicePin. A null layout is only logged.
		/// </summary>
		private void SetMediaFeatureApplicationLayout(NodeFeatureViewModel featureViewModel, MediaType navigationType, uint devicePin)
		{
			// Setup the device's ApplicationLayoutViewModel for the set of media.
			var deviceContent = GetContentForDevice(ref devicePin);
			if (deviceContent != null)
			{
				var applicationContent = featureViewModel.GetContentViewModel(devicePin);
				SetToolbar(devicePin, navigationType);
				deviceContent.SetApplicationContent(applicationContent);
			}
			else
			{
				LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_GENERALERR, string.Format("deviceContent is null for {0} pin: {1}.  This should not occur.", navigationType, devicePin));
			}
		}

		private void InitializeFeatureViewModels()
		{
			MusicViewModel.Initialize();
			PictureViewModel.Initialize();
			VideoViewModel.Initialize();
			DocsViewModel.Initialize();
		}

		/// <summary>
		/// deviceOrdinal is the device's 1-based position in the list passed to
		/// OnDeviceListUpdated. Both content and collections view models are created for the PIN.
		/// </summary>
		private static void InitializeDeviceViewModels(uint devicePin, NodeFeatureViewModel viewModel, int deviceOrdinal)
		{
			viewModel.CreateContentViewModel(devicePin, deviceOrdinal);
			viewModel.CreateCollectionsViewModel(devicePin);
		}

		/// <summary>
		/// Mirrors InitializeDeviceViewModels, removing both the content and the collections view
		/// model for the PIN.
		/// </summary>
		private static void RemoveDeviceViewModels(uint devicePin, NodeFeatureViewModel viewModel)
		{
			viewModel.RemoveContentViewModel(devicePin);
			viewModel.RemoveCollectionsViewModel(devicePin);
		}

		/// <summary>
		/// Returns normal, highlighted and selected icons, in that order, from application
		/// resources. An unlisted type gives an empty list, and a missing or non-BitmapImage
		/// resource gives a null entry.
		/// </summary>
		private static List<BitmapImage> GetMediaIcons(MediaType mediaType)
		{
			var icons = new List<BitmapImage>();

			switch (mediaType)
			{
				case MediaType.Music:
					icons.Add(System.Windows.Application.Current.Resources["MusicFeatureIcon"] as BitmapImage);
					icons.Add(System.Windows.Application.Current.Resources["MusicFeatureIconHighlighted"] as BitmapImage);
					icons.Add(System.Windows.Application.Current.Resources["MusicFeatureIconSelected"] as BitmapImage);
					break;
				case MediaType.Picture:
					icons.Add(System.Windows.Application.Current.Resources["PictureFeatureIcon"] as BitmapImage);
					icons.Add(System.Windows.Application.Current.Resources["PictureFeatureIconHighlighted"] as BitmapImage);
					icons.Add(System.Windows.Application.Current.Resources["PictureFeatureIconSelected"] as BitmapImage);
					break;
				case MediaType.Video:
					icons.Add(System.Windows.Application.Current.Resources["VideoFeatureIcon"] as BitmapImage);
					icons.Add(System.Windows.Application.Current.Resources["VideoFeatureIconHighlighted"] as BitmapImage);
					icons.Add(System.Windows.Application.Current.Resources["VideoFeatureIconSelected"] as BitmapImage);
					break;
				case MediaType.Document:
					icons.Add(System.Windows.Application.Current.Resources["DocsFeatureIcon"] as BitmapImage);
					icons.Add(System.Windows.Application.Current.Resources["DocsFeatureIconHighlighted"] as BitmapImage);
					icons.Add(System.Windows.Application.Current.Resources["DocsFeatureIconSelected"] as BitmapImage);
					break;
				case MediaType.Home:
					icons.Add(System.Windows.Application.Current.Resources["HomeFeatureIcon"] as BitmapImage);
					icons.Add(System.Windows.Application.Current.Resources["HomeFeatureIconHighlighted"] as BitmapImage);
					icons.Add(System.Windows.Application.Current.Resources["HomeFeatureIconSelected"] as BitmapImage);
					break;
			}

			return icons;
		}

		/// <summary>
		/// Maps a media type to its shared feature view model. Home and any other value return
		/// null, which SetToolbar treats as "no toolbar".
		/// </summary>
		private NodeFeatureViewModel GetNodeFeatureViewModel(MediaType mediaType)
		{
			switch(mediaType)
			{
				case MediaType.Music:
					return MusicViewModel;
				case MediaType.Picture:
					return PictureViewModel;
				case MediaType.Video:
					return VideoViewModel;
				case MediaType.Document:
					return DocsViewModel;
				default:
					return null;
			}
		}

		/// <summary>
		/// Runs on a background Task started by the LaunchItunesCommand handler. iTunes is launched
		/// only when it is the desktop's active music source and TryGetDataSource finds an iTunes
		/// data source.
		/// </summary>
		private void LaunchItunesIfInstalled()
		{
			var api = Resolver.Resolve<IBBMusicSyncAPI>();
            var activeMusicSource = api.NodeRegistry.Desktop.ActiveMusicSource;
			if (activeMusicSource == MediaSource.iTunes)
			{
				IDataSource iTunesDataSource;
				bool dataSourceFound = api.NodeRegistry.Desktop.TryGetDataSource(MediaSource.iTunes, out iTunesDataSource);
				if (dataSourceFound)
				{
					ITunesComAdapter.LaunchItunes();
				}
			}
		}

		/// <summary>
		/// Attaches each feature's collections view model for the PIN as the secondary pane of the
		/// matching main navigation item. This needs the PIN's commands in the pool, which
		/// GetNavigationItems registers during InitializeMediaView.
		/// </summary>
		private void SetSecondaryNavigationItems(uint devicePin)
		{
			var pictureNavigationViewModel = _mainNavigationCommandPool.GetMainNavigationViewModel(devicePin, MediaType.Picture);
			pictureNavigationViewModel.SecondaryNavigationPane = PictureViewModel.GetCollectionsViewModel(devicePin);
			
			var videoNavigationViewModel = _mainNavigationCommandPool.GetMainNavigationViewModel(devicePin, MediaType.Video);
			videoNavigationViewModel.SecondaryNavigationPane = VideoViewModel.GetCollectionsViewModel(devicePin);

			var musicNavigationViewModel = _mainNavigationCommandPool.GetMainNavigationViewModel(devicePin, MediaType.Music);
			musicNavigationViewModel.SecondaryNavigationPane = MusicViewModel.GetCollectionsViewModel(devicePin);

			var docsNavigationViewModel = _mainNavigationCommandPool.GetMainNavigationViewModel(devicePin, MediaType.Document);
			docsNavigationViewModel.SecondaryNavigationPane = DocsViewModel.GetCollectionsViewModel(devicePin);
		}

		/// <summary>
		/// Builds the four media commands, each with Order set to (int)MediaType so later lookups
		/// by Order find them. The lambdas read SelectedDevicePin when they run, not devicePin, so
		/// a click acts on whichever device is selected at that moment.
		/// </summary>
		private NavigationViewModel GetNavigationItems(uint devicePin)
		{
			var musicViewModel = new MainNavigationCommand(
				new CommandViewModel(Language.___Music, new CommandBase(p => SetApplicationContent(SelectedDevicePin, MediaType.Music, MusicViewModel)), GetMediaIcons(MediaType.Music)),
				MainNavigationGroup.MediaFeatureCommands, (int)MediaType.Music);

			var pictureViewModel = new MainNavigationCommand(
				new CommandViewModel(Language.___Pictures, new CommandBase(p => SetApplicationContent(SelectedDevicePin, MediaType.Picture, PictureViewModel)), GetMediaIcons(MediaType.Picture)),
				MainNavigationGroup.MediaFeatureCommands, (int)MediaType.Picture);

			var videoViewModel = new MainNavigationCommand(
				new CommandViewModel(Language.___Videos, new CommandBase(p => SetApplicationContent(SelectedDevicePin, MediaType.Video, VideoViewModel)), GetMediaIcons(MediaType.Video)),
				MainNavigationGroup.MediaFeatureCommands, (int)MediaType.Video);

			var docViewModel = new MainNavigationCommand(
				new CommandViewModel(Language.___Documents, new CommandBase(p => SetApplicationContent(SelectedDevicePin, MediaType.Document, DocsViewModel)), GetMediaIcons(MediaType.Document)),
				MainNavigationGroup.MediaFeatureCommands, (int)MediaType.Document);

			var navigation = new NavigationViewModel();
			navigation.NavigationContent.AddNavigationItem(musicViewModel);
			navigation.NavigationContent.AddNavigationItem(pictureViewModel);
			navigation.NavigationContent.AddNavigationItem(videoViewModel);
            navigation.NavigationContent.AddNavigationItem(docViewModel);

			// Register these so we can register the target lists
			_mainNavigationCommandPool.AddNavigationCommandsForDevice(devicePin, navigation);
			return navigation;
		}

		/// <summary>
		/// Registers the device list handler, then seeds PIN 0 as Home before the feature view
		/// models are initialized. The iTunes launch command starts a new Task on each invocation
		/// so the UI thread is not blocked.
		/// </summary>
		public void Initialize()
		{
			InternalCommands.DeviceListUpdatedCommand.RegisterCommand(new CommandBase(OnDeviceListUpdated));

			// Always initialize to Mobile Management
			SelectedDevicePin = 0;
			CurrentNavigationType[SelectedDevicePin] = MediaType.Home;

			InitializeFeatureViewModels();
			
			CalneVio.Common.Commands.ApplicationCommands.LaunchItunesCommand.RegisterCommand(new CommandBase(arg => 
			{
				var launchItunesTask = new Task(LaunchItunesIfInstalled);
				launchItunesTask.Start();
			}));
		}
		
		/// <summary>  
		/// Asks the user to confirm before resetting all sync relationships of the selected device. 
		/// </summary>
		private void ResetAllSyncRelationships()
		{
            var modalViewer = Resolver.Resolve<IDesktopEmbeddedViewService>();
            var api = Resolver.Resolve<IBBMusicSyncAPI>();
			// The reset targets the sync API's SelectedDevice, not SelectedDevicePin. Nothing
			// happens if there is no selected device or no registry node for it.
			var myDevice = api.SelectedDevice;
		    if (myDevice != null)
		    {
		        var devicePin = myDevice.Pin;
		        var deviceNode = api.NodeRegistry.GetNode(devicePin);
		        if (deviceNode != null)
		        {
		            const MessageBoxType messageType = MessageBoxType.Warning;
		            var messageButton = MessageBoxButton.OKCancel;

                    var confirmation = new MessageBoxViewModel(messageType, messageButton, delegate(DesktopEmbeddedResultViewModelBase<MessageBoxResult> sender, MessageBoxResult? result)
                    {
                        // Only OK starts the reset, on a thread-pool task that resolves the API
                        // again. Cancel or a null result does nothing.
                        if (result == MessageBoxResult.OK)
                        {
                            Task.Factory.StartNew(() => Resolver.Resolve<IBBMusicSyncAPI>().SyncEngineRegistry.ResetAllSyncRelationships(deviceNode));
                        }
                    }, "ConfirmDelete")
		                                  	{ HeaderText = Language.___ConfirmSyncReset, MessageText = Language.___SyncResetConfirmationWarning };
		            modalViewer.RaiseDeviceEmbeddedView(devicePin, confirmation);                    
		        }
		    }
		}

		/// <summary>
		/// Creates the desktop settings, library, wizard and memory view models, then registers
		/// each with a Prism region name. The lambdas read the properties when a view is created,
		/// so calling this again swaps in the new instances.
		/// </summary>
		private void AddDesktopSettings()
		{
			DeviceMediaSettingsViewModel = new DeviceMediaSettingsViewModel();
			DesktopLibrariesViewModel = new DesktopLibrariesViewModel();
			DesktopLibrariesFirstLaunchViewModel = new DesktopLibrariesFirstLaunchViewModel();
			CopyDeviceMediaWizardViewModel = new CopyDeviceMediaWizardViewModel();

			MemoryViewModel = new MemoryViewModel();
			_memoryController = new MemoryController(MemoryViewModel);

			MediaSyncApplication.Application.RegionManager.RegisterViewWithRegion("MediaSettingsRegion", () => DesktopLibrariesFirstLaunchViewModel);
			MediaSyncApplication.Application.RegionManager.RegisterViewWithRegion("LibrariesRegion", () => DesktopLibrariesViewModel);
			MediaSyncApplication.Application.RegionManager.RegisterViewWithRegion("DeviceMediaSettingsRegion", () => DeviceMediaSettingsViewModel);
			MediaSyncApplication.Application.RegionManager.RegisterViewWithRegion("MemoryBarRegion", () => MemoryViewModel);
			MediaSyncApplication.Application.RegionManager.RegisterViewWithRegion("CopyMediaWizardRegion", () => CopyDeviceMediaWizardViewModel);
		}

		/// <summary>
		/// The argument must be a List&lt;IDeviceViewModel&gt;, otherwise the cast throws.
		/// knownDevicePins starts as every nonzero PIN that has a layout; each listed PIN is
		/// removed, and whatever remains after the loop is forgotten. Example: a first call with
		/// [desktop entry (no device), device 7] creates layouts for 0 (ordinal 1) and 7 (ordinal
		/// 2) and sets up desktop settings. Repeating that call creates nothing. A later call with
		/// [desktop entry] forgets PIN 7.
		/// </summary>
		private void OnDeviceListUpdated(object arg)
		{
			var deviceViewModels = (List<IDeviceViewModel>) arg;
			Validate.AssertNotNull(deviceViewModels);

			var usingValidDevice = false;

			lock(_mainContentLock)
			{
                var deviceService = Resolver.Resolve<IDeviceService>();
                var knownDevicePins = new HashSet<uint>(MainContent.Keys.Where(pin => pin != 0));
				var count = 0;
				foreach (var deviceViewModel in deviceViewModels)
				{
					// count is incremented before the skip, so the ordinal follows list position
					// even when entries are skipped.
					count++;
					uint currentDevicePin;

					// A view model without a device stands for PIN 0. A real device reporting PIN
					// 0 is skipped, so it cannot take over the PIN 0 entry.
					if (deviceViewModel.Device == null)
					{
						currentDevicePin = 0;
					}
					else
					{
						currentDevicePin = deviceViewModel.Device.PIN;
                        if (currentDevicePin == 0)
                        {
							continue;
                        }
					}

					deviceService.EnsureDeviceIsKnown(deviceViewModel.Device);
					knownDevicePins.Remove(currentDevicePin);
				    
                    ApplicationLayoutViewModel deviceContent;
					// Everything in this block runs only for a PIN with no layout yet, so tabs and
					// handlers are added once per PIN until it is forgotten.
					if (!MainContent.TryGetValue(currentDevicePin, out deviceContent))
					{
						lock (_deviceViewModelsLocker)
						{
                            if (!_deviceViewModels.ContainsKey(currentDevicePin))
                            {
                                _deviceViewModels.Add(currentDevicePin, deviceViewModel);
								// DeviceViewModels contains a value per device, so we hook up the event
								// only once here, and unhook it for all DeviceViewModels during Dispose
								if (deviceViewModel.Device != null)
								{
									deviceViewModel.Device.FriendlyNameChangeSaved +=
										OnDeviceFriendlyNameChanged;
								}
							}
						}

						// The four feature view models get per-device content only for nonzero
						// PINs.
						if (currentDevicePin != 0)
						{
							InitializeDeviceViewModels(currentDevicePin, MusicViewModel, count);
							InitializeDeviceViewModels(currentDevicePin, PictureViewModel, count);
							InitializeDeviceViewModels(currentDevicePin, VideoViewModel, count);
							InitializeDeviceViewModels(currentDevicePin, DocsViewModel, count);
						}
						
						// The layout must be stored before InitializeMediaView, or
						// GetContentForDevice inside it would fall back to PIN 0.
						MainContent[currentDevicePin] = new ApplicationLayoutViewModel();
						InitializeMediaView(currentDevicePin);

						// Becomes true only when the PIN 0 layout is created in this call, which
						// gates AddDesktopSettings below.
						usingValidDevice |= currentDevicePin == 0;
						
						if (currentDevicePin != 0)
						{
							var resetSyncCommand = new CommandBase(a => this.ResetAllSyncRelationships());
							// Only real devices get a sync tab, built with the settings view model
							// created in InitializeMediaView. Its OrderIndex of 100000 places it
							// after the media tabs, which use 0.
							var syncTab = new DefaultDeviceOperationTab(new MediaSyncViewModel(currentDevicePin, deviceViewModel, _deviceSettingViewModels[currentDevicePin], resetSyncCommand))
												{
													Header = Language.___SyncMedia,
													OrderIndex = 100000,
													AutomationID = "SyncMediaTab",
													IconImageSource = new BitmapImage(new Uri("pack://application:,,,/CalneVio.Common;Component/Resources/sync_16x16.png", UriKind.RelativeOrAbsolute))
												};

							deviceViewModel.AddDeviceOperationTab(syncTab, OperationTabCategory.Sync);
						}

						// The four media library tabs all show this device's layout. On activation
						// each switches it to its own media type, using the PIN carried in the
						// event arguments.
						var mediaTabLibraryMusic = new DefaultDeviceOperationTab(MainContent[currentDevicePin])
														{
															Header = Language.___Music,
															OrderIndex = 0,
															Id = "MediaTab_Music",
															AutomationID = "LibraryMusicTab",
															IconImageSource = new BitmapImage(new Uri("pack://application:,,,/CalneVio.Common;Component/Resources/music-sm.png", UriKind.RelativeOrAbsolute))
														};
						mediaTabLibraryMusic.OnActivated = (s, e) => SetApplicationContent(e.DevicePin, MediaType.Music, MusicViewModel);
						deviceViewModel.AddDeviceOperationTab(mediaTabLibraryMusic, OperationTabCategory.MediaLibrary);

						var mediaTabLibraryPictures = new DefaultDeviceOperationTab(MainContent[currentDevicePin])
														{
															Header = Language.___Pictures,
															OrderIndex = 0,
															Id = "MediaTab_Picture",
															AutomationID = "LibraryPicturseTab",
															IconImageSource = new BitmapImage(new Uri("pack://application:,,,/CalneVio.Common;Component/Resources/pictures-sm.png", UriKind.RelativeOrAbsolute))
														};
						mediaTabLibraryPictures.OnActivated = (s, e) => SetApplicationContent(e.DevicePin, MediaType.Picture, PictureViewModel);
						deviceViewModel.AddDeviceOperationTab(mediaTabLibraryPictures, OperationTabCategory.MediaLibrary);

						var mediaTabLibraryVideos = new DefaultDeviceOperationTab(MainContent[currentDevicePin])
														{
															Header = Language.___Videos,
															Id = "MediaTab_Video",
															AutomationID = "LibraryVideosTab",
															OrderIndex = 0,
															IconImageSource  = new BitmapImage(new Uri("pack://application:,,,/CalneVio.Common;Component/Resources/videos-sm.png", UriKind.RelativeOrAbsolute))
														};
						mediaTabLibraryVideos.OnActivated = (s, e) => SetApplicationContent(e.DevicePin, MediaType.Video, VideoViewModel);
						deviceViewModel.AddDeviceOperationTab(mediaTabLibraryVideos, OperationTabCategory.MediaLibrary);

						var mediaTabLibraryDocs = new DefaultDeviceOperationTab(MainContent[currentDevicePin])
													{
														Header = Language.___Documents,
														Id = "MediaTab_Doc",
														AutomationID = "LibraryDocumentsTab",
														OrderIndex = 0,
														IconImageSource = new BitmapImage(new Uri("pack://application:,,,/CalneVio.Common;Component/Resources/docs-sm.png", UriKind.RelativeOrAbsolute))
													};
						mediaTabLibraryDocs.OnActivated = (s, e) => SetApplicationContent(e.DevicePin, MediaType.Document, DocsViewModel);
						deviceViewModel.AddDeviceOperationTab(mediaTabLibraryDocs, OperationTabCategory.MediaLibrary);
					}

					// Every listed PIN, new or existing, is reset to Home and gets its secondary
					// panes rebuilt on each update.
					CurrentNavigationType[currentDevicePin] = MediaType.Home;
					SetSecondaryNavigationItems(currentDevicePin);
				}

				// Runs after the loop, so only PINs missing from this update remain in
				// knownDevicePins.
				HandleForgottenDevices(knownDevicePins, deviceService);

				// True only on the update that first creates the PIN 0 layout, so desktop settings
				// are created at most once per such creation.
				if (usingValidDevice)
				{
					// This should *ONLY* be called when we are actually showing Desktop Libraries
					CurrentNavigationType[0] = MediaType.Home;
					SetSecondaryNavigationItems(0);
					AddDesktopSettings();
				}
			}
		}

		/// <summary>
		/// Refreshes the upper-cased name in the top-left area of every registered device, not just
		/// the sender. The lookup uses a copy of the key, so a PIN without a layout shows PIN 0's
		/// content.
		/// </summary>
		private void OnDeviceFriendlyNameChanged(object sender, EventArgs e)
		{
			foreach (var deviceViewModel in _deviceViewModels)
			{
				var pin = deviceViewModel.Key;
				var contentForDevice = GetContentForDevice(ref pin);
				var content = contentForDevice.TopLeftContent as TopLeftContentViewModel;
				if (content != null)
				{
					content.DeviceName = deviceViewModel.Value.DeviceName.ToUpper();
				}
			}
		}
        
        /// <summary>
        /// For each PIN, the local view models are dropped before the device service is told to
        /// forget the device.
        /// </summary>
        private void HandleForgottenDevices(IEnumerable<uint> knownDevicePins, IDeviceService deviceService)
        {
            foreach (var pin in knownDevicePins)
            {
                ForgetDeviceViewModels(pin);
                deviceService.ForgetDevice(pin);
            }
        }

        /// <summary>
        /// Handle the removal of cached view models for the given device pin.  
        /// </summary>
		/// <param name="pin">The PIN of the device to remove view models for.</param>
        private void ForgetDeviceViewModels(uint pin)
        {
			// If the forgotten device is selected, selection moves to PIN 0 first and its current
			// view is redrawn. This needs CurrentNavigationType[0] to exist.
			if (SelectedDevicePin == pin)
            {
                ShowCurrentView(SelectedDevicePin = 0);
            }
			
            lock (_deviceViewModelsLocker)
            {
			    // Nonzero PINs that have a layout were registered here with a device, so the
			    // handler hooked in OnDeviceListUpdated is unhooked before the entry is removed.
			    _deviceViewModels[pin].Device.FriendlyNameChangeSaved -= OnDeviceFriendlyNameChanged;
                _deviceViewModels.Remove(pin);
            }

            lock(_mainContentLock)
            {
                // Removes the layout, the per-feature content and collections, the target list and
                // the navigation commands for the PIN.
                MainContent.Remove(pin);
                RemoveDeviceViewModels(pin, MusicViewModel);
                RemoveDeviceViewModels(pin, PictureViewModel);
                RemoveDeviceViewModels(pin, VideoViewModel);
                RemoveDeviceViewModels(pin, DocsViewModel);

                MediaSyncApplication.Application.TargetListViewModelRegistry.RemoveTargetListViewModel(pin);
				_mainNavigationCommandPool.RemoveNavigationCommandsForDevice(pin);
            }
        }

		/// <summary>
		/// Events are unhooked before the view models they target are disposed. The desktop view
		/// models exist only if AddDesktopSettings ran, hence the null checks.
		/// </summary>
		protected override void Dispose(bool isDisposing)
		{
			if(isDisposing)
			{
				UnsubscribeFromEvents();
				MusicViewModel.Dispose();
				PictureViewModel.Dispose();
				VideoViewModel.Dispose();
				DocsViewModel.Dispose();
				if (DesktopLibrariesViewModel != null)
				{
					DesktopLibrariesViewModel.Dispose();
				}
				if (DesktopLibrariesFirstLaunchViewModel != null)
				{
					DesktopLibrariesFirstLaunchViewModel.Dispose();
				}

				// Unregister event handlers
				foreach (var viewModel in _deviceViewModels.Values)
				{
					if (viewModel.Device != null)
					{
						viewModel.Device.FriendlyNameChangeSaved -= OnDeviceFriendlyNameChanged;
					}
				}

				// Clean up all of the toolbar viewmodels for media features on each device. 
				foreach(var devicePin in MainContent.Keys)
				{
					// The keys come from MainContent itself, so no fallback to PIN 0 happens here.
					// Each device's toolbar view model is disposed.
					var toolbarViewModel = GetTopMainContentViewModel(devicePin);
					if(toolbarViewModel != null)
					{
						toolbarViewModel.Dispose();
					}
				}

				// Cancels the shared iTunes minimize token, if one was created, so its pending
				// work stops with this object.
				if (ITunesComAdapter.MinimizeItunesCancelTokenSource != null)
				{
					ITunesComAdapter.MinimizeItunesCancelTokenSource.Cancel();
				}
			}
			base.Dispose(isDisposing);
		}

		/// <summary>
		/// Paired with UnsubscribeFromEvents, which Dispose calls, so both handlers are hooked once
		/// for this object's lifetime.
		/// </summary>
		private void SubscribeToEvents()
		{
			MusicViewModel.ActiveMusicSourceChanged += OnActiveMusicSourceChanged;
			_api.NodeMemoryUpdated += OnNodeMemoryUpdated;
		}

		private void UnsubscribeFromEvents()
		{
			MusicViewModel.ActiveMusicSourceChanged -= OnActiveMusicSourceChanged;
			_api.NodeMemoryUpdated -= OnNodeMemoryUpdated;
		}

		/// <summary>
		/// Memory updates arriving before AddDesktopSettings are dropped. Otherwise the memory bar
		/// is shown before the change is forwarded.
		/// </summary>
		private void OnNodeMemoryUpdated(object sender, MemoryArgs e)
		{
            if (_memoryController == null)
            {
                return;
            }
            _memoryController.ShowMemoryBar();  
            _memoryController.OnMemoryChanged(this, e);
		}
	}
}
