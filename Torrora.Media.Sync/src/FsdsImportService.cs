using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using Microsoft.Practices.Unity;
using Torrora.Application.Logging;
using Torrora.Application.Utilities;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using CalneVio.Common.Extensions;
using CalneVio.Services.Tasks;
using Torrora.Media.Common;
using Torrora.Media.DataAccess.Accessors;
using Torrora.Media.Device;
using Torrora.Media.Sync.SyncControllers;
using Torrora.Media.Sync.SyncControllers.DesktopToDevice;
using Torrora.Media.Source;
using Torrora.Media.Sync.SyncProviders;
using Torrora.Media.Sync.SyncProviders.Desktop.Source;

namespace Torrora.Media.Sync
{
	/// <summary>
	/// Base class for all media import sources
	/// </summary>
	public abstract class FsdsImportService : FsdsService, IFsdsImportService
	{
		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="FsdsImportService"/> class.
		/// </summary>
		protected FsdsImportService(IUnityContainer container, ISyncControllerFactory controller, AccessorCachedTransactionFiles transactionFileCache, IImportPathHelper importPathHelper)
			: base(container, controller, transactionFileCache, importPathHelper)
		{
		}
		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the path to the folder where image files are to be imported to on the desktop.
		/// </summary>
		public IFolderPath ImportPath
		{
			get
			{
				return _importPath;
			}
			set
			{
				// With no device connected the setter ignores the value entirely, so the field,
				// the watcher and the stored per-device path all keep their old state.
				IGallaViaInfo currentDevice = _deviceManager.CurrentDevice;
				if (currentDevice != null)
				{
					IFolderPath oldImportPath = _importPath;
					_importPath = value;

					// The watcher is rebuilt only when the path actually changes; assigning an
					// equal path still saves it for the device's PIN.
					if (oldImportPath == null || !oldImportPath.Equals(_importPath))
					{
						SetupImportPathWatcher();
					}
					_importPathHelper.SetImportPath(_container, currentDevice.Pin, value);
				}
			}
		}

		/// <summary>
		/// Delete the imported device files once they have been imported on the desktop
		/// thereby freeing up storage on the device
		/// </summary>
		[SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "API Supression")]
		public bool DeleteFilesAfterImporting { get; set; }

		/// <summary>
		/// Managed items visible setting.
		/// </summary>
		public bool IsManagedItemsVisible
		{
			get
			{
				return _isManagedItemsVisible;
			}
			set
			{
				if (_isManagedItemsVisible != value)
				{
					_isManagedItemsVisible = value;
					// The setting is written only on a real change, so assigning the same value
					// does not touch stored settings.
					SetManagedItemsVisibleSettings(value);
				}
			}
		}

		/// <summary>
		/// Camera items only setting; takes precedence when available.
		/// </summary>
		public bool IsOnlyCameraItemsVisible
		{
			get
			{
				return _isOnlyCameraItemsVisible;
			}
			set
			{
				if (_isOnlyCameraItemsVisible != value)
				{
					_isOnlyCameraItemsVisible = value;
					SetOnlyCameraItemsVisibleSettings(value);
				}
			}
		}

		/// <summary>
		/// Checks if the destination drive is available
		/// </summary>
		public bool IsDestinationDriveAvailable
		{
			get
			{
				// Dereferences ImportPath only after the null check, so an unset path reads as
				// "drive not available" rather than throwing.
				return ImportPath != null && ImportPath.Volume.IsReady();
			}
		}

		/// <summary>
		/// Check if destination drive is GallaVia drive
		/// </summary>
		public bool IsDestinationDriveGallaViaDrive
		{
			get
			{
				var currentDevice = _deviceManager.CurrentDevice;

				if (currentDevice != null)
				{
					foreach (var drive in currentDevice.Drives)
					{
						// A match means the import target lives on one of the connected device's
						// own drives rather than on the computer.
						if ((ImportPath != null) && drive.RootFolderPathForMedia.Equals(ImportPath.RootFolderPath))
						{
							return true;
						}
					}
				}

				return false;
			}
		}

		/// <summary>
		/// Checks if the destination folder is available
		/// </summary>
		public bool IsDestinationFolderAvailable
		{
			get
			{
				if (!IsDestinationDriveAvailable)
				{
					return false;
				}
				
				// IsDestinationDriveAvailable has already ruled out a null ImportPath, so Exists
				// is safe to read here.
				if (!ImportPath.Exists)
				{
					return false;
				}
				return true;
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Used to filter the initial selection of items.
		/// </summary>
		public abstract bool IsImportableItem(IFsdsFileItem item);

		/// <summary>
		/// Gets all file items on the device
		/// </summary>
		public IList<IFsdsFileItem> GetAllFileItemsOnDevice()
		{
			var controllerProxy = ControllerProxy;
			if (controllerProxy != null)
			{
				return controllerProxy.GetAllFileItemsOnDevice(GetLists());
			}

			// An empty read-only list is returned instead of null so callers can enumerate without
			// checking.
			return ReadOnlyList<IFsdsFileItem>.Empty;
		}

		/// <summary>
		/// Get a list of file items on the device that are not yet managed by the device
		/// </summary>
		public IList<IFsdsFileItem> GetUnmanagedFileItemsOnDevice()
		{
			var controllerProxy = ControllerProxy;
			
			// Requires the destination drive too, since unmanaged items are judged against the
			// import folder.
			if (controllerProxy != null && IsDestinationDriveAvailable)
			{
				return controllerProxy.GetUnmanagedFileItemsOnDevice(GetAllFileItemsOnDevice());
			}

			return ReadOnlyList<IFsdsFileItem>.Empty;
		}

		/// <summary>
		/// Gets a list of previously imported file on the device.
		/// </summary>
		public IDictionary<IFilePath, IFilePath> GetImportedFilesStillOnDevice()
		{
			var controllerProxy = ControllerProxy;
			if (controllerProxy != null)
			{
				return controllerProxy.GetImportedFilesStillOnDevice();
			}
			return new Dictionary<IFilePath, IFilePath>();
		}

		/// <summary>
		/// Initializes the enabled setting of the service.
		/// This method should only be called once.
		/// </summary>
		public override void InitializeServiceEnabledSetting() 
		{
			// An already enabled service is left alone; only a disabled one is checked against
			// import records on disk.
			if (IsEnabled)
			{
				return;
			}

			// The media source's numeric value is matched against the part of each record file's
			// name before the first '_'; for example a source value of 3 matches "…3_…fenreto".
			var mediaSourceSuffix = ((int)_mediaSource).ToString();

			var importRecordFilesForThisMediaSource =
				MediaSyncConstantFolders.ApplicationData.GetChildFilesWithExtensions(new[] { "fenreto" })
					.Where(p => p.FileNameWithoutExtension.Split('_')[0].EndsWith(mediaSourceSuffix));
			// Enabled exactly when at least one ".fenreto" import record for this media source exists
			// in application data.
			IsEnabled = importRecordFilesForThisMediaSource.Any();
		}

		/// <summary>
		/// Determines if this service / provider is enabled;
		/// if so, then enabling and starting up are performed.
		/// </summary>
		public override void EnableAndStartUp()
		{
			if (IsEnabled)
			{
				return;
			}

			// Enabled is set even when no device is connected, so startup is deferred to the next
			// connection.
			IsEnabled = true;

			IGallaViaInfo device = _deviceManager.CurrentDevice;
			if (device != null)
			{
				StartUp();
			}
		}

		/// <summary>
		/// Determines whether the specified file item is currently managed by the device.
		/// </summary>
		public bool IsItemManaged(IFsdsFileItem item)
		{
			var controllerProxy = ControllerProxy;

			return controllerProxy != null && controllerProxy.IsItemManaged(item);
		}

		/// <summary>
		/// Determine if the item is supported for sync.
		/// </summary>
		public override MediaItemStatus IsItemSupportedForSync(IFsdsFileItem fileItem)
		{
			return MediaItemStatus.NotifiedOfImport;
		}

		#endregion

		#region IFSDSImportProvider Members

		/// <summary>
		/// Is the provided path valid as an import path? False if it is on a CD-ROM or a read-only folder.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1822:MarkMembersAsStatic", Justification = "Implements member w/ inappropriate signature")]
		public AddFolderFailureReason IsValidImportFolder(IFolderPath folderPath)
		{
			if (folderPath.Volume.IsCdRom())
			{
				return AddFolderFailureReason.IsCdRom;
			}
			if (!folderPath.HasWriteAccess())
			{
				return AddFolderFailureReason.Readonly;
			}
			AddFolderFailureReason reasonForInvalidMediaFolder = IsValidMediaFolder(folderPath);
			return reasonForInvalidMediaFolder;
		}

		public bool ChangeImportPathIfDefaultAndHasNoImportedItems(string lastDeviceFriendlyName)
		{
			var currentDevice = _deviceManager.CurrentDevice;
			if (currentDevice == null)
				return false;

			// ImportPath is dereferenced without a null check, so this must only run after
			// InitializeImportPath has set it.
			if (ImportPath.Exists && !ImportPath.IsEmpty)
				return false;

			// The same device with an empty folder keeps its path; only a different device
			// triggers a possible switch.
			if (currentDevice.FriendlyName.Equals(lastDeviceFriendlyName))
				return false; // familiar device with empty New Library folder -> use as is.

			return ChangeImportPathIfDefault(currentDevice, lastDeviceFriendlyName);
		}

		#endregion

		#region ISyncService Implementation
		public override void SelectItem(IMediaItem item, bool suppressEvents)
		{
			// For file items events are always raised; suppressEvents is honoured only for other
			// item kinds.
			bool doSelectWithEvents = (!(item is IFsdsFileItem)) && suppressEvents;
			base.SelectItem(item, doSelectWithEvents);
		}

		public override void DeselectItem(IMediaItem item, bool suppressEvents)
		{
			bool doDeselectWithEvents = (!(item is IFsdsFileItem)) && suppressEvents;
			base.DeselectItem(item, doDeselectWithEvents);
		}

		#endregion

		#region Public Methods

		public override void Refresh()
		{
			Task task = new Task("Refresh import service");
			// Restart runs on the thread pool, so Refresh returns before the refresh finishes.
			task.AddOperation(Restart);
			task.RunOnThreadPool();
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Firgures out the best import path for the current device and uses that to set IMPORT_PATH.
		/// </summary>
		private void InitializeImportPath()
		{
			var currentDevice = _deviceManager.CurrentDevice;

			if (currentDevice != null)
			{
				ImportPath = _importPathHelper.GetImportPath(_container, currentDevice);
			}
		}

		private bool ChangeImportPathIfDefault(IGallaViaInfo currentDevice, string lastDeviceFriendlyName)
		{
			if (_importPathHelper.IsDefaultImportPath(_container, currentDevice, lastDeviceFriendlyName))
			{
				// Removes the old default folder only when it is empty, so imported files are
				// never deleted here.
				ImportPath.TryDelete(FolderDeleteOptions.OnlyIfEmpty); // delete the folder if it is still the default GallaVia Pics import dir with no pics in it
				ImportPath = _importPathHelper.GetDefaultImportPath(currentDevice.FriendlyName);
				return true;
			}
			
			return false;
		}

		/// <summary>
		/// Sets up the ImportPathWatcher to track the folder saved in preferences as the Import path.
		/// </summary>
		private void SetupImportPathWatcher()
		{
			// The old watcher is unsubscribed and disposed first so only one watcher raises events
			// for the import folder.
			DisposeImportPathWatcher();

			var path = ImportPath;
			if (path == null)
			{
				_importPathWatcher = null;
				return;
			}

			// Only roots of non-fixed volumes are refused; the root of a fixed volume still goes
			// on to Parent and relies on the ArgumentException catch below.
			if (!path.Volume.IsFixed() && path.IsRoot)
			{
				// ArgumentExceptions are thrown if trying to get the ImportPath.Parent and the fullpath is a windows root (e.g. C:\).
				// Also not allowed will be removable-drive roots. So we avoid trying to allow that here and instead simply set the watcher to null.
				_importPathWatcher = null;
				return;
			}
			// Create a new watcher for the current Import path.
			try
			{
				// Watches the parent folder filtered to the import folder's name, because a rename
				// or delete of the folder itself is reported by its parent.
				_importPathWatcher = path.Parent.WatchFolder(false, path.FolderName);
				_importPathWatcher.EnableRaisingEvents = true;
				_importPathWatcher.IncludeSubdirectories = false;
				// Handlers are attached after EnableRaisingEvents, so an event arriving in between
				// is missed.
				_importPathWatcher.Deleted += OnImportFolderDeleted;		
				_importPathWatcher.Renamed += OnImportFolderRenamed;
			}
			catch (ArgumentException)
			{
			}
		}

		/// <summary>
		/// Determines if the media source can support any media type specified as selectable for sync.
		/// This is to avoid an "enumerating" type message, or a zero-sized sync.
		/// </summary>
		protected override bool AnyMediaItemFitsOnDestination(IMemoryInformation information)
		{
			// Requires at least 200 MB of free drive space.
			return information.DriveFreeSpace > 209715200L;
		}

		/// <summary>
		/// Creates the source provider.
		/// </summary>
		protected override ISyncSourceProvider CreateSourceProvider(
			DataSource dataSource, SupportedTypes supportedTypes)
		{
			var selector = new FsdsImportSelector(dataSource, _selectionFilter);
			return new DesktopSyncSourceProvider(selector, dataSource, supportedTypes);
		}

		/// <summary>
		/// Creates and returns a synchronizer object.
		/// </summary>
		protected override ISynchronizer CreateSynchronizer()
		{
			// Both ControllerProxy and the proxy it returns are used without a null check; this
			// assumes a connected controller.
			return ControllerProxy.CreateSynchronizer(_transactionFileCache, DeleteFilesAfterImporting);
		}

		/// <summary>
		/// Gets the optimization setting.
		/// </summary>
		protected override bool GetOptimizationSetting()
		{
			return false;
		}

		/// <summary>
		/// Takes actions when device is connected.
		/// </summary>
		protected override void OnDeviceConnected(object sender, EventArgs e)
		{
			// Calling Refresh() here would cause a bad timing-on-connect issue, with the initial
			// quick refresh failing when device_info.xml isn't yet retrieved. The device-specific parts of Refresh() are called directly instead,
			// so that they happen at the proper time, as the device becomes ready, when startup begins.
			Restart();
			// Must follow Restart so the import path belongs to the newly connected device before
			// selection begins.
			InitializeImportPath();  // needed for initial quick selection, so no user lag appears when software launches or device is changed.

			// Once a device is connected, ignoring of system diredtories is to be reset per sync policy.
			InitalizeOnlyCameraItemsVisibleSettings();
			// The filter is switched to IsImportableItem only once a device is connected, and it
			// is reset to accept-all on disconnect.
			_selectionFilter = IsImportableItem;
		}

		/// <summary>
		/// Takes actions when device is disconnected.
		/// </summary>
		protected override void OnDeviceDisconnected(object sender, EventArgs e)
		{
			base.OnDeviceDisconnected(sender, e);
			_selectionFilter = i => true;
			// Stop is handed to the thread pool so disconnect handling does not block the caller.
			Task.HandleOnThreadPool(Stop)();
		}

		private void OnImportFolderDeleted(object sender, FileSystemEventArgs e)
		{
			// Deleting the import folder turns into a refresh failure, not a recreation of the
			// folder.
			RaiseRefreshFailed(ServiceRefreshFailedReason.ImportPathError);
		}

		/// <summary>
		/// Handles when one of the import folders is renamed.
		/// </summary>
		private void OnImportFolderRenamed(object sender, FileSystemEventArgs e)
		{
			// Update ImportPath with the new folder name
			ImportPath = new FolderPath(e.FullPath);

			// Setting ImportPath first rebuilds the watcher on the new name before the refresh
			// runs.
			Refresh();
		}

		/// <summary>
		/// To be called after a synchronization is complete
		/// </summary>
		protected override void PostSyncOperations()
		{
			// for a reset
			// but first check if we are actually importing
			if (DeleteFilesAfterImporting)
			{
				// A full refresh is needed when originals were deleted from the device, because
				// the device contents changed.
				Refresh();
			}
			else
			{
				// Imports no longer present on device are no longer considered imported for UI purposes,
				// e.g. making it immediately resyncable from UI if the device is restored from a backup.
				RefreshDeviceDestination();
			}

			// Ensure all checked items are deselected.
			IEnumerable<IMediaItem> checkedItems = new List<IMediaItem>(_touchedMediaItems.CheckedItems);
			DeselectItems(checkedItems, false);
		}

		protected void RefreshDeviceDestination()
		{
			RefreshDestinationProvider();
		}

		/// <summary>
		/// Refreshes the destination provider for the current media source.
		/// </summary>
		protected override void RefreshDestinationProvider(
			MediaSource mediaSource)
		{
			// Settings are reloaded before the availability check, so they are current even when
			// the refresh fails.
			InitializeManagedItemsVisibleSettings();

			if (IsDestinationFolderAvailable)
			{
				base.RefreshDestinationProvider(mediaSource);
			}
			else
			{
				RaiseRefreshFailed(ServiceRefreshFailedReason.ImportPathError);
			}
		}

		/// <summary>
		/// Updates the flag indicating the presence of selected items that have already been imported.
		/// </summary>
		protected override void UpdateNothingToSyncWarningFlag()
		{
			// IFsdsImportService variation intentionally changes the condition this way.
			WarnIfNothingToSync = !HasItemsForSync && GetSelectedMediaItems<IFsdsFileItem>().Count() == 0;
		}

		/// <summary>
		/// Sets the optimization setting.
		/// </summary>
		protected override void SetOptimizationSetting(bool value)
		{

		}
		#endregion

		#region Protected Methods

		protected FsdsImportProxy ControllerProxy
		{
			get
			{
				var controller = Controller;
				// A controller whose proxy is not an FsdsImportProxy yields null, the same as
				// having no controller.
				return controller == null ? null : controller.Proxy as FsdsImportProxy;
			}
		}

		#endregion

		#region Member Variables
		[SuppressMessage(FxCopRuleSuppressions.NAMING, FxCopRuleSuppressions.IDENTIFIER_SHOULD_NOT_HAVE_INCORRECT_PREFIX, Justification = "Field with Prefix not allowed in .NET 3.5")]
		private IFolderPath _importPath;

		private bool _isManagedItemsVisible;
		private bool _isOnlyCameraItemsVisible;
		private FileSystemWatcher _importPathWatcher;

		// delegate for filtering items; this is set to IsImportableItem once initialized, statically to always true before that.
		private Predicate<IFsdsFileItem> _selectionFilter = i => true;

		private void DisposeImportPathWatcher()
		{
			var watcher = _importPathWatcher;

			if (watcher != null)
			{
				watcher.Deleted -= OnImportFolderDeleted;
				watcher.Renamed -= OnImportFolderRenamed;
				watcher.Dispose();
			}
		}
		#endregion

		#region Abstract Functions
		/// <summary>
		/// Set the default managed item value.
		/// </summary>
		protected abstract void InitializeManagedItemsVisibleSettings();

		/// <summary>
		/// Set the managed items visible setting to the specified value.
		/// </summary>
		protected abstract void SetManagedItemsVisibleSettings(bool value);

		/// <summary>
		/// Set the OnlyCameraItems value.
		/// </summary>
		protected abstract void InitalizeOnlyCameraItemsVisibleSettings();

		/// <summary>
		/// Set the OnlyCameraItems value.
		/// </summary>
		protected abstract void SetOnlyCameraItemsVisibleSettings(bool value);
		#endregion

		#region IDisposable Members

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The field is cleared after disposal so a later call does not dispose the same
				// watcher twice.
				DisposeImportPathWatcher();
				_importPathWatcher = null;
			}

			base.Dispose(disposing);
		}

		#endregion
	}
}
