/*
 * Three controllers for a device's settings pages. CopyDeviceMediaWizardController registers two
 * application commands. Its initialize command reads media counts from the device's internal
 * storage and, when present, the SD card, then adds them into the view model. Its save command
 * turns the user's import choices into blacklist settings on the device node.
 * DeviceSettingsController keeps the device name, link status and four import folders in the view
 * model in step with the device node, and lets the user pick new import folders through a folder
 * dialog, validation and embedded message boxes. LastSyncController shows the last sync time. Each
 * controller subscribes to node events when it is built and unsubscribes in Dispose.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Practices.Unity;
using Torrora.Application.Logging;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using CalneVio.Common;
using CalneVio.Common.Commands;
using CalneVio.Common.Controllers;
using CalneVio.Common.Dialogs;
using CalneVio.Common.Resources;
using CalneVio.Common.ViewModel;
using CalneVio.Media.ViewModel.Settings;
using CalneVio.Services.Device;
using CalneVio.Services.Device.HttpControlChannel;
using Torrora.Media;
using Torrora.Media.Common;
using Torrora.Media.Format.JSON;
using Torrora.Media.Import;
using Torrora.Media.Sync;
using Torrora.Media.Sync.SyncNodes;


namespace CalneVio.Media.Controllers.Settings
{

	/// <summary>
	/// Controller for the device settings wizard, which copies device media to local collections everytime the device is connected to the desktop 
    ///   (in the onboarding experience, and any time the one to one sync wizard is launched from settings)
	/// </summary>
	public class CopyDeviceMediaWizardController : ControllerBase
	{
		/// <summary>
		/// Shared by both command handlers: initialize writes the counts and clears the import
		/// flags, and save reads back the flags the user then set.
		/// </summary>
		private readonly CopyDeviceMediaWizardViewModel _viewModel;
		public CopyDeviceMediaWizardController(CopyDeviceMediaWizardViewModel viewModel)
			: base(viewModel)
		{
			_viewModel = viewModel;
			// The commands pass an untyped argument object, which each handler casts to its own
			// arguments type, so a mismatched argument throws InvalidCastException.
			ApplicationCommands.InitializeCopyDeviceMediaWizardPage.RegisterCommand(
				new CommandBase(this.InitializeCopyDeviceMedia));

			ApplicationCommands.SaveCopyDeviceMediaWizardSettings.RegisterCommand(
				new CommandBase(this.SaveCopyDeviceMedia));
		}


		private void SaveCopyDeviceMedia(object obj)
		{
			var args = (SaveCopyDeviceMediaCommandArguments)obj;
			// The sync API is resolved from the container on each save, and args.Pin selects the
			// device node whose settings change.
			var bbMusicSyncApi = (MediaSyncApplication.Resolver).Resolve<IBBMusicSyncAPI>();
			var deviceNode = bbMusicSyncApi.NodeRegistry.GetNode(args.Pin);

			// Each flag is inverted: a media type the user chose to import is not blacklisted,
			// e.g. ImportMusic true gives SetBlacklistNewDeviceMedia(Music, false).
			deviceNode.SetBlacklistNewDeviceMedia(MediaSource.Music, !_viewModel.ImportMusic);
			deviceNode.SetBlacklistNewDeviceMedia(MediaSource.Pictures, !_viewModel.ImportPictures);
			deviceNode.SetBlacklistNewDeviceMedia(MediaSource.Videos, !_viewModel.ImportVideos);
			deviceNode.SetBlacklistNewDeviceMedia(MediaSource.Documents, !_viewModel.ImportDocuments);
		}


		private void InitializeCopyDeviceMedia(object obj)
		{
			var args = (InitializeCopyDeviceMediaCommandArguments)obj;
			// Any exception while querying or parsing is swallowed, and Refresh may not have run,
			// so the counts and import flags keep their earlier values.
			try
			{
				var internalSummary = GetMediaCountSummary(args.Device, MetadataSource.Internal);
				JsonMediaCountSummary sdCardSummary = null;
				// The SD card is queried only when an SD card id exists and is not 0; otherwise
				// sdCardSummary stays null and Refresh uses the internal counts alone.
				if (args.Device.SdCardId.HasValue && args.Device.SdCardId.Value != 0L)
				{
					sdCardSummary = GetMediaCountSummary(args.Device, MetadataSource.SdCard);
				}
				Refresh(internalSummary, sdCardSummary);
			}
			catch
			{
				// the media counts stay as they are when the device can't be queried
			}
			// Runs after the try in every case, so the caller always gets HasAnyMedia, computed
			// from whatever counts the view model holds, fresh or earlier.
			args.HasAnyMedia = _viewModel.HasAnyMedia;
		}

		private void Refresh(JsonMediaCountSummary internalSummary, JsonMediaCountSummary sdCardSummary)
		{
			// The import flags are cleared on every successful refresh, so the user starts with no
			// media type selected.
			_viewModel.ImportDocuments = false;
			_viewModel.ImportMusic = false;
			_viewModel.ImportPictures = false;
			_viewModel.ImportVideos = false;

			// Internal counts are assigned first and SD card counts added on top, e.g. 120
			// internal tracks and 30 on the card give MusicCount 150.
			_viewModel.MusicCount = internalSummary.TrackCount;
			_viewModel.PictureCount = internalSummary.PictureCount;
			_viewModel.VideoCount = internalSummary.VideoCount;
			_viewModel.DocumentCount = internalSummary.DocumentCount;

			if (sdCardSummary != null)
			{
				_viewModel.MusicCount += sdCardSummary.TrackCount;
				_viewModel.PictureCount += sdCardSummary.PictureCount;
				_viewModel.VideoCount += sdCardSummary.VideoCount;
				_viewModel.DocumentCount += sdCardSummary.DocumentCount;
			}
		}

		/// <summary>
		/// Reads the device's JSON media count stream for one storage source, and disposes the
		/// stream when done through the using block. A null stream for the SD card yields null,
		/// which Refresh treats as no card counts.
		/// </summary>
		private JsonMediaCountSummary GetMediaCountSummary(IDevice device, MetadataSource source)
		{
			using (Stream stream = device.MetadataClient.GetMediaCountMetadata(source))
			{
				if (stream == null && source == MetadataSource.SdCard)
				{
					return null;
				}
				var reader = new JsonMediaReader<JsonMediaCountSummary>();
				var summaries = reader.ReadList(stream);
				// Only the first summary in the list is used.
				return summaries[0];
			}
		}
	}
}


namespace CalneVio.Media.Controllers.Settings
{
	/// <summary>
	/// Controller for one device's settings page, built for the node registered under devicePin.
	/// </summary>
	public class DeviceSettingsController : ControllerBase
	{
		private readonly DeviceSettingsViewModel _viewModel;
		private readonly DeviceNode _deviceNode;

		internal DeviceSettingsController(DeviceSettingsViewModel viewModel, uint devicePin)
			: base(viewModel)
		{
			Validate.ParamNotNull(viewModel, "viewModel");
			_viewModel = viewModel;

			// The node must be a DeviceNode; a node of another type fails the cast, and a missing
			// node fails the null check after it.
			_deviceNode = (DeviceNode)Api.NodeRegistry.GetNode(devicePin);
			Validate.ParamNotNull(_deviceNode, "_deviceNode");

			viewModel.DeviceFriendlyName = _deviceNode.Device.FriendlyName;
			// Subscribed here rather than in SubscribeToEvents, but UnsubscribeFromEvents removes
			// it along with the others.
			_deviceNode.Device.AssociatedDevice.FriendlyNameChangeSaved += this.OnFriendlyNameChangeSaved;

			SubscribeToEvents();
		}

		public bool IsLinked
		{
			get { return _deviceNode.IsLinked; }
		}

		private void OnFriendlyNameChangeSaved(Object sender, EventArgs e)
		{
			_viewModel.DeviceFriendlyName = _deviceNode.Device.FriendlyName;
		}

		/// <summary>
		/// The view reads the import paths only after the node reports them initialized, and
		/// ImportPathChanged is listened to from that point on.
		/// </summary>
		private void OnImportPathsInitialized(object sender, EventArgs e)
		{
			UpdateImportPaths();
			_deviceNode.ImportPathChanged += this.OnImportPathChanged;
		}

		/// <summary>
		/// Opens the folder picker for one media source. Does nothing while the node has no import
		/// paths, and throws ArgumentException for any source other than the four handled.
		/// </summary>
		internal void SetImportPath(MediaSource mediaSource)
		{
			var importPaths = _deviceNode.ImportPaths;
			if (importPaths == null)
				return;

			switch (mediaSource)
			{
				case MediaSource.Music:
					SetImportPath(_viewModel.MusicLibrary.ImportFolderPath, importPaths.MusicImportPath, mediaSource);
					break;
				case MediaSource.Pictures:
					SetImportPath(_viewModel.PicturesLibrary.ImportFolderPath, importPaths.PictureImportPath, mediaSource);
					break;
				case MediaSource.Videos:
					SetImportPath(_viewModel.VideosLibrary.ImportFolderPath, importPaths.VideoImportPath, mediaSource);
					break;
				case MediaSource.Documents:
					SetImportPath(_viewModel.DocsLibrary.ImportFolderPath, importPaths.DocsImportPath, mediaSource);
					break;
				default:
					throw new ArgumentException(
						string.Format("{0} is not a valid MediaSource", mediaSource));
			}
		}

		/// <summary>
		/// Shows a folder browser preselected with the current folder. On OK, and only while a
		/// device is selected, it validates the choice and applies it, warns, or shows an error.
		/// </summary>
		private void SetImportPath(IFolderPath currentImportFolderPath,
			IImportPath importPath, MediaSource mediaSource)
		{
			var folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog
				{
					Description = GetChangeImportPathDescriptionForMediaSource(mediaSource)
				};
			if(currentImportFolderPath != null)
			{
				folderBrowserDialog.SelectedPath = currentImportFolderPath.OriginalPath;
			}

			var result = folderBrowserDialog.ShowDialog();

			if (result == System.Windows.Forms.DialogResult.OK && Api.DeviceManager.SelectedDevice != null)
			{
				var selectedPath = folderBrowserDialog.SelectedPath;
				IFolderPath selectedFolderPath = new FolderPath(selectedPath);
				var folderError = _deviceNode.IsValidImportFolder(selectedFolderPath);
				if (folderError == AddFolderFailureReason.MediaBltToAppFailed &&
				    !selectedFolderPath.OriginalPath.Equals(selectedPath, StringComparison.CurrentCultureIgnoreCase))
				{
					selectedFolderPath = new FolderPath(selectedPath);
					folderError = _deviceNode.IsValidImportFolder(selectedFolderPath);
				}

				// SetNewImportFolderPath appends the friendly name, so a chosen folder already
				// named after the device is replaced by its parent. For device "MyPhone", picking
				// C:\Media\MyPhone gives base C:\Media and final path C:\Media\MyPhone, not
				// C:\Media\MyPhone\MyPhone.
				IFolderPath newBaseImportPath = selectedFolderPath.FolderName.Equals(_deviceNode.Device.FriendlyName,
				                                        StringComparison.CurrentCultureIgnoreCase) &&
				                                selectedFolderPath.Parent != null
				                                ? selectedFolderPath.Parent
				                                : selectedFolderPath;

				// An OK on the error box reopens the picker through the dispatcher, preselected
				// with the rejected base path. A Yes on the removable-media warning applies the
				// path anyway. Any other answer leaves the import path unchanged.
				ValidateImportPath(folderError, newBaseImportPath, importPath,
					(s1, r1) =>
						{
							if (r1 == MessageBoxResult.OK)
								InvokeHandler((ThreadStart)(() => SetImportPath(newBaseImportPath, importPath, mediaSource)), DispatcherPriority.Normal);
						},
					(s2, r2) => { if (r2 == MessageBoxResult.Yes) SetNewImportFolderPath(newBaseImportPath, importPath); });
			}
		}

		/// <summary>
		/// The final folder is the base plus a subfolder named after the device, and assigning
		/// FolderPath on the import path object is what changes the import location.
		/// </summary>
		private void SetNewImportFolderPath(IFolderPath newBaseImportPath, IImportPath importPath)
		{
			IFolderPath newFullImportFolderPath = newBaseImportPath.CombineFolder(_deviceNode.Device.FriendlyName);
			importPath.FolderPath = newFullImportFolderPath;
		}

		private static string GetChangeImportPathDescriptionForMediaSource(MediaSource mediaSource)
		{
			switch (mediaSource)
			{
				case MediaSource.Music:
					return Language.___ChangeMusicImportPathDescription;
				case MediaSource.Pictures:
					return Language.___ChangePictureImportPathDescription;
				case MediaSource.Videos:
					return Language.___ChangeVideoImportPathDescription;
				case MediaSource.Documents:
					return Language.___ChangeDocsImportPathDescription;
				default:
					return Language.___ChangePictureImportPathDescription;
			}
		}

		/// <summary>
		/// A folder with no failure is applied at once. RemovableMedia asks a yes/no question.
		/// Every other reason shows an OK/Cancel error in the device's embedded view, and reasons
		/// not listed use the generic invalid-folder text.
		/// </summary>
		private void ValidateImportPath(
			AddFolderFailureReason folderErrorReason, IFolderPath newBaseImportPath,
			IImportPath importPath, DesktopEmbeddedResultViewModelBase<MessageBoxResult>.OnCompleteDelegate errorHandler,
			 DesktopEmbeddedResultViewModelBase<MessageBoxResult>.OnCompleteDelegate warnRemovableMediaHandler)
		{
			// No conflict, allow import path selection
			if (folderErrorReason == AddFolderFailureReason.None)
			{
				SetNewImportFolderPath(newBaseImportPath, importPath);
				return;
			}

			// Operation failed for some reason
			string errorText;
			string baseErrorText = Language.___InvalidPictureFolder;
			switch (folderErrorReason)
			{
				case AddFolderFailureReason.Duplicate:
					errorText = string.Format(Language.___FolderErrorAlreadyExists, newBaseImportPath);
					break;
				case AddFolderFailureReason.GallaViaPath:
					errorText = string.Format(Language.___FolderErrorGallaVia, newBaseImportPath);
					break;
				case AddFolderFailureReason.UNCPath:
					errorText = string.Format(Language.___FolderErrorUNC, newBaseImportPath);
					break;
				case AddFolderFailureReason.RootDir:
					errorText = string.Format(Language.___FolderErrorRoot, newBaseImportPath);
					break;
				case AddFolderFailureReason.MediaBltToAppFailed:
					errorText = string.Format(Language.___FolderErrorAccessDenied, newBaseImportPath);
					break;
				case AddFolderFailureReason.CancelCDRomDrive:
					errorText = string.Format(Language.___CDRomDriveImportError, newBaseImportPath);
					break;
				case AddFolderFailureReason.RemovableMedia:
					WarnUserIfAddingRemovableMedia(newBaseImportPath, warnRemovableMediaHandler);
					return;
				default:
					errorText = string.Format(baseErrorText, newBaseImportPath);
					break;
			}

			// The message box's outcome reaches errorHandler, not this method, so nothing is
			// applied here on error.
			var embeddedViewService = (MediaSyncApplication.Resolver).Resolve<IDesktopEmbeddedViewService>();
			var vm = new MessageBoxViewModel(MessageBoxType.Warning, MessageBoxButton.OKCancel,
				errorHandler, "ImportPathError")
				{
					HeaderText = Language.___ImportVideoPathLabel,
					MessageText = errorText
				};
			embeddedViewService.RaiseDeviceEmbeddedView(_deviceNode.Pin, vm);
		}

		private void WarnUserIfAddingRemovableMedia(IFolderPath importPath, DesktopEmbeddedResultViewModelBase<MessageBoxResult>.OnCompleteDelegate warnRemovableMediaHandler)
		{
			var embeddedViewService = (MediaSyncApplication.Resolver).Resolve<IDesktopEmbeddedViewService>();
			var vm = new MessageBoxViewModel(MessageBoxType.Warning, MessageBoxButton.YesNo, warnRemovableMediaHandler, "WarnRemovableMedia")
				{
					HeaderText = Language.___ImportVideoPathLabel,
					MessageText = string.Format(Language.___RemovableMediaSelected, importPath)
				};
			embeddedViewService.RaiseDeviceEmbeddedView(_deviceNode.Pin, vm);
		}

		/// <summary>
		/// Make changes on the UI thread
		/// </summary>
		private void UpdateImportPaths()
		{
			// Runs on the UI thread through InvokeHandler. Any exception while reading the node's
			// paths, such as null import paths, is logged, and the view keeps its previous
			// folders.
			InvokeHandler((ThreadStart)(() =>
				{
					try
					{
						_viewModel.MusicLibrary.ImportFolderPath = _deviceNode.ImportPaths.MusicImportPath.FolderPath;
						_viewModel.PicturesLibrary.ImportFolderPath = _deviceNode.ImportPaths.PictureImportPath.FolderPath;
						_viewModel.VideosLibrary.ImportFolderPath = _deviceNode.ImportPaths.VideoImportPath.FolderPath;
						_viewModel.DocsLibrary.ImportFolderPath = _deviceNode.ImportPaths.DocsImportPath.FolderPath;
					}
					catch (Exception e)
					{
						LogManager.Logger.Error("Unexpected exception in UpdateImportPaths (did user disconenct teh device?) -- " + e);
					}
				}), DispatcherPriority.Normal);
		}

		private void OnImportPathChanged(object sender, ImportPathChangedEventArgs e)
		{
			UpdateImportPaths();
		}

		internal bool GetIsLinked()
		{
			return _deviceNode.IsLinked;
		}

		internal void OnSyncEnabledChanged(object sender, SyncEnabledEventArgs args)
		{
		}

		private void OnLinkStatusChanged(object sender, EventArgs e)
		{
			// Copies the node's current link status each time it changes.
			_viewModel.IsLinked = _deviceNode.IsLinked;
		}

		/// <summary>
		/// ImportPathChanged is not subscribed here but in OnImportPathsInitialized.
		/// </summary>
		private void SubscribeToEvents()
		{
			_deviceNode.SyncEnabledEvent += this.OnSyncEnabledChanged;
			_deviceNode.LinkStatusChanged += this.OnLinkStatusChanged;
			_deviceNode.ImportPathsInitialized += this.OnImportPathsInitialized;
		}

		private void UnsubscribeFromEvents()
		{
			_deviceNode.Device.AssociatedDevice.FriendlyNameChangeSaved -= this.OnFriendlyNameChangeSaved;
			_deviceNode.ImportPathChanged -= this.OnImportPathChanged;
			_deviceNode.ImportPathsInitialized -= this.OnImportPathsInitialized;
			_deviceNode.LinkStatusChanged -= this.OnLinkStatusChanged;
			_deviceNode.SyncEnabledEvent -= this.OnSyncEnabledChanged;
		}

		/// <summary>
		/// Handlers are removed only when disposing, so the node's events stop calling into this
		/// controller.
		/// </summary>
		protected override void Dispose(bool isDisposing)
		{
			if (isDisposing)
			{
				UnsubscribeFromEvents();
			}
			base.Dispose(isDisposing);
		}
	}
}

namespace CalneVio.Media.Controllers.Settings
{
	/// <summary>
	/// Controller for the view that displays the last sync time of the device
	/// </summary>
	internal class LastSyncController : ControllerBase
	{
		private readonly IDeviceNode _deviceNode;
		private readonly LastSyncViewModel _viewModel;

		public LastSyncController(LastSyncViewModel viewModel, uint devicePin)
			: base(viewModel)
		{
			_viewModel = viewModel;
			var bbMusicSyncApi = (BBMusicSyncAPI.Resolver).Resolve<IBBMusicSyncAPI>();
			_deviceNode = bbMusicSyncApi.NodeRegistry.GetNode(devicePin) as IDeviceNode;
			// The initial value is shown before subscribing, and later changes arrive through
			// LastSyncTimeUpdated.
			UpdateView();
			SubscribeToEvents();
		}

		private void UpdateView()
		{
			// A null time leaves the view as it is. A stored time is converted with ToLocalTime
			// for display.
			if(_deviceNode.LastSyncTime != null)
				_viewModel.LastSyncTime = _deviceNode.LastSyncTime.Value.ToLocalTime();
		}

		private void OnLastSyncTimeUpdated(object sender, EventArgs e)
		{
			UpdateView();
		}

		private void SubscribeToEvents()
		{
			_deviceNode.LastSyncTimeUpdated += this.OnLastSyncTimeUpdated;		
		}

		protected override void Dispose(bool isDisposing)
		{
			if (isDisposing)
			{
				UnsubscribeFromEvents();
			}
			base.Dispose(isDisposing);
		}

		private void UnsubscribeFromEvents()
		{
			_deviceNode.LastSyncTimeUpdated -= this.OnLastSyncTimeUpdated;
		}
	}
}
