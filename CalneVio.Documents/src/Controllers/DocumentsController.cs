/*
 * Drives the documents view for a connected device: it turns device connect and disconnect events
 * into loaded drive lists, a chosen starting folder and the folder listing shown to the user. It
 * also routes drops, clipboard cut, copy and paste, rename, delete and new-folder requests to the
 * copy and rename helpers. After each of these it patches the view model's FolderContents
 * collection directly or reloads it. Every change to that collection made here happens under one
 * lock. Folder loads run as cancellable tasks on a dedicated runner pool and only publish their
 * results if the same folder is still selected when they finish.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;
using System.Windows;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;
using Torrora.Common.Filesystem.Shell;
using CalneVio.Common.Commands;
using CalneVio.Common.Dialogs;
using CalneVio.Common.Events;
using CalneVio.Common.Resources;
using CalneVio.Common.Utils;
using CalneVio.Common.ViewModel;
using CalneVio.Documents.Utility;
using CalneVio.Documents.ViewModel;
using CalneVio.Services.Tasks;
using CalneVio.Services.Tasks.Exceptions;
using CalneVio.Services.Tasks.Runner;
using Torrora.Media.Device;
using IDataObject = System.Runtime.InteropServices.ComTypes.IDataObject;

namespace CalneVio.Documents.Controllers
{
	/// <summary>
	/// The constructor subscribes to device events, so Dispose must run to detach the handlers and
	/// release the runner pool.
	/// </summary>
	internal class DocumentsController : DocumentsFeatureController
	{
		/// <summary>
		/// The lock object for changes to the folder content collection.
		/// </summary>
		private readonly object _folderContentLock = new object();
		
		/// <summary>
		/// Handles clipboard and drag operations whose other end is the desktop shell, and reports
		/// each result code through a callback.
		/// </summary>
		private readonly DesktopFileCopyHelper _desktopFileCopyHelper;
		/// <summary>
		/// Runs copy, move and delete operations on device paths and owns clipboard clearing and
		/// the helper dialogs.
		/// </summary>
		private readonly DeviceFileCopyHelper _deviceFileCopyHelper;
		private readonly DeviceRenameHelper _deviceRenameHelper;
		private readonly DialogMessageNotifier _dialogMessageNotifier;
		private readonly DocumentsConfigInfoHelper _documentsConfigInfoHelper;
		private readonly DocumentsViewModel _viewModel;
		/// <summary>
		/// Every folder load is scheduled on this pool, which is built with a size of 1 and a
		/// MostRecentOnlyWorkFactory.
		/// </summary>
		private readonly RunnerPool _loadFolderContentRunnerPool;
		
		internal DocumentsController(DocumentsViewModel viewModel)
			: base(viewModel, DocumentsApplication.Application.DeviceService)
		{
			_viewModel = viewModel;
			_deviceFileCopyHelper = new DeviceFileCopyHelper(viewModel);
			_desktopFileCopyHelper = new DesktopFileCopyHelper(viewModel);
			_deviceRenameHelper = new DeviceRenameHelper();
			_documentsConfigInfoHelper = new DocumentsConfigInfoHelper();
			_dialogMessageNotifier = DocumentsApplication.Application.UnityContainer.Resolve<DialogMessageNotifier>();
			// Uses a NullThrottler, so scheduled loads are not throttled by the pool.
			_loadFolderContentRunnerPool = new RunnerPool("Files_Load_Folder_Content", 1,
			                                              new MostRecentOnlyWorkFactory(new LoadFolderContentWorkFilter()),
			                                              new NullThrottler());

			// The handlers attached here read IsEnabled and the view model, so they are attached
			// only after every field is assigned.
			SubscribeToEvents();
		}
		
		/// <summary>
		/// Read fresh from the device service on each access and null when no device is present, so
		/// callers check it every time rather than caching it.
		/// </summary>
		internal IGallaViaInfo CurrentDevice {
			get {
				IDeviceService deviceService = DocumentsApplication.Application.DeviceService;
				return deviceService.CurrentDevice;
			}
		}
		
		internal DocumentsConfigInfoHelper DocumentsConfigInfoHelper {
			get {
				return _documentsConfigInfoHelper;
			}
		}
		
		#region events methods
		
		/// <summary>
		/// Returns false when no drive was viewed yet, or when the new drive has the same internal
		/// or external kind as the last one; for example, last External with a new internal drive
		/// gives true.
		/// </summary>
		internal bool IsDriveChanging(IGallaViaDriveInfo newDrive) {
			if (_documentsConfigInfoHelper.LastViewedDrive == LastViewedDrive.Null
			    || newDrive.Internal && _documentsConfigInfoHelper.LastViewedDrive == LastViewedDrive.Internal
			    || !newDrive.Internal && _documentsConfigInfoHelper.LastViewedDrive == LastViewedDrive.External) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// The argument is copied into a list first so it can be counted and indexed; an empty
		/// input returns before any dialog is shown.
		/// </summary>
		internal void DeleteDeviceFilesPrompt(IEnumerable<IFullPath> fullPaths) {
			IList<IFullPath> pathsToBeDeleted = new List<IFullPath>(fullPaths);

			if (pathsToBeDeleted.Count == 0) {
				return;
			}
			// The dialog names the first item: a file name, a folder name, or a generic label for
			// any other path type; with more than one item it shows the count instead.
			string fileName;
			if (pathsToBeDeleted[0] is IFilePath) {
				fileName = ((IFilePath)pathsToBeDeleted[0]).FileName;
			} else {
				fileName = (pathsToBeDeleted[0] is IFolderPath) ?((IFolderPath)pathsToBeDeleted[0]).FolderName : Language.Item;
			}
			string message = pathsToBeDeleted.Count > 1 ? String.Format(Language.ConfirmItemsDeleteFormat1, pathsToBeDeleted.Count) : String.Format(Language.ConfirmItemDeleteFormat1, fileName);

			DialogMessageNotifier dialogMessageNotifier = DocumentsApplication.Application.UnityContainer.Resolve<DialogMessageNotifier>();
			DesktopMessageBoxViewModel messageBoxViewModel = new DesktopMessageBoxViewModel(MessageBoxButton.YesNo) {
				MessageText = Language.ConfirmDelete,
				ExplanationText = message,
				Image = "/CalneVio.Common;Component/Resources/warning.png"
			};
			MessageBoxResult result = dialogMessageNotifier.RaiseDesktopMessageBox(messageBoxViewModel);
			if (result == MessageBoxResult.Yes) {
				// Deletion runs only on Yes, but the folder is reloaded whichever button was
				// chosen.
				_deviceFileCopyHelper.DeleteDeviceFiles(fullPaths);
			}
			RefreshFolderData();
		}

		/// <summary>
		/// Needs at least one path and a selected folder; otherwise the user gets an error dialog
		/// and nothing is transferred.
		/// </summary>
		internal void OnFilesDropped(IEnumerable<string> filePaths) {
			if (filePaths.Count() > 0 && _viewModel.SelectedPath != null) {
				// A folder under the drop point takes priority over the folder being viewed.
				IFolderPath targetFolder = _viewModel.DropFolderPath ?? _viewModel.SelectedPath;

				// Paths are sorted so the volume test below always uses the alphabetically first
				// path, not whichever came first in the drop.
				List<FullPath> droppedFiles = filePaths.OrderBy(path => path).Select(path => new FullPath(path)).ToList();
				// The first path alone decides the effect: dropped from the same volume as the
				// target means Move, from anywhere else means Copy.
				DropEffect operation = droppedFiles[0].Volume.Equals(targetFolder.Volume) ? DropEffect.Move : DropEffect.Copy;

				// If any dropped path fails to read its attributes with an IOException, the whole
				// batch is passed on as DropEffect.None.
				operation = droppedFiles.Any(droppedFile => {
					try {
						droppedFile.GetPathAttributes();
					} catch (IOException) {
						return true;
					}
					return false;
				}) ? DropEffect.None : operation;

				CopyOrMoveFiles(droppedFiles.Cast<object>().ToList(), operation, targetFolder);
			} else {
				DesktopMessageBoxViewModel dmbViewModel = new DesktopMessageBoxViewModel();
				string messageText = Language.ItemCannotBeCopied;
				dmbViewModel.MessageText = Language.FilesNotTransferredLabel;
				dmbViewModel.ExplanationText = messageText;
				dmbViewModel.Image = "/CalneVio.Common;Component/Resources/error.png";
				dmbViewModel.SetDialogStyle(DialogStyle.FilesTransfer);
				_dialogMessageNotifier.RaiseDesktopMessageBoxAsync(dmbViewModel, null);
			}
		}

		/// <summary>
		/// Nothing happens unless the helper accepts the target folder.
		/// </summary>
		private void CopyOrMoveFiles(IList<object> droppedFiles, DropEffect dropEffect, IFolderPath targetFolderPath) {
			if(_deviceFileCopyHelper.ValidateDocumentPath(targetFolderPath, null)) {
				IDictionary<CutCopyItemStatus, IDictionary<IFullPath, UIPathItem>> itemStatusDictionary = _deviceFileCopyHelper.CopyOrMoveFiles(droppedFiles, dropEffect, targetFolderPath);
				// If the device went away during the transfer, the view is left alone rather than
				// patched.
				if (!_viewModel.IsDeviceConnected) {
					return;
				}
				// Indexes both status keys directly, so it relies on the helper always returning
				// Copied and Cut entries; the dictionary indexer throws if one is missing.
				AddFolderContent(itemStatusDictionary[CutCopyItemStatus.Copied].Values, false);
				// Copied items are added without a memory bar refresh, while this removal
				// refreshes it, so the bar is updated once per transfer.
				RemoveFolderContent(itemStatusDictionary[CutCopyItemStatus.Cut].Values);
				SelectItems(itemStatusDictionary[CutCopyItemStatus.Copied].Values);
				_viewModel.UpdateSelectedPathTrail();
			}
		}

		/// <summary>
		/// Replaces the selection with a new collection instead of changing the existing one.
		/// </summary>
		private void SelectItems(IEnumerable<UIPathItem> itemsToSelect) {
			SafeObservableCollection<UIPathItem> selectedItems = new SafeObservableCollection<UIPathItem>(itemsToSelect);
			_viewModel.SelectedItems = selectedItems;
		}

		internal IDataObject OnFilesDragged() {
			// Copy and Link are both offered to the drop target, and any failure code is passed to
			// HandleTransferResult.
			return _desktopFileCopyHelper.CopyDraggedFiles(null, (fullPaths, copyResult) => HandleTransferResult(copyResult), DragDropEffects.Copy | DragDropEffects.Link);
		}

		/// <summary>
		/// Maps a Win32 result code to a message. Success, 1 and cancellation return with no
		/// dialog; any other code falls through to the generic copy-failed text.
		/// </summary>
		private void HandleTransferResult(int copyResult) {
			string message;
			switch (copyResult) {
				case Win32ErrorCode.ERROR_SUCCESS:
				case 1:
				case Win32ErrorCode.ERROR_CANCELLED:
					return;
					
				case Win32ErrorCode.ERROR_ACCESS_DENIED:
					message = Language.___AccessDeniedMessage;
					break;
				case Win32ErrorCode.ERROR_PATH_NOT_FOUND:
				case Win32ErrorCode.ERROR_FILE_NOT_FOUND:
					message = Language.___FileOrFolderMissingMessage;
					break;
				case Win32ErrorCode.ERROR_SHARING_VIOLATION:
					message = Language.___FileInUseMessage;
					break;
				default:
					message = Language.___CopyFailedMessage;
					break;
			}
			DesktopMessageBoxViewModel dmbViewModel = new DesktopMessageBoxViewModel();
			dmbViewModel.MessageText = Language.___ErrorCopyingFileOrFolder;
			dmbViewModel.ExplanationText = message;
			dmbViewModel.Image = "/CalneVio.Common;Component/Resources/error.png";
			dmbViewModel.SetDialogStyle(DialogStyle.FilesTransfer);
			// The folder is reloaded only after the user closes the dialog, through the callback
			// passed here.
			_dialogMessageNotifier.RaiseDesktopMessageBoxAsync(dmbViewModel, RefreshFoldersInView);
		}
		
		private void RefreshFoldersInView(MessageBoxResult result) {
			RefreshFolderData();
		}

		/// <summary>
		/// A stored last-viewed folder is resolved against the drive's media root. With none
		/// stored, the drive's documents folder is used and its path is saved as the new
		/// last-viewed folder.
		/// </summary>
		internal IFolderPath TryGetInitialDocumentFolder() {
			IGallaViaDriveInfo drive = _viewModel.SelectedVolumeViewModel.MetadataAsT;
			IFolderPath node;
			if (String.IsNullOrEmpty(_documentsConfigInfoHelper.LastViewedFolder)) {
				node = drive.MediaPaths.DocumentsFolderPath;
				_documentsConfigInfoHelper.LastViewedFolder = node.OriginalPath;
			} else {
				node = drive.RootFolderPathForMedia.Combine<IFolderPath>(_documentsConfigInfoHelper.LastViewedFolder);
			}

			// Climbs toward the root while the folder is missing, is the sample folder, or passes
			// the IsAncestor test against the sample folder; for example, a stored "Docs/Old/Gone"
			// whose last part was deleted ends at "Docs/Old".
			while (node != null && (!node.Exists || node.Equals(drive.MediaPaths.SampleFolderPath) || FolderPath.IsAncestor(node, drive.MediaPaths.SampleFolderPath))) {
				node = node.Parent;
			}
			// If the climb runs past the top, the drive's media root is used.
			return node ?? drive.RootFolderPathForMedia;
		}

		#endregion 
		
		#region commands methods

		/// <summary>
		/// After a successful copy, every visible item has its cut mark cleared, because the list
		/// passed in is the whole folder contents.
		/// </summary>
		internal void OnFilesCopy() {
			bool result = _desktopFileCopyHelper.CutCopyFiles(null, (fullPaths, copyResult) => HandleTransferResult(copyResult), DragDropEffects.Copy | DragDropEffects.Link);
			if (result) {
				SetCutState(_viewModel.FolderContents, false);
			}
		}
		
		public void OnCancelCut() {
			SetCutState(_viewModel.FolderContents, false);
			_deviceFileCopyHelper.ClearClipboard(false);
		}

		/// <summary>
		/// The source files are not deleted here; CutAfterPaste deletes them once the desktop
		/// reports that the paste succeeded.
		/// </summary>
		internal void OnFilesCut() {
			bool result = _desktopFileCopyHelper.CutCopyFiles(null, CutAfterPaste, DragDropEffects.Move);
			if (result) {
				SetCutState(_viewModel.SelectedItems, true);
			}
		}

		/// <summary>
		/// On success it deletes the device originals, reloads the folder and clears the clipboard;
		/// on any failure the originals stay and the error is reported.
		/// </summary>
		private void CutAfterPaste(IEnumerable<IFullPath> fullPaths, int result) {
			if (result == Win32ErrorCode.ERROR_SUCCESS) {
				_deviceFileCopyHelper.DeleteDeviceFiles(fullPaths);
				RefreshFolderData();
				_deviceFileCopyHelper.ClearClipboard(false);
			} else {
				HandleTransferResult(result);
			}
		}
		
		/// <summary>
		/// Items in the given list get the given state and every other visible item gets the
		/// opposite. With the full folder list and false, all marks are cleared; with the selection
		/// and true, only the selection is marked as cut.
		/// </summary>
		private void SetCutState(IList<UIPathItem> items, bool state) {
			lock (_folderContentLock) {
				foreach (UIPathItem item in _viewModel.FolderContents) {
					item.IsCut = items.Contains(item) ? state : !state;
				}
			}
		}
		
		/// <summary>
		/// Pastes files from the desktop clipboard to <paramref name="folderPath"/> on the device.
		/// </summary>
		/// <param name="folderPath"></param>
		internal void OnPaste(IFolderPath folderPath) {
			DropEffect files_copyEffect;
			// The copy or move effect comes from the clipboard data together with the file list.
			IList<object> files = ClipboardDataObject.GetFilesFromClipboard(out files_copyEffect);
			
			if (files == null || files.Count == 0) {
				return;
			}
			// A null argument means paste into the folder currently being viewed.
			IFolderPath targetFolderPath = folderPath ?? _viewModel.SelectedPath;				

			CopyOrMoveFiles(files, files_copyEffect, targetFolderPath);
			SetCutState(_viewModel.FolderContents, false);
			// A moved set of files is no longer on the clipboard afterwards, so it cannot be
			// pasted a second time.
			if (files_copyEffect == DropEffect.Move) {
				_deviceFileCopyHelper.ClearClipboard(true);
			}
		}

		/// <summary>
		/// Clipboard access can throw ExternalException; that is logged and treated as paste being
		/// unavailable.
		/// </summary>
		internal bool IsPasteEnabled() {
			bool isEnabled = false;
			try {
				isEnabled = _deviceFileCopyHelper.IsPasteEnabled();
			} catch(ExternalException exception) {
				LogManager.FENRETOLogger.WriteExceptionToLog(exception, LogConstants.LOG_ID_IGNORED_EXCEPTION);
			}
			return isEnabled;
		}
		#endregion
			
		#region device methods

		/// <summary>
		/// Runs only the first time; later calls return at once because IsEnabled is already set.
		/// </summary>
		internal void EnableAndStart() {
			if (IsEnabled) {
				return;
			}
			IsEnabled = true;
			// IsEnabled must be set before this call, because LoadConfiguration returns
			// immediately while the controller is disabled.
			LoadConfiguration();
			DocumentsViewModel.RefreshDefaultDirectoryCommand.Execute(null);
		}
		
		private void OnDeviceDisconnect(object sender, EventArgs e) {
			// Dialogs are dismissed on the calling thread, while the view model reset and
			// clipboard clearing are queued through InvokeHandler.
			_deviceFileCopyHelper.DismissHelperDialogs();
			InvokeHandler(new ThreadStart(delegate { _viewModel.Reset(); }));
			InvokeHandler(new ThreadStart(delegate { _deviceFileCopyHelper.ClearClipboard(false); }));
		}

		/// <summary>
		/// Any exception is caught and shown as a status message, so a failure while initializing
		/// cannot escape the event handler.
		/// </summary>
		private void OnDeviceConnect(object sender, EventArgs e) {
			try {
				LoadConfiguration();
				// The starting folder is chosen only when this feature is both enabled and the
				// active one.
				if (IsEnabled && DocumentsApplication.Application.IsActiveFeature()) {
					InitializeDefaultPathAndVolume();
				}
			
			//This handler could throw an un-caught exception and crash the application
			} catch (Exception) {
				ShowUnexpectedErrorStatusMessage(Language.___UnexpectedErrorInitializing);
			}
		}
		
		/// <summary>
		/// The device is read before the enabled check, and the drive list is filled only for a
		/// non-null device.
		/// </summary>
		private void LoadConfiguration() {
			IGallaViaInfo device = CurrentDevice;

			if (!IsEnabled) {
				return;
			}
			if (device != null) {
				_documentsConfigInfoHelper.InitializeDocumentConfigurationInfo(device);
				// Volumes are added inside the InvokeHandler delegate, and the last-viewed folder
				// and drive are set up only after the loop has added every drive.
				InvokeHandler(new ThreadStart(delegate {
				                              	foreach (IGallaViaDriveInfo drive in device.Drives) {
														try {
															// Each volume entry is labelled with the root folder
															// of its media volume and runs DriveChangeCommand
															// with the drive as its parameter.
															_viewModel.Volumes.Add(new CommandViewModel<IGallaViaDriveInfo>(drive.RootFolderPathForMedia.Volume.RootFolder.ToString(), _viewModel.DriveChangeCommand, drive));
														} catch (DriveNotReadyException exception) {
															// volume letter which may have been mapped to drive content is no longer associated to it skip adding it 
															LogManager.FENRETOLogger.WriteExceptionToLog(exception, LogConstants.LOG_ID_IGNORED_EXCEPTION);
														}
													}
				                              	// Runs after the drive loop, once the configuration
				                              	// info above has been initialized.
				                              	_documentsConfigInfoHelper.InitializeLastViewedFolderAndDrive();
												}));

			}
		}


 		/// <summary>
 		/// Selects the last viewed (or a default) drive of the current device
 		/// and opens its initial document folder.
 		/// </summary>
 		internal void InitializeDefaultPathAndVolume() {
 			// IsDefaultPathAndVolumeInitialized makes this a one-time step; it stays false if
 			// there are no volumes yet, so a later call can try again.
 			IGallaViaInfo device = CurrentDevice;
 			if(device == null || _viewModel.IsDefaultPathAndVolumeInitialized) {
 				return;
 			}
			InvokeHandler(new ThreadStart(delegate {
				try {
                     // With no volumes loaded, the delegate does nothing at all.
                     if (_viewModel.Volumes.Count > 0) {
                         foreach (CommandViewModel<IGallaViaDriveInfo> vm in _viewModel.Volumes) {
                             // The first volume whose internal or external kind matches the last
                             // viewed drive wins; this branch sets the selection without calling
                             // OnVolumeChanged.
                             if ((vm.MetadataAsT.Internal && _documentsConfigInfoHelper.LastViewedDrive.Equals(LastViewedDrive.Internal)) || (!vm.MetadataAsT.Internal && _documentsConfigInfoHelper.LastViewedDrive.Equals(LastViewedDrive.External))) {
                                 _viewModel.IsDriveInternal = vm.MetadataAsT.Internal;
                                 _viewModel.SelectedVolumeViewModel = vm;
                                 IFolderPath selectedFolder = TryGetInitialDocumentFolder();
                                 _viewModel.OnFolderChanged(selectedFolder);
                                 _viewModel.IsDefaultPathAndVolumeInitialized = true;
                                 return;
                             }
                             // With no drive on record, the first external volume in the list is
                             // chosen, and OnVolumeChanged is raised for it.
                             if (_documentsConfigInfoHelper.LastViewedDrive == LastViewedDrive.Null && !vm.MetadataAsT.Internal) {
                                 _viewModel.SelectedVolumeViewModel = vm;
                                 _viewModel.OnVolumeChanged(_viewModel.SelectedVolumeViewModel);
                                 IFolderPath selectedFolder = TryGetInitialDocumentFolder();
                                 _viewModel.OnFolderChanged(selectedFolder);
                                 _viewModel.IsDefaultPathAndVolumeInitialized = true;
                                 return;
                             }
                         }

						// default drive not found select first drive (Should never happen, doing this as a fallback)
						_viewModel.SelectedVolumeViewModel = _viewModel.Volumes[0];
						// Reached only when no volume matched either rule; the first volume is
						// used with the same steps.
						_viewModel.IsDriveInternal = _viewModel.SelectedVolumeViewModel.MetadataAsT.Internal;
						_viewModel.OnVolumeChanged(_viewModel.SelectedVolumeViewModel);
						IFolderPath fallbackFolder = TryGetInitialDocumentFolder();
						_viewModel.OnFolderChanged(fallbackFolder);
						_viewModel.IsDefaultPathAndVolumeInitialized = true;
						return;
					}
				} 
				catch(IOException ioe) {
					//we just swallow the exception here because the next path change the user triggers should be handled properly
					LogManager.FENRETOLogger.WriteExceptionToLog(ioe, LogConstants.LOG_ID_IGNORED_EXCEPTION);
				}
			}));
		}
		
		/// <summary>
		/// Requires a selected volume. Drive space is refreshed on the calling thread before the
		/// new memory model is queued.
		/// </summary>
		internal void UpdateMemoryBarViewModel() {
			IGallaViaDriveInfo volume = _viewModel.SelectedVolumeViewModel.Metadata;
			volume.UpdateDriveInfo(SpaceNotifyPolicy.Full);
		  	InvokeHandler(new ThreadStart(delegate { _viewModel.MemoryModel = new DocumentsMemoryViewModel(Language.Documents, volume); }));		 
		}

		#endregion

		#region recurring events methods

		/// <summary>
		/// The folder is created on the device before it is listed, then shown in rename mode and
		/// selected. Any failure shows an error dialog.
		/// </summary>
		internal void CreateNewFolder() {
			try {
				IFolderPath folderPath = GetNewFolderPath(0);
				folderPath.EnsureExists();
				UIPathItem item = new UIPathItem(folderPath);
				IList<UIPathItem> items = new List<UIPathItem>();
				items.Add(item);
				AddFolderContent(items);
				item.IsInNameChangeMode = true;
				SelectItems(items);
			} catch (Exception) {
				MessageDialogBox.ShowMessage(Language.ProductName, Language.ErrorTitle,
				                             Language.ErrorUnableToAddNewFolder, MessageBoxImage.Exclamation,
				                             MessageBoxButton.OK);
			}
		}

		/// <summary>
		/// Tries the plain name and then numbered names until one does not exist; if "New Folder"
		/// and "New Folder (1)" exist, it returns "New Folder (2)".
		/// </summary>
		private IFolderPath GetNewFolderPath(int index) {
			string newFolder = index == 0 ? Language.NewFolder : String.Format("{0} ({1})", Language.NewFolder, index);

			IFolderPath folderPath = _viewModel.SelectedPath.Combine<IFolderPath>(newFolder);
			if (!folderPath.Exists)
			{
				return folderPath;
			}
			return GetNewFolderPath(index = index + 1);
		}

		/// <summary>
		/// Event handler. Renames a folder or file on the device.
		/// </summary>
		public void RenameFolderItem(UIPathItem uiPathItem) {
			// Exactly one of these casts is non-null for a file or folder item; the matching
			// branch below decides how the rename is done.
			IFilePath fileOldName = uiPathItem.FullPath as IFilePath;
			IFolderPath folderOldName = uiPathItem.FullPath as IFolderPath;
			UIPathItem newItem = uiPathItem;

			// On an empty name the item is rebuilt from its old path and no rename is attempted,
			// but it is still swapped back into the list below.
			if (IsNewItemNameValid(ref newItem, uiPathItem, fileOldName, folderOldName)) {
				// Rename the file
				if(fileOldName != null) {
					// A null result from the file rename keeps the current item.
					newItem = _deviceFileCopyHelper.RenameFile(uiPathItem, fileOldName) ?? newItem;
				}
			
				// Rename the folder
				if(folderOldName != null) {
					IGallaViaInfo device = CurrentDevice;
					if (device != null) {
						// Folder renames go through the rename helper and need a connected device;
						// without one, the item stays unchanged.
						newItem = _deviceRenameHelper.RenameFolder(uiPathItem, device);
					}
				}
			}

 			lock (_folderContentLock)
 			{
 				// The renamed item takes the old item's place in the list, so its position does
 				// not change.
 				int newItemIndex = _viewModel.FolderContents.IndexOf(uiPathItem);
 				if (newItemIndex > -1 && newItemIndex <= _viewModel.FolderContents.Count)
 				{
 					_viewModel.FolderContents.RemoveAt(newItemIndex);
 					_viewModel.FolderContents.Insert(newItemIndex, newItem);
	 				// An extra item left behind by the folder rename is appended to the listing,
	 				// and the helper is then reset.
	 				if (_deviceRenameHelper.EncryptedRemnantUiPath != null)
	 				{
	 					_viewModel.FolderContents.Add(_deviceRenameHelper.EncryptedRemnantUiPath);
						_deviceRenameHelper.Cleanup();
	 				}
 				}
 			}
		}

		/// <summary>
		/// Valid means only that the edited name is not empty; returns false after replacing
		/// newUiPathItem with a fresh item built from the old path.
		/// </summary>
		private bool IsNewItemNameValid(ref UIPathItem newUiPathItem, UIPathItem oldUiPathItem, IFilePath oldFilePath, IFolderPath oldFolderPath) {
			if (String.IsNullOrEmpty(oldUiPathItem.Name)) {
				if (oldFilePath != null) {
					newUiPathItem = new UIPathItem(oldFilePath);
				}
				if (oldFolderPath != null) {
					newUiPathItem = new UIPathItem(oldFolderPath);
				}

				return false;
			}
			return true;
		}
		
		internal void OpenFileInAssociatedApp(IFilePath filePath) {
			// Missing or null paths are ignored without any message.
			if (filePath != null && filePath.Exists) {
				ProcessHelper.StartProcess(filePath);
			}
		}

		/// <summary>
		/// Sets the loading flag before loading. For a selected folder the flag is cleared when the
		/// scheduled task completes; with no folder selected, the drives themselves are listed and
		/// the flag is cleared in the finally block.
		/// </summary>
		internal void RefreshFolderData() {
			_viewModel.IsLoading = true;

			if (_viewModel.SelectedPath != null) {
				LoadFolderContentForCurrentPath();
			} else {
				try {
					ClearCurrentFolderContents();
					foreach (CommandViewModel<IGallaViaDriveInfo> vm in _viewModel.Volumes) {
						lock (_folderContentLock) {
							IGallaViaDriveInfo drive = vm.MetadataAsT;
							_viewModel.FolderContents.Add(new UIPathItem(drive));
						}
					}
				} catch (DriveNotReadyException) {
					ClearCurrentFolderContents();
				} catch (IOException) {
					ClearCurrentFolderContents();
				} finally {
					_viewModel.IsLoading = false;
				}
			}
		}

		/// <summary>
		/// Clears through SyncInvokeHandler and also takes the lock, so the clear cannot interleave
		/// with adds or removes made elsewhere in this class.
		/// </summary>
		private void ClearCurrentFolderContents() {
			SyncInvokeHandler(
				delegate {
					lock (_folderContentLock) {
						_viewModel.FolderContents.Clear();
					}
				});
		}

		private void LoadFolderContentForCurrentPath() {
			// The task captures the folder at scheduling time; the delegate compares it with the
			// current selection before it publishes anything.
			LoadFolderContentTask foldersAndFilesAddTask = new LoadFolderContentTask(_viewModel.SelectedPath);
			foldersAndFilesAddTask.AddOperation(new Operation(delegate {
			                                                  	IFolderPath selectedPath = foldersAndFilesAddTask.SelectedPath;
			                                                  	// The old listing is cleared before enumeration
			                                                  	// starts, so a cancelled load leaves an empty view.
			                                                  	ClearCurrentFolderContents();
			                                                  	
			                                                  	List<UIPathItem> allChildren = new List<UIPathItem>();
			                                                  	
			                                                  	if (foldersAndFilesAddTask.IsCancelRequested) {
			                                                  		return;
			                                                  	}
			                                                  	//NOTE: we load all children (in the folder path) using FolderPath.GetAllChildren() - this will
			                                                  	//NOTE: us all of our folders and files but it might also include hidden/filtered ones.  We need
			                                                  	//NOTE: to call FilterItemsToAdd() before updating the FolderContents collection.
			                                                  	allChildren.AddRange(CreatePathItems(selectedPath.GetAllChildren(), foldersAndFilesAddTask));
			                                                  	if (foldersAndFilesAddTask.IsCancelRequested) {
			                                                  		return;
			                                                  	}
			                                                  	
			                                                  	IList<UIPathItem> itemsToAdd = FilterItemsToAdd(allChildren, foldersAndFilesAddTask);
																//WARNING: this is not 100% thread safe - if the path gets changed during the
																//WARNING: search for the children we currently will be updating the folder contents
			                                                  	if (!foldersAndFilesAddTask.IsCancelRequested && selectedPath.Equals(_viewModel.SelectedPath)) {
				                                                  	SyncInvokeHandler(
				                                                  		delegate {
				                                                  			lock (_folderContentLock) {
				                                                  				_viewModel.FolderContents.AddRange(itemsToAdd);
				                                                  			}
				                                                  		});
				                                                  	// The memory bar is refreshed only after a load that
				                                                  	// actually published its items.
				                                                  	UpdateMemoryBarViewModel();
																}
			                                                  }));
			// IsLoading is reset when the task completes, whether or not it published anything.
			foldersAndFilesAddTask.WhenComplete(new Operation(delegate { _viewModel.IsLoading = false; }));
			// On failure the handler empties the listing and clears the loading flag.
			foldersAndFilesAddTask.ExceptionDelegate = AddFolderContentExceptionHandler;
			_loadFolderContentRunnerPool.Schedule(foldersAndFilesAddTask);
		}

		/// <summary>
		/// Filters out any 'items' that should not be added to the current view's contents.
		/// </summary>
		/// <param name="items"></param>
		/// <param name="task"></param>
		/// <returns></returns>
		private IList<UIPathItem> FilterItemsToAdd(IEnumerable<UIPathItem> items, ICancelable task) {
			//by default no item is excluded
			Predicate<UIPathItem> shouldContentStoreFolderBeExcluded = delegate { return false; };
			
			//On the content store, the sample folder is hidden from the user
			if (Service.CurrentDevice.IsPathOnContentStore(_viewModel.SelectedPath)) {
				IGallaViaDriveInfo contentStoreDrive = Service.CurrentDevice.GetContentStoreDrive();
				shouldContentStoreFolderBeExcluded = uiPath => contentStoreDrive != null && uiPath.FullPath.Equals(contentStoreDrive.MediaPaths.SampleFolderPath);
			}
			
			// Cancellation is checked for each item, so items after a cancel request are left out
			// of the result.
			return items.Where(i => !task.IsCancelRequested && !shouldContentStoreFolderBeExcluded(i)).ToList();
		}

		/// <summary>
		/// Event fired in response to an unhandled exception in <see cref="LoadFolderContentForCurrentPath()"/>.
		/// </summary>
		/// <param name="exception">The exception.</param>
		/// <returns>Returns false since it does not handle the exception it was passed.</returns>
		/// <remarks>Propagates the exception.</remarks>
		private bool AddFolderContentExceptionHandler(Exception exception) {
			ClearCurrentFolderContents();
			_viewModel.IsLoading = false;
			return false;
		}

		/// <summary>
		/// Synchronized method that will remove from the view model collection and update the
		/// free space memory bar display.
		/// </summary>
		internal void RemoveFolderContent(IEnumerable<UIPathItem> items) {
			RemoveFolderContent(items, true);
		}

		/// <summary>
		/// Removes an item only if its path no longer exists and it is in the list, so a failed
		/// move leaves its source visible.
		/// </summary>
		internal void RemoveFolderContent(IEnumerable<UIPathItem> items, bool updateMemoryBar) {
			lock (_folderContentLock) {
				foreach (UIPathItem item in items) {
					if (!item.FullPath.Exists && _viewModel.FolderContents.Contains(item)) {
												_viewModel.FolderContents.Remove(item);
												}
				}
			}
			if (updateMemoryBar) {
				UpdateMemoryBarViewModel();
			}
		}

		/// <summary>
		/// Synchronized method that will add to both the list of files and the list of 
		/// folders in the view model as well as update the free space memory bar display.
		/// </summary>
		internal void AddFolderContent(IEnumerable<UIPathItem> items) {
			AddFolderContent(items, true);
		}
		
		/// <summary>
		/// Adds only items whose path exists and that are not already listed, so adding the same
		/// item twice adds it once.
		/// </summary>
		internal void AddFolderContent(IEnumerable<UIPathItem> items, bool updateMemoryBar) {
			lock (_folderContentLock) {
				_viewModel.FolderContents.AddRange(items.Where(i => i.FullPath.Exists && !_viewModel.FolderContents.Contains(i)));
			}
			if (updateMemoryBar) {
				UpdateMemoryBarViewModel();
			}
		}

		/// <summary>
		/// Stops at the first cancel request and returns the items built so far.
		/// </summary>
		private IEnumerable<UIPathItem> CreatePathItems(IEnumerable<IFullPath> paths, ICancelable task) {
			IList<UIPathItem> list = new List<UIPathItem>();

			foreach (IFullPath iFullPath in paths) {
				if (task.IsCancelRequested) {
					break;
				}

				UIPathItem item = null;
				IFilePath iFilePath = iFullPath as IFilePath;
				if (iFilePath != null) {
					// Files with the "$$" extension are deleted through DeleteFileCommand and
					// never listed; a failed delete is logged and the file is still skipped.
					if (iFilePath.FileExtension.Equals("$$")) {
						try {
							ApplicationCommands.DeleteFileCommand.Execute(iFilePath);
							continue;
						} catch (Exception ex) {
							LogManager.FENRETOLogger.WriteExceptionToLog(ex, LogConstants.LOG_ID_IGNORED_EXCEPTION);
							continue;
						}
					}
					item = new UIPathItem(iFilePath);
				} else {
					IFolderPath iFolderPath = iFullPath as IFolderPath;
					if (iFolderPath != null) {
						item = new UIPathItem(iFolderPath);
					}
				}

				// Paths that are neither files nor folders are skipped.
				if (item != null ) {
					// Each item is pre-initialized here, on the loading task, before it is added
					// to the list.
					item.PreInitialize();
					list.Add(item);
				}
			}

			return list;
		}

		#endregion

		#region status message methods
		/// <summary>
		/// Puts the view into its error condition with a status message that has no progress bar or
		/// connect-device image.
		/// </summary>
		internal void ShowUnexpectedErrorStatusMessage(string message) {
			InvokeHandler(new ThreadStart(delegate	{
				//shows error message but presents UI that the desktop still thinks the drive is available, if it wasn't the error condition message would be sent
				StatusMessageViewModel statusMsgViewModel = new StatusMessageViewModel {
					ShowProgressBar = false,
					ShowCentredHeadingStyle = false,
					ShowConnectDeviceImage = false,
					Title = Language.___UnspecifiedError,
					Message = message
				};
				_viewModel.IsErrorCondition = true;
				_viewModel.StatusMessage = statusMsgViewModel;
			}));
		}
		#endregion

		#region private/shared methods
		/// <summary>
		/// Both handlers are attached in the constructor and detached in Dispose through
		/// UnsubscribeToEvents.
		/// </summary>
		private void SubscribeToEvents() {
			IDeviceService device = DocumentsApplication.Application.DeviceService;
			
			//subscribe internal device event handlers
			device.DeviceDisconnected += OnDeviceDisconnect;
			device.DeviceConnected += OnDeviceConnect;
		}
		
		private void UnsubscribeToEvents() {
			IDeviceService device = DocumentsApplication.Application.DeviceService;

			// unsubscribe internal device event handlers
			device.DeviceDisconnected -= OnDeviceDisconnect;
			device.DeviceConnected -= OnDeviceConnect;
		}
		
		#region IDisposable members
		/// <summary>
		/// Only the disposing path detaches the device handlers and disposes the runner pool;
		/// finalization skips both.
		/// </summary>
		protected override void Dispose(bool disposing) {
			base.Dispose(disposing);

			if (disposing) {
				// unsubscribe from events
				UnsubscribeToEvents();
				_loadFolderContentRunnerPool.Dispose();
			}
		}
		#endregion
			
		#endregion
		
	}
}
