using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

using System.Windows;
using System.Windows.Threading;

using Torrora.Common.Filesystem;
using Torrora.Common.Filesystem.Shell;
using Torrora.Common.Filesystem.StreamBuilders;
using CalneVio.Common.Commands;
using CalneVio.Common.Dialogs;
using CalneVio.Common.Events;
using CalneVio.Common.Resources;
using CalneVio.Common.ViewModel;
using CalneVio.Documents.Configuration;
using CalneVio.Documents.Dialogs;
using CalneVio.Documents.ViewModel;
using Torrora.Media.Device;
using Torrora.Media.CommandRunner;
using Torrora.Media.CommandRunner.SyncEvents;
using Torrora.Media.Transport;
using Torrora.Media.Transport.Commands;
using ProgressViewModel = CalneVio.Documents.ViewModel.ProgressViewModel;

namespace CalneVio.Documents.Utility
{
    /// <summary>
    /// Device file copy helper class.
    /// </summary>
    internal class DeviceFileCopyHelper
    {
        #region private fields
        private readonly DocumentsViewModel _viewModel;
        private readonly SyncEventManager _syncEventManager;
        private readonly DialogMessageNotifier _dialogMessageNotifier;
        private readonly DataTransportConnectionManager _transportManager;
        private readonly Microsoft.Practices.Unity.IUnityContainer _unityContainer;
        private readonly FileTransferCompleteDialog _fileTransferCompleteDialog;
        private readonly IDeviceService _deviceService;

        #endregion private fields

        /// <summary>
        /// device file copy helper contructor
        /// </summary>
        /// <param name="viewModel"></param>
        internal DeviceFileCopyHelper(DocumentsViewModel viewModel)
        {
            _viewModel = viewModel;
            _syncEventManager = new SyncEventManager();
            _dialogMessageNotifier = DocumentsApplication.Application.UnityContainer.Resolve<DialogMessageNotifier>();
            _transportManager = new DataTransportConnectionManager();
            _unityContainer = DocumentsApplication.Application.UnityContainer;
            _fileTransferCompleteDialog = new FileTransferCompleteDialog(
                _unityContainer,
                DocumentsConfiguration.DontShowFileTransferCompleteDialog,
                DocumentsConfiguration.DocumentsSection,
                Services.Configuration.ConfigurationLevel.User);
            _deviceService = _unityContainer.Resolve<IDeviceService>();
        }

        #region internal methods
        /// <summary>
        /// Determines whether paste is enabled.
        /// </summary>
        internal bool IsPasteEnabled()
        {
            bool containsFileDropList;
            string[] formatNames;

            try
            {
                ClipboardDataObject dataObject = ClipboardDataObject.GetDataObjectFromClipboard();

                containsFileDropList = System.Windows.Clipboard.ContainsFileDropList();

                formatNames = dataObject != null ? dataObject.GetFormats() : null;
                // With no readable format list, the decision falls back to whether the clipboard
                // holds a plain file drop list.
                if ((formatNames == null) || (formatNames.Length == 0))
                {
                    return containsFileDropList;
                }
            }
            catch (COMException)
            {
                return false;
            }
            // Content that carries FileGroupDescriptorW without a shell ID list is virtual file
            // content that must be streamed; when both formats are present paste is disabled, even
            // if a file drop list is also on the clipboard.
            bool containsShellContentOnly = formatNames.Contains("FileGroupDescriptorW") && !formatNames.Contains("Shell IDList Array");
            bool containsFileContent      = formatNames.Contains("FileGroupDescriptorW") &&  formatNames.Contains("Shell IDList Array");

            if (containsFileDropList || containsShellContentOnly)
            {
                return !containsFileContent;
            }
            return false;
        }

        /// <summary>
        /// Clears clipboard if it is empty or if its data validates a previously copied item
        /// </summary>
        internal void ClearClipboard(bool force)
        {
            if (force)
            {
                System.Windows.Clipboard.Clear();
            }
            else
            {
                try
                {
                    ClipboardDataObject clipboard = ClipboardDataObject.GetDataObjectFromClipboard();
                    // Without force, the clipboard is cleared only when its content came from the
                    // device, so content copied from other applications is left alone.
                    if (clipboard != null && ClipboardDataObject.IsClipboardDataFromDevice(clipboard))
                    {
                        System.Windows.Clipboard.Clear();
                    }
                }
                catch (COMException)
                {
                }
            }
        }

        /// <summary>
        /// Renames a file.
        /// </summary>
        /// <param name="uiPathItem"></param>
        /// <param name="filePath"></param>
        /// <returns></returns>
        internal UIPathItem RenameFile(UIPathItem uiPathItem, IFilePath filePath)
        {
            UIPathItem newUIPathItem = null;

            // Nothing happens when the name is unchanged; the method then returns null instead of
            // an item.
            if (filePath.FileName != uiPathItem.Name)
            {
                DataTransportStatus transportStatus = new DataTransportStatus(DataTransportStatus.StatusMessage.UnknownMessage);
                bool alreadyExists = false;
                try
                {
                    // The new path is built in the same parent folder; a rename is carried out as
                    // a device-to-device move.
                    IFilePath newPath = ((IFullPath)filePath).Parent.CombineWithFileName<IFilePath>(uiPathItem.Name);
                    newUIPathItem = new UIPathItem(newPath);

                    // An existing target is never overwritten; the move runs only when nothing
                    // exists at the new path.
                    alreadyExists = ((IFullPath)newPath).Exists;
                    if (!alreadyExists)
                    {
                        transportStatus = CreateDeviceToDeviceMoveCommand(newPath, filePath).Execute();
                    }
                }
                catch (InvalidCharacterInPathException)
                {
                    transportStatus.Message = DataTransportStatus.StatusMessage.UnallowableRenameCharacterError;
                }
                catch (ArgumentOutOfRangeException)
                {
                    // Thrown when filename is empty or when new name is greater than 255 characters.
                    // Allow empty filename check to fall through since we have additional logic for this case
                }
                catch (IOException)
                {
                    // Error checking if new file exists
                }

                // Any result other than Success, including a name that already exists, shows the
                // error and returns an item for the old path so the view keeps showing the
                // original name.
                if (alreadyExists || transportStatus.Message != DataTransportStatus.StatusMessage.Success)
                {
                    string explanation;
                    if (transportStatus.Message == DataTransportStatus.StatusMessage.UnallowableRenameCharacterError)
                    {
                        explanation = Language.___InvalidCharactersInName;
                    }
                    else if (transportStatus.Message == DataTransportStatus.StatusMessage.FileInUseError)
                    {
                        explanation = Language.___FileInUseMessage;
                    }
                    else if (transportStatus.Message == DataTransportStatus.StatusMessage.AccessDeniedError)
                    {
                        explanation = Language.___AccessDeniedMessage;
                    }
                    else if (transportStatus.Message == DataTransportStatus.StatusMessage.SourceFileMissing)
                    {
                        explanation = Language.___FileOrFolderMissingMessage;
                    }
                    else if (transportStatus.Message == DataTransportStatus.StatusMessage.TargetFileMissing)
                    {
                        explanation = Language.___FileOrFolderMissingMessage;
                    }
                    else if (transportStatus.Message == DataTransportStatus.StatusMessage.ExceedsMaxPathLimit)
                    {
                        explanation = Language.PathTooLong;
                    }
                    else
                    {
                        // The already-exists text is chosen only when no specific status matched
                        // above.
                        explanation = (alreadyExists) 
                            ? String.Format(Language.CannotRenameAlreadyExistsFormat2, filePath.FileName, Language.FileLowerCase) 
                            : Language.ErrorRenamingFile;
                    }

                    DesktopMessageBoxViewModel dialog = new DesktopMessageBoxViewModel(MessageBoxButton.OK);
                    dialog.MessageText = Language.___ErrorRenamingFileOrFolder;
                    dialog.ExplanationText = String.Format(Language.___RenameFailedMessageFormat2, ((IFullPath)filePath).OriginalPath, explanation);
                    dialog.Image = @"/CalneVio.Common;Component/Resources/error.png";
                    dialog.SetDialogStyle(DialogStyle.StandaloneErrorMessage);

                    // The error dialog is raised through the dispatcher because this method may
                    // run off the UI thread.
                    _viewModel.Dispatcher.InvokeHandler(() =>
                    {
                        _dialogMessageNotifier.RaiseDesktopMessageBoxAsync(dialog, null);
                    });
                    newUIPathItem = new UIPathItem(filePath);
                }
            }
            return newUIPathItem;
        }

        /// <summary>
        /// Deletes a list of device files.
        /// </summary>
        internal void DeleteDeviceFiles(IEnumerable<IFullPath> fullPaths)
        {
            // The paths are copied to a list once so that the count used for the progress maximum
            // and the items deleted match, even if the input can only be enumerated once.
            IList<IFullPath> paths = new List<IFullPath>(fullPaths);

            // The handler is subscribed before commands run and removed in finally, so progress
            // updates from the shared command helper never keep reaching a dead progress manager
            // after this call.
            ProgressDataEventManager progressManger = new ProgressDataEventManager(1, 0, this._syncEventManager);
            try
            {
                this._transportManager.CommandHelper.CopyProgress += progressManger.CopyStatusUpdate;
                SyncCommands commandQueue = new SyncCommands(progressManger);

                commandQueue.RegisterEventManager(this._syncEventManager);

                using (ProgressViewModel progressViewModel = new ProgressViewModel(commandQueue, this._syncEventManager))
                {
                    progressViewModel.CancelEnabled = true;
                    progressViewModel.ProgressMinValue = 0;
                    progressViewModel.ProgressMaxValue = paths.Count;
                    // With no paths the progress view is created and disposed without running any
                    // command.
                    if (paths.Count > 0)
                    {
                        var result = new SyncResult();
                        ActionWithProgressCommand command = new ActionWithProgressCommand(() =>
                                ExecuteFileDeletes(paths, commandQueue, result),
                            progressViewModel,
                            Language.DeletingFiles,
                            Language.ProgressDisconnectLabel)
                        ;
                        command.Execute(null);
                    }
                }
            }
            finally
            {
                this._transportManager.CommandHelper.CopyProgress -= progressManger.CopyStatusUpdate;
            }
        }

        /// <summary>
        /// Copies or Moves a set of files to a target device location
        /// </summary>
        /// <param name="clipboardItems">Items to copy. Could contain either UiPathItem or System.Runtime.InteropServices.ComTypes.IDataObject</param>
        /// <param name="pasteType">Copy, Cut, or None</param>
        /// <param name="targetFolderPath">The target folder's path</param>
        /// <returns>Mutable list of copied directories and files whose status has changed triggering a CurrentFolderUpdated event</returns>
        internal IDictionary<CutCopyItemStatus, IDictionary<IFullPath, UIPathItem>> CopyOrMoveFiles(
            IList<object> clipboardItems,
            DropEffect pasteType,
            IFolderPath targetFolderPath)
        {
            // Both the Copied and Cut entries always exist in the returned map, so callers can
            // index either key without checking.
            IDictionary<CutCopyItemStatus, IDictionary<IFullPath, UIPathItem>> itemsAffectedInSelectedPath = new Dictionary<CutCopyItemStatus, IDictionary<IFullPath, UIPathItem>>();
            itemsAffectedInSelectedPath.Add(CutCopyItemStatus.Copied, new Dictionary<IFullPath, UIPathItem>());
            itemsAffectedInSelectedPath.Add(CutCopyItemStatus.Cut, new Dictionary<IFullPath, UIPathItem>());

            if (pasteType == DropEffect.None)
            {  //no flags set indicates that some error occurred while determining the type of paste.
                return itemsAffectedInSelectedPath;
            }
            
            SyncResult result = new SyncResult();

            IDictionary<IFolderPath, IFullPath> copiedFolders = new Dictionary<IFolderPath, IFullPath>();
       
            IList<IFolderPath> uncopiedFolders = new List<IFolderPath>();

            Dictionary<object, IFilePath> srcToDestFilePaths = GetSourceToDestinationPaths(
                new List<object>(clipboardItems),
                targetFolderPath,
                itemsAffectedInSelectedPath,
                copiedFolders,
                uncopiedFolders,
                pasteType,
                result);

            // When nothing maps to a destination, the user is still told about folders pasted into
            // themselves and files skipped for long paths, and no changes are reported for the
            // view.
            if (srcToDestFilePaths.Count == 0)
            {
                EvaluateUncopiedFolders(uncopiedFolders, targetFolderPath, pasteType);
                EvaluateUntransferredFiles(result);
                itemsAffectedInSelectedPath[CutCopyItemStatus.Copied].Clear();
                itemsAffectedInSelectedPath[CutCopyItemStatus.Cut].Clear();
                return itemsAffectedInSelectedPath;
            }

            ProgressDataEventManager progressManger = new ProgressDataEventManager(1, 0, this._syncEventManager);
            SyncCommands commandQueue = new SyncCommands(progressManger);

            commandQueue.RegisterEventManager(this._syncEventManager);

            // CreateCommands may remove declined pairs from srcToDestFilePaths or empty it on
            // cancel, so the cut commands and the progress maximum below only see what is still to
            // be transferred.
            bool needsPostCutFolderCreate = CreateCommands(
                commandQueue,
                srcToDestFilePaths,
                pasteType,
                itemsAffectedInSelectedPath);


            //Don't need to create the folders later, if we have already kicked off the transfers.
            if (needsPostCutFolderCreate)
            {
                CreateCutCommands(srcToDestFilePaths, clipboardItems, commandQueue);
            }

            //Do not merge files while copying.
            if ((pasteType == DropEffect.Move) && copiedFolders.Count() > 0 && !needsPostCutFolderCreate)
            {
                foreach (IFolderPath copiedFolder in copiedFolders.Keys)
                {
                    CreateCutFolderCommand(commandQueue, copiedFolder);
                }
            }

            // Hidden attributes are queued as finish commands, so they are applied after the
            // folders have been created by the transfers.
            CreateSetAttributeCommands(copiedFolders, commandQueue);

            if (commandQueue.CommandCount > 0)
            {
                try
                {
                    _transportManager.CommandHelper.CopyProgress += progressManger.CopyStatusUpdate;

                    using (ProgressViewModel progressViewModel = new ProgressViewModel(commandQueue, this._syncEventManager))
                    {
                        progressViewModel.CancelEnabled = true;
                        progressViewModel.ProgressMinValue = 0;
                        // The progress maximum counts mapped files, not queued commands, so
                        // cleanup and attribute commands add no steps to the progress.
                        progressViewModel.ProgressMaxValue = srcToDestFilePaths.Count;

                        ActionWithProgressCommand command = new ActionWithProgressCommand(() =>
                                ExecuteFileTransfers(commandQueue, result),
                            progressViewModel,
                            Language.TransferringFiles,
                            Language.ProgressDisconnectLabel);

                        command.Execute(null);
                    }
                }
                finally
                {
                    _transportManager.CommandHelper.CopyProgress -= progressManger.CopyStatusUpdate;
                }
            }

            //If device is not connected, do not evaluate results later
            if (_deviceService.CurrentDevice != null)
            {
               // The first pass removes files that did not transfer or had errors; the second
               // keeps only copied items that have a destination and cut items that do not. The
               // order matters, because the second pass builds a new map from what the first pass
               // left.
               GetItemsAffectedInSelectedPath(itemsAffectedInSelectedPath, srcToDestFilePaths, result);
               itemsAffectedInSelectedPath = GetItemsAffectedInSelectedPath(itemsAffectedInSelectedPath, srcToDestFilePaths);
               EvaluateUncopiedFolders(uncopiedFolders, targetFolderPath, pasteType);
            }
            
            return itemsAffectedInSelectedPath;
        }

        private void EvaluateUntransferredFiles(SyncResult result)
        {
            // Only used when nothing was mapped; the dialog shows only if some files were skipped,
            // for example for path length.
            if (result.UnTransferredFiles.Count > 0)
            {
                DesktopMessageBoxViewModel dialogData = new DesktopMessageBoxViewModel();
                dialogData.MessageText = Language.ProgressCompleteLabel;
                dialogData.ExplanationText = Language.ItemCannotBeCopied;
                dialogData.Image = @"/CalneVio.Common;Component/Resources/FailedTask.png";
                FilesNotTransferredViewModel notTransferredViewModel = new FilesNotTransferredViewModel(result);
                notTransferredViewModel.AddLink(Language.ViewUnsynchronizedFileItems);
                dialogData.ExplanationContent = notTransferredViewModel;

                _dialogMessageNotifier.RaiseDesktopMessageBox(dialogData);
            }
        }

        /// <summary>
        /// Adds additional set attribute commands for hidden system folders
        /// </summary>
        private void CreateSetAttributeCommands(IDictionary<IFolderPath, IFullPath> copiedFolders, SyncCommands commandQueue)
        {
            foreach (KeyValuePair<IFolderPath, IFullPath> kvp in copiedFolders)
            {
                IFolderPath sourcePath = kvp.Key;
                IFolderPath destPath = (IFolderPath)kvp.Value;
                //On device, a previously existing destination folder is not overwritten by copy command
                //So we only adjust the attributes of newly created folders.
                if (!((IFullPath)destPath).Exists && sourcePath.IsHidden())
                {
                    var setAttributesCommand = new SetFileAttributesCommand(new FolderLocation(destPath), FileAttributes.Hidden, _transportManager);
                    commandQueue.QueueFinishCommand(setAttributesCommand);
                }
            }

        }
        /// <summary>
        /// Gets the items affected in the currently selected path (default: files and folders directly visible 
        /// in the device storage root by the user when paste is initiated). 
        /// Many subfolders and files are updated resulting from a paste of a folder with all of its subcontents. 
        /// Not all of those subfolders and files need to be 'known' by the view model because not all
        /// subfolders and files are visible in the current folder. If we announce them all then the SfsDevice.GetDocs()
        /// function will collide in the treeview binding to those subfolders with an already added value.
        /// </summary>
        /// <param name="itemsAffectedInSelectedPath"></param>
        /// <param name="result"></param>
        private void GetItemsAffectedInSelectedPath(IDictionary<CutCopyItemStatus, IDictionary<IFullPath, UIPathItem>> itemsAffectedInSelectedPath,
                Dictionary<object, IFilePath> srcToDestFilePaths, SyncResult result)
        {
            // On success, destinations and sources of files that failed are taken back out of the
            // view lists; on any other status both lists are emptied so the view is not told about
            // changes that may not have happened.
            if (result.Status == SyncResultStatus.Success)
            {
                // Despite the loop variable name, these are the files that were not transferred.
                foreach (var transferredFile in result.UnTransferredFiles)
                {
                    IFilePath destinationPath;
                    if (srcToDestFilePaths.TryGetValue(transferredFile.FilePath, out destinationPath))
                       UpdateItemsAffectedInSelectedPath(itemsAffectedInSelectedPath, transferredFile.FilePath, destinationPath);
                }
                foreach (var syncErrorFile in result.SyncErrorFiles)
                {
                    IFilePath destinationPath;
                    if (srcToDestFilePaths.TryGetValue(syncErrorFile.FilePath, out destinationPath))
                       UpdateItemsAffectedInSelectedPath(itemsAffectedInSelectedPath, syncErrorFile.FilePath, destinationPath);
                }
            }
            else //sync or connection failure
            {
                itemsAffectedInSelectedPath[CutCopyItemStatus.Copied].Clear();
                itemsAffectedInSelectedPath[CutCopyItemStatus.Cut].Clear();
            }
        }
        
        /// <summary>
        /// Removes any items whose destination does not equal their source (when cutting. 
        /// Removes any destination items added which do not equal a value in the dictionary
        /// because the source item failed to transfer.)
        /// </summary>
        private IDictionary<CutCopyItemStatus, IDictionary<IFullPath, UIPathItem>> GetItemsAffectedInSelectedPath(
            IDictionary<CutCopyItemStatus, IDictionary<IFullPath, UIPathItem>> itemsAffectedInSelectedPath,
            Dictionary<object, IFilePath> srcToDestFilePaths)
        {
            // A new map is built and returned; the caller must use the return value, because the
            // dictionary that was passed in is left unchanged.
            var affectedPathsCopy = new Dictionary<CutCopyItemStatus, IDictionary<IFullPath, UIPathItem>>(itemsAffectedInSelectedPath);
            foreach (var status in itemsAffectedInSelectedPath.Keys)
            {
                affectedPathsCopy[status] = new Dictionary<IFullPath, UIPathItem>(itemsAffectedInSelectedPath[status]);
                foreach (var itemPath in itemsAffectedInSelectedPath[status].Keys)
                {
                    //create a fresh object, without the old Root designator on it. Else it will not be equal to a
                    // file path in the dictionary
                    var localPath = new FilePath(itemPath.OriginalPath);
                    // if file not in the collection of possible destination paths, assume the file was not transferred
                    if (status == CutCopyItemStatus.Copied && !srcToDestFilePaths.Values.Contains(localPath) && !(itemPath is IFolderPath))
                        affectedPathsCopy[status].Remove(itemPath);
                    // A cut source that is also a destination path, for example one moved onto
                    // itself, is not reported as removed.
                    if (status == CutCopyItemStatus.Cut && srcToDestFilePaths.Values.Contains(localPath))
                        affectedPathsCopy[status].Remove(itemPath);
                }
            }
            itemsAffectedInSelectedPath = affectedPathsCopy;
            return itemsAffectedInSelectedPath;
        }

        private static void EvaluateUncopiedFolders(IEnumerable<IFolderPath> uncopiedFolders, IFolderPath targetPath, DropEffect pasteType)
        {
            // Notify user of folders that were not created during paste
            if (uncopiedFolders == null || pasteType != DropEffect.Move)
                return;

            // Only the first folder that could not be placed is reported, in a single dialog.
            var folderPath = uncopiedFolders.FirstOrDefault();
            if (folderPath == null)
                return;
            var folderName = folderPath.FolderName ?? Language.Item;

            // Folder cannot be paste into an equal folder or descendant
            bool isEqualFolder = folderPath.Equals(targetPath);

            var message = isEqualFolder ? String.Format(Language.ErrorPasteDestinationFolderEqualsSource, folderName) :
                String.Format(Language.ErrorPasteDestinationSubfolderOfSource, folderName);

            MessageDialogBox.ShowMessage(Language.ProductName, Language.ErrorTitle, message, MessageBoxImage.Exclamation, MessageBoxButton.OK);
        }

        /// <summary>
        /// Updates collection of items affected in the selected path.
        /// </summary>
        /// <param name="sourcePath"></param>
        /// <param name="destinationPath"></param>
        private void UpdateItemsAffectedInSelectedPath(IDictionary<CutCopyItemStatus, IDictionary<IFullPath, UIPathItem>> itemsAffectedInSelectedPath, IFullPath sourcePath, IFullPath destinationPath)
        {
            // Undoes the view entries for a file that failed: its destination, and an empty
            // destination parent folder that would otherwise be reported as new.
            if (itemsAffectedInSelectedPath[CutCopyItemStatus.Copied].ContainsKey(destinationPath))
                itemsAffectedInSelectedPath[CutCopyItemStatus.Copied].Remove(destinationPath);
            try
            {
            	// Reading Parent or IsEmpty on the device path can throw
            	// DirectoryNotFoundException, which is caught below.
            	if (destinationPath.Parent != null && destinationPath.Parent.IsEmpty)
                {
                    if (itemsAffectedInSelectedPath[CutCopyItemStatus.Copied].ContainsKey(destinationPath.Parent))
                    	itemsAffectedInSelectedPath[CutCopyItemStatus.Copied].Remove(destinationPath.Parent);
                }
            }
            catch (DirectoryNotFoundException)
            {
                //This is currently a safety net that can occur if a user has selected the root path and invoked
                // a paste while navigating to that path.                
            }

            // The source is taken out of the Cut list, since a file that failed to move still
            // exists.
            if (itemsAffectedInSelectedPath[CutCopyItemStatus.Cut].ContainsKey(sourcePath))
                itemsAffectedInSelectedPath[CutCopyItemStatus.Cut].Remove(sourcePath);
            try { 
                if (sourcePath.IsFolderExists && !((IFolderPath)sourcePath).IsEmpty)
                {
                    if (itemsAffectedInSelectedPath[CutCopyItemStatus.Cut].ContainsKey(sourcePath))
                        itemsAffectedInSelectedPath[CutCopyItemStatus.Cut].Remove(sourcePath);
                }
            }
            catch (DirectoryNotFoundException)
            {
                //This is currently a safety net that can occur if a user has selected the root path and invoked
                // a paste while navigating to that path.                
            }
        }

        /// <summary>
        /// Executes the queued transfer commands and reports completion on the dispatcher.
        /// </summary>
        /// <param name="commandQueue">Command queue holding the file transfer commands</param>
        /// <param name="result">Result of the transfer</param>
        private void ExecuteFileTransfers(SyncCommands commandQueue, SyncResult result)
        {
            DataTransportStatus transportStatus = null;
            try
            {
                // A DataTransportException is turned into an error status on the result instead of
                // escaping the progress command.
                transportStatus = commandQueue.ExecuteCommands(_viewModel.SelectedVolumeViewModel.MetadataAsT, result);
            }
            catch (DataTransportException e)
            {
                result.SetSyncErrorStatus(e.Status.Message);
                transportStatus = new DataTransportStatus(e.Status.Message, e);
            }
            finally
            {
                // Completion is reported on the dispatcher from finally, so it also runs after
                // other exceptions; it is skipped when the status is null, which happens when some
                // other exception was thrown, and when the user cancelled.
                _viewModel.Dispatcher.InvokeHandler(() =>
                {
                    if ((transportStatus != null) && (transportStatus.Message != DataTransportStatus.StatusMessage.OperationCancelled))
                    {
                        OnFileCommandsCompleted(result);
                    }
                });
            }
        }

        private void ExecuteFileDeletes(IEnumerable<IFullPath> fullPaths, SyncCommands commandQueue, SyncResult result)
        {
            //First, tell auto-connected [if this is auto-connected] that a transfer is in progress.
            //Needed for autoconnect disconnection throttling whilst in the middle of a file copy transfer
            FileSyncStatusEventArgs progressEventArgs = new FileSyncStatusEventArgs();
            progressEventArgs.FileName = String.Empty;
            progressEventArgs.CurrentOperation = FileSyncStatusEventArgs.Operation.Starting;
            progressEventArgs.TotalProgressTicks = 0;
            progressEventArgs.CurrentProgressIncrement = 5;
            progressEventArgs.DataTransportStatus = new DataTransportStatus(DataTransportStatus.StatusMessage.Success);

            _syncEventManager.RaiseTransferStatusUpdated(progressEventArgs);

            //Now set up and run the delete commands
            CreateDeleteCommands(commandQueue, fullPaths);
            try
            {
                commandQueue.ExecuteCommands(_viewModel.SelectedVolumeViewModel.MetadataAsT, result);
            }
            catch (DataTransportException e)
            {
                DataTransportStatus.StatusMessage statusMessage = e.Status.Message;
                string message;

                switch (statusMessage)
                {
                    case DataTransportStatus.StatusMessage.AccessDeniedError:
                        message = Language.___AccessDeniedMessage;
                        break;
                    case DataTransportStatus.StatusMessage.FileInUseError:
                        message = Language.___FileInUseMessage;
                        break;

                    // In this case, the file does not exist - which in this case
                    // would be because it has just been deleted. Do not show error.
                    case DataTransportStatus.StatusMessage.SourceFileMissing:
                    case DataTransportStatus.StatusMessage.TargetFileMissing:
                        // A missing source or target during delete means the item is already gone,
                        // so no error is shown.
                        return;
                    default:
                        // For other statuses the dialog shows the exception message with an empty
                        // explanation.
                        message = String.Empty;
                        break;
                }
                DesktopMessageBoxViewModel dialog = new DesktopMessageBoxViewModel(MessageBoxButton.OK);
                dialog.MessageText = Language.___DeletionFailedTitle;
                // The dialog text assumes the failure status carries an execution exception.
                dialog.ExplanationText = String.Format(Language.___DeletionFailedMessageFormat2, e.Status.ExecutionException.Message, message);
                dialog.Image = @"/CalneVio.Common;Component/Resources/error.png";
                dialog.SetDialogStyle(DialogStyle.StandaloneErrorMessage);

                _viewModel.Dispatcher.InvokeHandler(() => _dialogMessageNotifier.RaiseDesktopMessageBoxAsync(dialog, null));
            }
        }

        /// <summary>
        /// Holds the location of the last matched item; a path that is neither a file nor a folder
        /// falls through with the previous value, and only null is skipped.
        /// </summary>
        private void CreateDeleteCommands(SyncCommands commandQueue, IEnumerable<IFullPath> paths)
        {
            ILocation location = null;

            foreach (IFullPath path in paths)
            {
                if (path is IFilePath)
                {
                    location = new FileLocation((IFilePath)path);

                }
                else if (path is IFolderPath)
                {
                    IFolderPath folderPath = (IFolderPath)path;
                    // Starts empty so that a failed listing still lets the folder itself be queued
                    // for deletion.
                    IEnumerable<IFilePath> childFiles = new IFilePath[0];

                    //We must delete children first, because at least one destination device does not remove
                    // child contents when folder removed.
                    try
                    {
                        // Child files are listed recursively with a wildcard and no attribute
                        // filter.
                        childFiles = folderPath.GetChildFiles(true, new string[] { "*" }, new FileAttributes[0]);
                    }
                    catch (IOException)
                    {
                        // Error accessing child files
                    }

                    foreach (IFilePath childFile in childFiles)
                    {
                        // Child file deletes are queued before their folder's delete, so the files
                        // go first.
                        QueueDeleteCommand(new FileLocation(childFile), commandQueue);
                    }
                    location = new FolderLocation(folderPath);
                }

                QueueDeleteCommand(location, commandQueue);
            }
        }

        private void QueueDeleteCommand(ILocation location, SyncCommands commandQueue)
        {
            if (location != null)
            {
                // The cast of zero is a placeholder item id; the delete is addressed by location.
                DeleteCommand deleteCommand = new DeleteCommand(location, (Torrora.Media.IntegerFsdsFileItemId)0L, this._transportManager, true);
                // Deletes are queued as cleanup commands.
                commandQueue.QueueCleanupCommand(deleteCommand);
            }
        }

        /// <summary>
        /// Maps available source objects to a the target location.
        /// Filters out the items whose target paths are that of an existing item on the target device
        /// so that, if we are cutting, we only check existing names once. (We can use items that need to 
        /// be replaced rather than deleted)
        /// </summary>
        /// <param name="sortedFileList">Sorted list of objects to be copied or cut. These can consist of files and folders</param>
        /// <param name="topTargetFolderPath">The target folder</param>
        /// <param name="copiedFolders">Returns the folders whose status was changed from uncopied to copied. (Created post-cut)</param>
        /// <returns>Mapping between source and target objects. Used to determine commands needed for transfer</returns>
        private Dictionary<object, IFilePath> GetSourceToDestinationPaths(
            IList<object> sortedFileList,
            IFolderPath topTargetFolderPath,
            IDictionary<CutCopyItemStatus, IDictionary<IFullPath, UIPathItem>> itemsAffectedInSelectedPath,
            IDictionary<IFolderPath, IFullPath> copiedFolders,
            IList<IFolderPath> uncopiedFolders,
            DropEffect pasteType,
            SyncResult result
            )
        {
            Dictionary<object, IFilePath> sourceToDestinationPaths = new Dictionary<object, IFilePath>();
            Dictionary<IFolderPath, IFolderPath> parentDestinationPaths = new Dictionary<IFolderPath, IFolderPath>();
                        
            // Works as a queue: each helper removes the head item, and folders append their child
            // folders, so the tree is walked breadth first and a parent's destination is recorded
            // before its children are reached.
            while (sortedFileList.Count > 0)
            {                
                if (sortedFileList[0] is IFullPath)
                {
                    // Only IFullPath and FileContentWrapper items are consumed; any other type at
                    // the head would never be removed and the loop would not end.
                    AssignPathFromFullPath(sortedFileList, parentDestinationPaths, topTargetFolderPath, itemsAffectedInSelectedPath, sourceToDestinationPaths, copiedFolders, uncopiedFolders, pasteType, result);
                }
                else if (sortedFileList[0] is FileContentWrapper)
                {
                    AssignPathForFileContents(sortedFileList, topTargetFolderPath, itemsAffectedInSelectedPath, sourceToDestinationPaths, copiedFolders, uncopiedFolders, pasteType);
                }
            }
            return sourceToDestinationPaths;
        }

        private void AssignPathForFileContents(IList<object> sortedFileList,
            IFolderPath topTargetFolderPath,
            IDictionary<CutCopyItemStatus, IDictionary<IFullPath, UIPathItem>> itemsAffectedInSelectedPath,
            Dictionary<object, IFilePath> sourceToDestinationPaths,
            IDictionary<IFolderPath, IFullPath> copiedFolders,
            IList<IFolderPath> uncopiedFolders,
            DropEffect pasteType)
        {
            FileContentWrapper fileContent = (FileContentWrapper)sortedFileList[0];
            // The item is removed before any early return, so the outer loop always makes
            // progress.
            sortedFileList.RemoveAt(0);
            FriendlyFileDescriptor fileDescriptor = fileContent.FriendlyFileDescriptor;
            if (fileDescriptor == null)
                return;  // Nothing to do

            IFilePath targetFilePath = topTargetFolderPath.Combine<IFilePath>(fileDescriptor.FileName);

            //If file is already on destination device (via its source path), we need to make a clone
            if ((fileContent.SourceFilePath != null)  && targetFilePath.Equals(fileContent.SourceFilePath) && pasteType != DropEffect.Move)
            {
                targetFilePath = GetCloneFilePath(fileContent, itemsAffectedInSelectedPath[CutCopyItemStatus.Copied]);
            }
            else if ((fileContent.SourceFilePath != null) && targetFilePath.Equals(fileContent.SourceFilePath) && pasteType == DropEffect.Move)
            {
                return;
            }
            else if (fileContent.CopiedFolderPath != null && pasteType == DropEffect.Move)
            {
                // A cut folder whose content would land in itself or one of its subfolders is
                // reported and its files skipped.
                if (targetFilePath.Parent.Parent.Equals(fileContent.CopiedFolderPath) || FolderPath.IsAncestor(targetFilePath.Parent, fileContent.CopiedFolderPath))
                {
                    uncopiedFolders.Add(fileContent.CopiedFolderPath);
                    return;
                }
            }

            sourceToDestinationPaths[fileContent] = targetFilePath;

            IFolderPath copiedFolderPath = fileContent.CopiedFolderPath;

            if (copiedFolderPath != null)
            {
                // Records the folder's destination as the first file's parent; later files of the
                // same folder keep that first entry.
                if (!copiedFolders.ContainsKey(copiedFolderPath))
                    copiedFolders.Add(copiedFolderPath, targetFilePath.Parent);
                UpdateItemsAffectedInSelectedPath(targetFilePath, copiedFolderPath, itemsAffectedInSelectedPath, pasteType);
            }
            else //file not traversed from a folder structure
            {
                UpdateItemsAffectedInSelectedPath(fileContent.SourceFilePath, targetFilePath,  //cut source paths
                            new UIPathItem(fileContent.SourceFilePath), new UIPathItem(targetFilePath),
                            itemsAffectedInSelectedPath, pasteType);
            }
        }

        private void AssignPathFromFullPath(IList<object> sortedFileList,
            Dictionary<IFolderPath, IFolderPath> parentDestinationPaths,
            IFolderPath topTargetFolderPath,
            IDictionary<CutCopyItemStatus, IDictionary<IFullPath, UIPathItem>> itemsAffectedInSelectedPath,
            Dictionary<object, IFilePath> sourceToDestinationPaths,
            IDictionary<IFolderPath, IFullPath> copiedFolders,
            IList<IFolderPath> uncopiedFolders,
            DropEffect pasteType,
            SyncResult result)
        {
            IFullPath currentPath = (IFullPath)sortedFileList[0];
            sortedFileList.RemoveAt(0);

            //Determine existing destination parent folder from path list
            IFolderPath fileParentPath = currentPath.Parent;

            IFolderPath targetParentFolderPath;

            // A top-level item with no parent goes directly into the target folder.
            if (fileParentPath == null) //next item is root folder
            {
                targetParentFolderPath = topTargetFolderPath;
            }
            else if (!parentDestinationPaths.TryGetValue(fileParentPath, out targetParentFolderPath))
            {
                //potential race condition because the uiItem *should* have been created before files are traversed
                targetParentFolderPath = topTargetFolderPath;
                parentDestinationPaths[fileParentPath] = topTargetFolderPath;
            }

            string originalPath = currentPath.OriginalPath;

            if (currentPath.IsFolderExists)
            {
                IFolderPath sourceFolderPath = new FolderPath(originalPath);
                
                string folderName = sourceFolderPath.FolderName;
                
                IFullPath destinationFolderPath = targetParentFolderPath;
                // A folder with an empty name, such as a root, is merged into the target itself
                // instead of creating a subfolder.
                if (!String.IsNullOrEmpty(folderName))
                {
                    destinationFolderPath = targetParentFolderPath.Combine<IFolderPath>(folderName);
                }
                else
                {
                    // A cut of an unnamed root is skipped; a cut of another unnamed folder is
                    // refused when the target is that folder or lies inside it.
                    if ((pasteType == DropEffect.Move) && sourceFolderPath.Parent == null)
                        return;     // Nothing to do
                    else if (pasteType == DropEffect.Move)
                    { // Do not create folders during cut that will be deleted.
                      // Check for a destination equal to a source-ancestor
                        if (destinationFolderPath.Equals(sourceFolderPath) || FolderPath.IsAncestor(destinationFolderPath, sourceFolderPath))
                        {
                            uncopiedFolders.Add(sourceFolderPath);
                            return;
                        }
                    }
                }
                IFolderPath targetFolderPath = (IFolderPath)destinationFolderPath;

                // Recorded before children are queued so their lookups succeed.
                parentDestinationPaths[sourceFolderPath] = targetFolderPath;

                // Add throws if the same source folder is reached twice.
                copiedFolders.Add(sourceFolderPath, targetFolderPath);

                UpdateItemsAffectedInSelectedPath(sourceFolderPath, targetFolderPath,
                    new UIPathItem(sourceFolderPath), new UIPathItem(targetFolderPath),
                    itemsAffectedInSelectedPath, pasteType);

                try
                {
                    foreach (IFilePath file in sourceFolderPath.GetChildFiles())
                    {
                        IFilePath targetFilePath = targetFolderPath.Combine<IFilePath>(file.FileName);
                        // A destination that ExceedsMaxPathLimit(4) rejects is recorded as
                        // untransferred for path length instead of being copied.
                        if (targetFilePath.ExceedsMaxPathLimit(4))
                        {
                            AddFileToUnTransferredList(result, file);
                            continue;
                        }

                        sourceToDestinationPaths[file] = targetFolderPath.Combine<IFilePath>(file.FileName);

                        // Files from a root source are listed in the view individually, since no
                        // folder entry stands for them.
                        if (sourceFolderPath.IsRoot)
                        {
                            UpdateItemsAffectedInSelectedPath(file, sourceToDestinationPaths[file],
                                new UIPathItem(sourceFolderPath), new UIPathItem(sourceToDestinationPaths[file]),
                                itemsAffectedInSelectedPath, pasteType);
                        }
                    }

                    foreach (IFolderPath childFolderPath in sourceFolderPath.GetChildFolders())
                    {
                        sortedFileList.Add(childFolderPath);
                    }
                }
                catch (UnauthorizedAccessException)
                {
                    // Current folder will not have children added or will have child files uncopied
                }
            }
            else //file
            {
                    IFilePath sourceFilePath = new FilePath(originalPath);
                    IFilePath targetFilePath = targetParentFolderPath.Combine<IFilePath>(sourceFilePath.FileName);

                    // Do not copy file paths that exceed the max path limit 
                    if (targetFilePath.ExceedsMaxPathLimit(4))
                    {
                        AddFileToUnTransferredList(result, sourceFilePath);
                        return;
                    }

                    sourceToDestinationPaths[sourceFilePath] = targetFilePath;
                    UpdateItemsAffectedInSelectedPath(sourceFilePath, targetFilePath,
                                               new UIPathItem(sourceFilePath), new UIPathItem(targetFilePath),
                                               itemsAffectedInSelectedPath, pasteType);
            }
        }
        private void AddFileToUnTransferredList(SyncResult result, IFilePath filePath)
        {
            result.UnTransferredFiles.Add(new UnTransferredFile(filePath.FileName, filePath, Torrora.Media.MediaItemStatus.PathTooLong));
        }

        /// <summary>
        /// Updates a collection of items that were copied to either the current or an affected subfolder of the selected path
        /// for document interface view purposes. (UI needs to know which folders and subitems to update in CurrentFolderUpdated events).
        /// Note: Specification for folder level updates did not specify deep or shallow update. Initial implementation will do shallow
        ///    (only files and direct child folders are managed)
        /// </summary>
        /// <param name="sourcePath">File affected by copy or move,  (May not == destinationPath for file)</param>
        /// <param name="destinationPath">Pasted target file or folder</param>
        /// <param name="sourceUiPathItem">UI version of selected source file (for Cut operations)</param>
        /// <param name="destinationUiPathItem">UI version of target file or folder (for Copy and Cut operations)</param>
        /// <param name="itemsAffectedInSelectedPath">Collection to determine root folders that need to be updated in the tree view</param>
        /// <param name="pasteType">Determines whether the paste was a cut or copy</param>
        private void UpdateItemsAffectedInSelectedPath(IFullPath sourcePath,
                                                       IFullPath destinationPath,
                                                       UIPathItem sourceUiPathItem,
                                                       UIPathItem destinationUiPathItem,
                                                       IDictionary<CutCopyItemStatus, IDictionary<IFullPath, UIPathItem>> itemsAffectedInSelectedPath,
                                                       DropEffect pasteType)
        {
            // Only items whose parent is the currently shown folder are reported, since the view
            // tracks one folder level.
            if ((destinationPath.Parent).Equals(_viewModel.SelectedPath) && !itemsAffectedInSelectedPath[CutCopyItemStatus.Copied].ContainsKey(destinationPath))
            {
                itemsAffectedInSelectedPath[CutCopyItemStatus.Copied].Add(destinationPath, destinationUiPathItem);
            }
            if ((pasteType == DropEffect.Move) && (sourcePath.Parent).Equals(_viewModel.SelectedPath))
            {
                // Add throws if the same source is reported as cut twice.
                itemsAffectedInSelectedPath[CutCopyItemStatus.Cut].Add(sourcePath, sourceUiPathItem);
            }
        }

        /// <summary>
        /// Determines whether the paste of a folder source structure requires updates on other affected subfolders.
        /// In the implementation, memory of the item affected increases as MCT needs to update its document associations
        /// on a folder copy of all contents. However, other folder and file states in ECT dont need to change unless they
        /// are affected via a Cut operation or whether the top destination folder is the parent of the currently selected
        /// folder.
        /// </summary>
        /// <param name="destinationPath">Path of the pasted file</param>
        /// <param name="copiedFolder">Path of the folder structure of which the file is a part</param>
        /// <param name="itemsAffectedInSelectedPath">Collection of copied and cut items which indicates that UI needs to update the tree view</param>
        /// <param name="pastType">Determines whether the paste was a cut or copy</param>
        private void UpdateItemsAffectedInSelectedPath(IFilePath destinationPath, 
            IFolderPath copiedFolder, 
            IDictionary<CutCopyItemStatus, IDictionary<IFullPath, UIPathItem>> itemsAffectedInSelectedPath,
            DropEffect pastType)
        {
            // Walks up from the file's folder to the ancestor shown directly in the selected
            // folder and reports that one only.
            for (IFolderPath tempFolderPath = destinationPath.Parent; tempFolderPath.Parent != null; tempFolderPath = tempFolderPath.Parent)
            {
                if (tempFolderPath.Parent.Equals(_viewModel.SelectedPath) && !itemsAffectedInSelectedPath[CutCopyItemStatus.Copied].ContainsKey(tempFolderPath))
                {
                    itemsAffectedInSelectedPath[CutCopyItemStatus.Copied].Add(tempFolderPath, new UIPathItem(tempFolderPath));
                    break;
                }   
            }
            // A cut folder is reported as removed only when it sits in the selected folder.
            if (pastType == DropEffect.Move && copiedFolder.Parent.Equals(_viewModel.SelectedPath) && !itemsAffectedInSelectedPath[CutCopyItemStatus.Cut].ContainsKey(copiedFolder))
            {
                    itemsAffectedInSelectedPath[CutCopyItemStatus.Cut].Add(copiedFolder, new UIPathItem(copiedFolder));
            }
        }

        /// <summary>
        /// Clone a copied/moved file on the destination device when the source and destination are identical
        /// </summary>
        /// <param name="fileContent">Content of the file to be copied</param>
        /// <returns>FilePath that does not exist on the target device</returns>
        private IFilePath GetCloneFilePath(FileContentWrapper fileContent, IDictionary<IFullPath, UIPathItem> itemsCopiedToRootPath)
        {
            if (fileContent.IsChildOfCopiedFolder)
            {   // Find clone-friendly name for the folder
                // Content from a copied folder is renamed through its top folder, so all of its
                // files land under the same "Copy of" folder.
                IFolderPath clonedFolderPath = GetCloneFolderPath(0, fileContent.CopiedFolderPath);
                IFilePath fullSourceFilePath = new FilePath(fileContent.SourceFilePath.OriginalPath);
                if (!itemsCopiedToRootPath.ContainsKey(clonedFolderPath))
                {
                    itemsCopiedToRootPath.Add(clonedFolderPath, new UIPathItem(clonedFolderPath));
                }
                // The top folder in the file's path is replaced by the clone name.
                return fullSourceFilePath.RenameAncestor(fileContent.CopiedFolderPath, clonedFolderPath.FolderName);
            }
            return GetCloneFilePath(0, fileContent.SourceFilePath);
        }

        /// <summary>
        /// Construct a file name on a possibly multiple-pasted file/folder. (ie. if the target device already has a copy of a file, we need to rename it) 
        /// </summary>
        /// <param name="originalFilePath">Full path of the file object being copied and its current name</param>
        /// <param name="index">Number of same-file copies already on the target device</param>
        /// <returns>File path that does not exist under the selected path</returns>
        private IFilePath GetCloneFilePath(int index, IFilePath originalFilePath)
        {
            // Names go "Copy of x", then "Copy (2) of x", "Copy (3) of x"; index 1 gives "(2)"
            // because the unnumbered name counts as the first copy.
            string modifiedFileName = index == 0
                ? string.Format("Copy of {0}", originalFilePath.FileName)
                : string.Format("Copy ({0}) of {1}", index + 1, originalFilePath.FileName);

            // Clones are always placed in the selected folder, not in the original file's folder.
            IFilePath modifiedFilePath = _viewModel.SelectedPath.Combine<IFilePath>(modifiedFileName);
            if (!modifiedFilePath.Exists)
                return modifiedFilePath;

            return GetCloneFilePath(index = index + 1, originalFilePath);
        }

        /// <summary>
        /// Construct a name on a possibly multiple-pasted file/folder.
        /// </summary>
        /// <param name="originalFolderPath">Full path of folder to be copied</param>
        /// <param name="index">Number of copies of copied folder</param>
        /// <returns>New folder path not existing under the selected path</returns>
        private IFolderPath GetCloneFolderPath(int index, IFolderPath originalFolderPath)
        {
            string modifiedFolderName = index == 0
                ? string.Format("Copy of {0}", originalFolderPath.FolderName)
                : string.Format("Copy ({0}) of {1}", index + 1, originalFolderPath.FolderName);
            
            IFolderPath modifiedFolderPath = _viewModel.SelectedPath.Combine<IFolderPath>(modifiedFolderName);
            if (!modifiedFolderPath.Exists)
                return modifiedFolderPath;

            return GetCloneFolderPath(index = index + 1, originalFolderPath);
        }

        #endregion internal methods

        #region private methods

        /// <summary>
        /// Creates commands for an add or update transfer operation.
        /// </summary>
        private bool CreateCommands(SyncCommands commandQueue,
            Dictionary<object, IFilePath> srcToDestFilePaths,
            DropEffect pasteType,
            IDictionary<CutCopyItemStatus, IDictionary<IFullPath, UIPathItem>> itemsAffectedInSelectedPath)
        {
            IFilePath sourcePath;
            IFilePath destinationPath;
            // FirstOrDefault on an empty map yields a default pair with null key and value; the
            // caller returns early when the map is empty, so this path gets at least one entry.
            FileContentWrapper contentWrapper = GetSourceAndDestinationFilePath(srcToDestFilePaths.FirstOrDefault(), out destinationPath, out sourcePath);

            // Whether the whole paste is on one device is decided from the first source and
            // destination pair only; every later pair is given the same command kind, so a paste
            // that mixes computer and device sources is treated as one or the other.
            bool isIntraDeviceStorageOperation = GetIsIntradeviceOperation(destinationPath, sourcePath);
            bool isIntraDeviceStorageCut = isIntraDeviceStorageOperation && (pasteType == DropEffect.Move);
            
            #region Filter out items whose target filename already exists
            IDictionary<object, IFilePath> filesOnDest = new Dictionary<object, IFilePath>();
            foreach (KeyValuePair<object, IFilePath> filePathPair in srcToDestFilePaths)
            {
                contentWrapper = GetSourceAndDestinationFilePath(filePathPair, out destinationPath, out sourcePath);
                

                //Since we are going from src->Dest but not Dest->Src, we must determine the source on-the-fly
                // because contentWrapper only sets SourceFilePath on valid cuts.
                var compareFilePath = new FilePath(destinationPath.OriginalPath);

                // Collects every source whose destination equals this pair's destination; only the
                // first of them is queued as a new file, and the others are sent to the replace
                // prompt, so two sources with the same name never both go out as new files.
                IEnumerable<KeyValuePair<object, IFilePath>> multipleSrcFilesToDest = srcToDestFilePaths.Where(pair => { return compareFilePath.Equals(pair.Value); });
                bool isFirstSrcFileToDst = multipleSrcFilesToDest.First().Equals(filePathPair);

                // Add to name collision list: (1) The Dest path exists on the device and (2) multiple src files map to the same dest file.
                if (destinationPath.Exists || (multipleSrcFilesToDest.Count() > 1 && !isFirstSrcFileToDst))
                {
                    filesOnDest.Add(filePathPair);
                    continue;
                }
                var transferCommand = CreateTransferCommand(destinationPath, 
                    contentWrapper, 
                    sourcePath,
                    isIntraDeviceStorageOperation,
                    isIntraDeviceStorageCut);
                commandQueue.QueueNewFileCommand(transferCommand);

            }
            #endregion Filter out items whose target filename already exists

            //Remove the keys whose files already exist on the destination 
            //(Leaving only source items in the collection)
            foreach (var filePathPair in filesOnDest)
            {
                srcToDestFilePaths.Remove(filePathPair.Key);
            }
            //Account for collisions, prompt user if needed
            if (filesOnDest.Count > 0)
            {
                if (HandleItemsAlreadyOnDestination(filesOnDest, commandQueue, isIntraDeviceStorageOperation, isIntraDeviceStorageCut, itemsAffectedInSelectedPath))
                {  // Restore the key-value pairs that existed on destination before
                    foreach (var filePathPair in filesOnDest)
                    {
                        srcToDestFilePaths.Add(filePathPair.Key, filePathPair.Value);                        
                    }
                }
                else  // Cancel Replace operation
                {
                    // Cancel empties the map, but transfer commands for the non-colliding files
                    // are already in the queue and still run; only the source deletions that
                    // depend on this map are dropped.
                    srcToDestFilePaths.Clear();  // Abort whole operation based on user cancel
                }
            }


            // Returns true only for a cut that crosses from the computer to the device; that
            // result makes the caller queue source deletions and folder cleanups after the
            // streaming copies, because a stream copy leaves the source in place.
            return pasteType == DropEffect.Move && !isIntraDeviceStorageOperation;
        }

        private FileContentWrapper GetSourceAndDestinationFilePath(
            KeyValuePair<object, IFilePath> filePathPair, 
            out IFilePath destinationFile, 
            out IFilePath sourceFile)
        {
            // The key is either a source file path or a FileContentWrapper; for a wrapper the
            // source comes from its SourceFilePath, which may be null.
            sourceFile = filePathPair.Key as IFilePath;  //Source may not contain object (e.g. Intradevice paste is virtual)
            FileContentWrapper contentWrapper = filePathPair.Key as FileContentWrapper;
            if (contentWrapper != null)
            {
                sourceFile = contentWrapper.SourceFilePath;  //Source may be file or folder child, but Dest is root path
            }
            destinationFile = filePathPair.Value;

            return contentWrapper;
        }

        private DataCommand CreateTransferCommand(
            IFilePath destinationFile,
            FileContentWrapper contentWrapper,
            IFilePath sourceFile,
            bool isIntraDeviceStorageOperation,
            bool isIntraDeviceStorageCut)
        {
            // For transfers within the device the pasted stream is not read, so it is disposed
            // here; a wrapper handed to this method must not be used again afterwards.
            if (isIntraDeviceStorageOperation)
            {
                //Dispose of the copied data stream when using SFS, because no data is copied between devices.
                if (contentWrapper != null)
                {
                    contentWrapper.Dispose();
                }

                //Source and destination paths for move and copy are not tranposed like windows since
                //  imgmgr always needs a pathname for either circumstance
                return (isIntraDeviceStorageCut)
                       ? CreateDeviceToDeviceMoveCommand(destinationFile, sourceFile)
                       : CreateDeviceToDeviceCopyCommand(sourceFile, destinationFile);
            }
           return CreateStreamingCopyCommand(destinationFile, contentWrapper, sourceFile);
        }

        /// <summary>
        /// Create Device to device move command
        /// </summary>
        private DataCommand CreateDeviceToDeviceMoveCommand(IFilePath destinationFile, IFilePath sourceFile)
        {
            return new MoveCommand(new FileLocation(sourceFile), new FileLocation(destinationFile), null, _transportManager, false);
        }

        /// <summary>
        ///Create Device to device copy command
        /// </summary>
        private DataCommand CreateDeviceToDeviceCopyCommand(
            IFilePath sourceFile, 
            IFilePath destinationFile)
        {
            return new IntraDeviceCopyCommand(new FileLocation(sourceFile), new FileLocation(destinationFile), null, _transportManager, CopyEventArgs.CopyType.FileToDirectory);
        }

        private DataCommand CreateStreamingCopyCommand(
            IFilePath destinationFile, 
            FileContentWrapper contentWrapper, 
            IFilePath sourceFile)
        {
            StreamLocation source;
            bool shouldBeHidden;
            if (contentWrapper != null)
            {
                shouldBeHidden = contentWrapper.IsHidden;
                StreamBuilder copyString = new StreamBuilder();
                // The stream is appended in chunks of 12582912 bytes, which is 12 MiB (12 × 1024 ×
                // 1024).
                copyString.AppendStream(sourceFile, contentWrapper.Stream, 12582912);
                source = new StreamLocation(
                    copyString,
                    "fileType",
                    new FilePath(contentWrapper.FriendlyFileDescriptor.FileName),
                    new StreamIdenticalDelegate((ILocation sourceLocation, ILocation destinationLocation, string fileType) => { return false; }),
                    new StreamInjectionDelegate((StreamLocation from, ILocation toInject) => { }),
                    null);
            }
            else
            {
                // A file streamed from a path keeps its hidden attribute on the device through the
                // destination location flag.
                shouldBeHidden = ((IFullPath)sourceFile).IsHidden();
                source = new StreamLocation(sourceFile, (StreamIdenticalDelegate)null, (IFileTransformer)null);
            }
            
            return new CopyCommand(source, new FileLocation(destinationFile, shouldBeHidden), null, _transportManager, CopyEventArgs.CopyType.FileToDeviceFile);
        }

        /// <summary>
        /// Determines if operation is initiated from a source and destination on the same device.
        /// </summary>
        private bool GetIsIntradeviceOperation(IFilePath destinationFile, IFilePath sourceFile)
        {
            IGallaViaInfo device = _deviceService.CurrentDevice;
            // True only while a device is connected and both paths lie on it; with no device every
            // paste is treated as a streaming copy.
            return ((device != null) && (device.IsPathOnGallaVia(destinationFile) && device.IsPathOnGallaVia(sourceFile)));
        }
        

        /// <summary>
        /// Warns the user when they are attempting to REPLACE a file that already exists on the device
        /// Lists one at a time so they can check/cancel each dialog.  If user choose YesToAll, we stop
        /// showing the dialog after that.
        /// </summary>
        private bool HandleItemsAlreadyOnDestination(
            IDictionary<object, IFilePath> filesOnDest,
            SyncCommands commandQueue,
            bool isIntraDeviceStorageOperation,
            bool isIntraDeviceStorageCut,
            IDictionary<CutCopyItemStatus, IDictionary<IFullPath, UIPathItem>> itemsAffectedInSelectedPath)
        {
            DesktopDialogViewModel dialog = new DesktopDialogViewModel();
            dialog.SetDialogStyle(DialogStyle.StandaloneErrorMessage);
            dialog.Title = Language.ConfirmFileReplace;
            dialog.Image = @"/CalneVio.Common;Component/Resources/FileReplace.png";
            dialog.Buttons.Add(new DialogButton(Language.Yes, MessageBoxResult.Yes));

            // Yes To All and Cancel are only offered when more than one collision is pending; with
            // a single item the choices are Yes and No.
            if (filesOnDest.Count > 1)
            {
                dialog.Buttons.Add(new DialogButton(Language.YesToAll, MessageBoxResult.None));
            }
            
            dialog.Buttons.Add(new DialogButton(Language.No, MessageBoxResult.No));
            if (filesOnDest.Count > 1)
            {
                dialog.Buttons.Add(new DialogButton(Language.Cancel, MessageBoxResult.Cancel));
            }
            dialog.SetButtonFocus(0);
                       
            //Walk through the multiple destination paths to give the user a chance to cancel individual overwrites/writes.
            var filePaths = new Dictionary<object, IFilePath>(filesOnDest);
            // Stays true until the user picks Yes To All; from then on the dialog is skipped for
            // the remaining items.
            bool queueNameCollision = true;
            foreach (KeyValuePair<object, IFilePath> kvp in filePaths)
            {
                var fileContent = kvp.Key as IFilePath;
                var contentWrapper = kvp.Key as FileContentWrapper;
                var fileName = string.Empty;
                
                if (fileContent != null)  
                {
                    fileName = fileContent.FileName;
                }
                else if (contentWrapper != null)  // Use the original name of the content if we don't have a source GUID
                {
                    fileName = contentWrapper.FriendlyFileDescriptor.FileName;
                    fileContent = contentWrapper.SourceFilePath;
                }

                IFilePath filePath = kvp.Value;

                // The command is built before the prompt so that Yes, Yes To All and the later
                // silent overwrite all queue the same command.
                DataCommand transferCommand = CreateTransferCommand(filePath,
                                contentWrapper,
                                fileContent,
                                isIntraDeviceStorageOperation,
                                isIntraDeviceStorageCut);

                if (queueNameCollision)
                {
                    dialog.MessageText = String.Format(CultureInfo.CurrentUICulture, Language.FileExistsOnDestination, fileName);
                    dialog.ExplanationContent = new NameCollisionContentViewModel(kvp);
                    
                    var result = (MessageBoxResult)_dialogMessageNotifier.RaiseDesktopDialog(dialog);

                    switch (result)
                    {
                        // OK is not one of the buttons added above, so this case only skips the
                        // item.
                        case MessageBoxResult.OK:  //Cancel Dialog: This happens but not through this code path.
                            continue;

                        case MessageBoxResult.Yes: //Queue single overwrite (also see case None)
                            commandQueue.QueueExistingFileCommand(transferCommand);
                            continue;

                        case MessageBoxResult.No:  //Skip
                            //Queue the items to be removed from the operation. (Don't remove string items accidentally)
                            // then don't queue the overwrite command
                            filesOnDest.Remove(kvp.Key);
                            
                             // A declined intra-device cut keeps its source, so the source must
                             // not be reported as removed from the current folder; a declined copy
                             // likewise must not be reported as a new item.
                             if (isIntraDeviceStorageCut && itemsAffectedInSelectedPath[CutCopyItemStatus.Cut].ContainsKey(fileContent))
                             {
                                 itemsAffectedInSelectedPath[CutCopyItemStatus.Cut].Remove(fileContent);
                             }
                             else if (isIntraDeviceStorageOperation && itemsAffectedInSelectedPath[CutCopyItemStatus.Copied].ContainsKey(filePath))
                             {
                                 itemsAffectedInSelectedPath[CutCopyItemStatus.Copied].Remove(filePath);
                             }
                             continue;
                            
                        case MessageBoxResult.None: //Yes To All
                            commandQueue.QueueExistingFileCommand(transferCommand);
                            queueNameCollision = false; // Warning dialog is not displayed for subsequent files
                            continue;

                        case MessageBoxResult.Cancel: //Get out
                            return false;
                    }
                }
                else  // Yes to all queued command
                {
                    // After Yes To All the dialog is not shown again, so the stored result of the
                    // last shown dialog decides whether each later collision is queued for
                    // overwrite.
                    if ((MessageBoxResult)dialog.Result == MessageBoxResult.None)
                    {   // Queue overwrite command for no dialog
                        commandQueue.QueueExistingFileCommand(transferCommand);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Creates cut commands.
        /// </summary>
        private void CreateCutCommands(Dictionary<object, IFilePath> srcToDestinationPaths, 
            IList<object> clipBoardItems,
            SyncCommands commandQueue)
        {
            IList<IFolderPath> createdCutFolders = new List<IFolderPath>();

            foreach (KeyValuePair<object, IFilePath> srcDestItem in srcToDestinationPaths)
            {
                IFilePath sourceFilePath = srcDestItem.Key as IFilePath;
                FileContentWrapper wrapper = srcDestItem.Key as FileContentWrapper;

                if (wrapper != null)
                {
                    //done for streaming movies or shared media files. create copied folder if it's a GUID sub file
                    if (wrapper.CopiedFolderPath != null)
                    {
                        // A copied folder gets one cleanup command, however many files came from
                        // it.
                        if (createdCutFolders.Contains(wrapper.CopiedFolderPath)) //Don't duplicate newly created dirs
                            continue;
                        createdCutFolders.Add(wrapper.CopiedFolderPath);
                        CreateCutFolderCommand(commandQueue, wrapper.CopiedFolderPath);
                        continue;
                    }
                    else //Source file being cut is actually in the content string
                    {
                        sourceFilePath = wrapper.SourceFilePath;
                        IFilePath dstFilePath = srcDestItem.Value;
                        // A wrapper whose destination is its own source is not deleted.
                        if (dstFilePath.Equals(sourceFilePath))
                        {
                           continue;
                        }
                    }
                    
                }
                
                //we don't reach this point in the case of folders, file contents
                if (sourceFilePath != null) //done for files
                {
                    //Create two Cut Target File commands for collisions for SFS and  embedded
                    // transfers to make sure the UI is notified to remove a transfered file.
                    DataCommand cutCommand = new DeleteCommand(new FileLocation(sourceFilePath), null, _transportManager, true);
                    commandQueue.QueueFinishCommand(cutCommand);
                }
                else //done for folders
                {
                    IFolderPath folderPathToCut = srcDestItem.Key as IFolderPath;
                    CreateCutFolderCommand(commandQueue, folderPathToCut);
                }
            }

            //Make sure we delete folders which contained Guid files only
            //A lot of special casing couldve been added to the above if statement,
            // but this was a low-risk solution to keep from regressing the functionality against
            // existing cut tests.
            bool isFolder;
            // Every clipboard folder that still exists is also cleaned, so folders whose content
            // was mapped only through wrappers are removed too.
            foreach (object srcObject in clipBoardItems)
            {
                IFolderPath cutFolderPath = (srcObject as IFullPath).AsFolderPathExists(out isFolder);
                if (cutFolderPath != null)
                {
                    CreateCutFolderCommand(commandQueue, cutFolderPath);
                }
            }
        }

        /// <summary>
        /// Creates the cut folder command.
        /// </summary>
        private void CreateCutFolderCommand(SyncCommands commandQueue, IFolderPath folderPath)
        {
            if (folderPath != null)
            {
                // The file names present now are passed to the cleanup command as an allowed list.
                IList<string> allowedFilesList = new List<string>(folderPath.GetChildFiles().Select(path => path.FileName));

                DataCommand cutCommand = new CleanupCommand(new FolderLocation(folderPath), allowedFilesList,false, _transportManager);
                commandQueue.QueueFinishCommand(cutCommand);
            }
        }

        /// <summary>
        /// Called on completion of file transfer.
        /// </summary>
        private void OnFileCommandsCompleted(SyncResult result)
        {
            TransferResultHandler eventHandler = new TransferResultHandler();
            // Known failure results are handled by TransferResultHandler; only when it does not
            // take the result is the normal completion dialog shown.
            if (!eventHandler.TryProcess(result, this._dialogMessageNotifier))
            {
                this.HandleSyncCompleteOk(result);
            }
        }

        /// <summary>
        /// Displays transfer complete dialog.
        /// </summary>
        /// <param name="e"></param>
        private void HandleSyncCompleteOk(SyncResult e)
        {
            string message;
            bool hasErrors;
            // The result's Count is taken as the number of failed items; any value above zero
            // shows the partial-failure message.
            int failedCount = e.Count;
            if (failedCount > 0)
            {
                hasErrors = true;
                message = String.Format(CultureInfo.CurrentUICulture, Language.FilesItemsCouldNotBeTransferredFormat1, failedCount);
            }
            else
            {
                hasErrors = false;
                message = Language.TransferCompletedSuccessfullyToGallaVia;
            }

            _fileTransferCompleteDialog.NotifyFileTransferComplete(message, this._dialogMessageNotifier, e, hasErrors);
        }

        #endregion private methods

        #region Validation and dialog helpers

        /// <summary>
        /// Enum to determine level of feedback received from progress handler
        /// </summary>
        public enum ReportingStatus
        {
            NoReporting = 0,
            ReportProgress,
            ReportProgressAndError
        }

        /// <summary>
        /// Validates the document path to see if it is "writable". Defensive measure
        /// to prevent a folder to be copied to read only location
        /// </summary>
        /// <param name="TargetFolderPath"></param>
        /// <returns></returns>
        internal bool ValidateDocumentPath(IFolderPath targetFolderPath, MessageBoxResultHandler handler)
        {
            string explanation;

            try
            {
                // HasWriteAccess may throw for long or missing paths; each case shows its own
                // dialog and returns false.
                if (!targetFolderPath.HasWriteAccess())
                {
                    explanation = String.Format(CultureInfo.CurrentUICulture, Language.AttemptedCopyToReadOnlyFolder, targetFolderPath);

                    DesktopMessageBoxViewModel dialog = new DesktopMessageBoxViewModel(MessageBoxButton.OK);
                    dialog.MessageText = Language.PermissionDenied;
                    dialog.ExplanationText = explanation;
                    dialog.Image = @"/CalneVio.Common;Component/Resources/error.png";
                    dialog.SetDialogStyle(DialogStyle.StandaloneErrorMessage);

                    // The dialog is raised on the dispatcher; the handler receives the user's
                    // answer and the method returns false at once.
                    _viewModel.Dispatcher.InvokeHandler(() => 
                        _dialogMessageNotifier.RaiseDesktopMessageBoxAsync(dialog, handler));

                    return false;
                }
            }
            catch (PathTooLongException ptle)
            {
                Torrora.Application.Logging.LogManager.FENRETOLogger.WriteExceptionToLog(ptle, Torrora.Application.Utilities.Constants.LogConstants.LOG_ID_FILE_COPY_PATHTOOLONG_ERROR);
                explanation = String.Format(CultureInfo.CurrentUICulture, Language.AttemptedCopyToLongNameFolder, targetFolderPath);

                DesktopMessageBoxViewModel dialog = new DesktopMessageBoxViewModel(MessageBoxButton.OK);
                dialog.MessageText = Language.PathTooLong;
                dialog.ExplanationText = explanation;
                dialog.Image = @"/CalneVio.Common;Component/Resources/error.png";
                dialog.SetDialogStyle(DialogStyle.StandaloneErrorMessage);
                _viewModel.Dispatcher.InvokeHandler(() => 
                            _dialogMessageNotifier.RaiseDesktopMessageBoxAsync(dialog, handler));
                return false;
            }
            catch (IOException ioe)
            {
                Torrora.Application.Logging.LogManager.FENRETOLogger.WriteExceptionToLog(ioe, Torrora.Application.Utilities.Constants.LogConstants.LOG_ID_FILE_NOT_FOUND);
                explanation = String.Format(CultureInfo.CurrentUICulture, Language.FolderUnavailableMessage, targetFolderPath);

                DesktopMessageBoxViewModel dialog = new DesktopMessageBoxViewModel(MessageBoxButton.OK);
                dialog.MessageText = Language.FolderUnavailableLabel;
                dialog.ExplanationText = explanation;
                dialog.Image = @"/CalneVio.Common;Component/Resources/error.png";
                dialog.SetDialogStyle(DialogStyle.StandaloneErrorMessage);
                _viewModel.Dispatcher.InvokeHandler(() => 
                            _dialogMessageNotifier.RaiseDesktopMessageBoxAsync(dialog, handler));
                return false;
            }
            return true;
        }

        
        /// <summary>
        /// Dismisses transfer complete dialog.
        /// </summary>
        public void DismissHelperDialogs()
        {
            _viewModel.Dispatcher.InvokeHandler(() =>
            _fileTransferCompleteDialog.Dismiss());
        }

        #endregion Validation and dialog helpers
    }
}
