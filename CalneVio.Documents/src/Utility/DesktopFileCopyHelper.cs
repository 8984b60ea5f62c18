/*
 * Prepares the selected Documents content for a shell copy, either as a drag data object or on the
 * clipboard. The selection is first flattened to a list of file paths, with folders expanded to
 * their child files. That list is wrapped in a ShellDataObject together with start and completion
 * callbacks, both run through the view model's dispatcher. The start callback covers the main
 * window with a copy-in-progress overlay and then calls the caller's action. The completion
 * callback passes the caller's action the selection as it was when the object was built and the
 * last operation result, then removes the overlay.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Windows;
using Microsoft.Practices.Unity;
using Torrora.Application.Logging;
using Torrora.Common.Filesystem;
using Torrora.Common.Filesystem.Shell;
using CalneVio.Common.Dialogs;
using CalneVio.Common.Resources;
using CalneVio.Common.ViewModel;
using System.Windows.Threading;
using CalneVio.Documents.ViewModel;
using IDataObject = System.Runtime.InteropServices.ComTypes.IDataObject;

namespace CalneVio.Documents.Utility
{
    internal class DesktopFileCopyHelper
    {
        private readonly DocumentsViewModel _viewModel;

        internal DesktopFileCopyHelper(DocumentsViewModel viewModel)
        {
            _viewModel = viewModel;
        }

        /// <summary>
        /// Returns null when the selection yields no files, so the caller can skip starting a drag.
        /// </summary>
        internal IDataObject CopyDraggedFiles(Action<ShellDataObject> startAction, Action<IEnumerable<IFullPath>, int> onCompleteAction, DragDropEffects dropEffect)
        {
            var filesToCopy = GetFilePaths();

            return GetShellDataObject(filesToCopy, startAction, onCompleteAction, dropEffect);
        }

        private IDataObject GetShellDataObject(IList<IFilePath> filesToCopy, Action<ShellDataObject> startAction, Action<IEnumerable<IFullPath>, int> onCompleteAction, DragDropEffects dropEffect)
        {

            // Copied into a new list now, so the completion callback reports the selection as it
            // was when the object was built, even if the selection changes during the operation.
            IEnumerable<IFullPath> originalSelectedContent = new List<IFullPath>(_viewModel.SelectedContent());

            // Without a selected path, the root folder of the first file is used, or null when
            // there are no files.
            IFolderPath rootpath = _viewModel.SelectedPath ?? (filesToCopy.Count > 0 ? filesToCopy[0].RootFolderPath : null);

            if (filesToCopy.Count > 0)
            {
                return new ShellDataObjectWrapper(
                                    new ShellDataObject(rootpath, filesToCopy,
                                                        shellDataObject => _viewModel.Dispatcher.InvokeHandler(() =>
                                                                            {
                                                                                DisableAppWindow();

                                                                                if (startAction != null)
                                                                                    startAction.Invoke(shellDataObject);

                                                                            }),
                                                        shellDataObject => _viewModel.Dispatcher.InvokeHandler(() =>
                                                        {
                                                            if (onCompleteAction != null)
                                                                onCompleteAction.Invoke(originalSelectedContent, shellDataObject.LastOperationResult);

                                                            // The overlay is removed only after the caller's
                                                            // completion action has run, so that action runs
                                                            // while the window is still covered.
                                                            ReenableAppWindow();
                                                        }),
                                                        dropEffect));
            }

            return null;
        }

        internal bool CutCopyFiles(Action<ShellDataObject> startAction, Action<IEnumerable<IFullPath>, int> onCompleteAction, DragDropEffects dropEffect)
        {
            var filesToCopy = GetFilePaths();

            IDataObject shellDataObject = GetShellDataObject(filesToCopy, startAction, onCompleteAction, dropEffect);

            if (shellDataObject != null)
            {
                try
                {
                    // Clipboard access throws ExternalException when the clipboard cannot be
                    // opened. In that case the busy warning is shown and the method returns false.
                    Clipboard.SetDataObject(shellDataObject);
                    return true;
                }
                catch (ExternalException ex)
                { 
                    ShowClipboardError(ex);
                }
            }
            else
            {
                // With nothing to copy, the clipboard is cleared instead of keeping its earlier
                // content, and the method still returns false.
                try
                {
                    Clipboard.Clear();
                }
                catch (ExternalException ex)
                {
                    ShowClipboardError(ex);
                }
            }
            return false;
        }

        private void ShowClipboardError(ExternalException ex)
        {
            // The failure is only logged and reported to the user, and nothing is rethrown to the
            // caller.
            LogManager.FENRETOLogger.WriteExceptionToLog(ex, Torrora.Application.Utilities.Constants.LogConstants.LOG_ID_IGNORED_EXCEPTION);
            MessageDialogBox.ShowMessage(Language.ProductName, Language.___ErrorUnableToSetClipboardData, Language.___ClipboardBusyMessage, MessageBoxImage.Warning, MessageBoxButton.OK);
        }

        private List<IFilePath> GetFilePaths()
        {
            var filesToCopy = new List<IFilePath>();

            IEnumerable<IFullPath> selectedContent = _viewModel.SelectedContent();

            if (selectedContent != null)
            {
                foreach (IFullPath selectedItem in selectedContent)
                {
                    // Items that are neither files nor folders are skipped, and a null selection
                    // gives an empty list.
                    if (selectedItem is IFilePath)
                    {
                        filesToCopy.Add(selectedItem as IFilePath);
                    }
                    else if (selectedItem is IFolderPath)
                    {
                        var folderItem = selectedItem as IFolderPath;
                        try
                        {
                            // The folder's child files matching "*.*" are added in place of the
                            // folder itself.
                            filesToCopy.AddRange(folderItem.GetChildFiles(true, new[] { "*.*" }));
                        }
                        catch (DirectoryNotFoundException)
                        {
                            // When the folder cannot be found, a path to a file named dummy.txt
                            // inside the folder's original path is added instead. The folder then
                            // still adds one entry, so a selection of only that folder is not
                            // dropped as empty.
                            filesToCopy.Add(new FilePath(Path.Combine(folderItem.OriginalPath, "dummy.txt")));
                        }
                    }
                }
            }

            return filesToCopy;
        }

        internal void DisableAppWindow()
        {
            // The overlay goes on the MainWindowViewModel resolved from the application's Unity
            // container and uses the CopyInProgressOverlay entry from the application resources.
            var rootWindow = DocumentsApplication.Application.UnityContainer.Resolve<MainWindowViewModel>();
            rootWindow.AppOverlayVisual = System.Windows.Application.Current.Resources["CopyInProgressOverlay"];
        }

        internal void ReenableAppWindow()
        {
            var rootWindow = DocumentsApplication.Application.UnityContainer.Resolve<MainWindowViewModel>();
            // Setting null removes the overlay that DisableAppWindow placed.
            rootWindow.AppOverlayVisual = null;
        }
    }
}
