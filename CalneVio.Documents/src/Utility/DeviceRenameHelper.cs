using System;
using System.IO;
using System.Linq;
using System.Windows;
using Microsoft.Practices.Unity;
using Torrora.Common.Filesystem;
using CalneVio.Common.Commands;
using CalneVio.Common.Controllers;
using CalneVio.Common.Dialogs;
using CalneVio.Common.Resources;
using CalneVio.Common.ViewModel;
using CalneVio.Documents.Controllers;
using Torrora.Media.Device;

namespace CalneVio.Documents.Utility
{
    /// <summary>
    /// Manage various paths and tasks needed to determine the current location of
    /// folders or files as they are renamed on the device
    /// </summary>
    internal class DeviceRenameHelper
    {
        /// <summary>
        /// Set only when an encrypted rename leaves both source and destination on disk; cleared at
        /// the start of every rename.
        /// </summary>
        internal UIPathItem EncryptedRemnantUiPath { get; private set; }

        /// <summary>
        /// Renames a folder and return the result object to the caller.  If the destination 
        /// file or folder already exists, it aborts the operation.   Attempts to rename
        /// a top level folder crash the OS and are not allowed.  In which case, the original
        /// UIPathItem is returned
        /// </summary>
        /// <param name="source"> Enumeration of source fullpath</param>
        /// <param name="device"></param>
        /// <returns> A new UIPathItem where at least the name and the fullpath are accurate </returns>
        internal UIPathItem RenameFolder(UIPathItem source, IGallaViaInfo device)
        {
            // Clears any remnant from an earlier rename so callers never see stale results.
            Cleanup();

            // Variable created so we always have a valid UIPathItem to return and can 
            // update it if a new folder was successfully created at the destination
            var finalUiResult = source;
            IFolderPath finalFolderPath = null;

            // don't do anything if we don't have a source
            if (source == null) { return finalUiResult; }

            var errorMessage = string.Empty;
            var taskFailed = false;
            try
            {
                // make sure we can get a sourcePath
                var sourcePath = source.FullPath as IFolderPath;
                // Starts out equal to the source, so an unchanged result later means the rename
                // did not move anything.
                finalFolderPath = sourcePath;
                if (sourcePath != null)
                {
                    // skip doing any work if the source and destination folder names are identical
                    if (sourcePath.FolderName != source.Name)
                    {
                        // now we have the paths, let's define our destination
                        var destPath = sourcePath.Parent.CombineWithFileName<IFolderPath>(source.Name);

                        bool destinationExists = destPath.Exists;
                        if (!destinationExists)
                        {
                            // this will return different folderpaths based on the device type
                            // under certain conditions, the aggressive folder rename will move the sourcePath
                            // When this happens we need to return a new UIPathItem that represents the actual location
                            // of our content
                            if (IsEncrypted60Device(device) && sourcePath.PathType == PathType.TorroraGallaViaPath)
                            {
                                finalFolderPath = RenameFolderForEncrypted60Devices(sourcePath, destPath);
                            }
                            else
                            {
                                // Normal rename operation
                                finalFolderPath = ExecuteRename(sourcePath, destPath);
                            }
                        }

                        // Either an existing destination or a rename that returned the source
                        // counts as failure and shows a dialog.
                        if (destinationExists || finalFolderPath == sourcePath)
                        {
                            errorMessage = destinationExists
                                               ? string.Format(Language.CannotRenameAlreadyExistsFormat2,
                                                               sourcePath.FolderName, Language.FolderLowerCase)
                                               : Language.ErrorRenamingFolder;
                            taskFailed = true;
                        }
                    }
                }
            }
            catch (InvalidCharacterInPathException)
            {
                errorMessage = Language.___InvalidCharactersInName;
                taskFailed = true;
            }
            catch (FileInUseException)
            {
                errorMessage = Language.___FileInUseMessage;
                taskFailed = true;
            }
            catch (UnauthorizedAccessException)
            {
                errorMessage = Language.___AccessDeniedMessage;
                taskFailed = true;
            }
            catch (DirectoryNotFoundException)
            {
                errorMessage = Language.___FileOrFolderMissingMessage;
                taskFailed = true;
            }
            catch (FileNotFoundException)
            {
                errorMessage = Language.___FileOrFolderMissingMessage;
                taskFailed = true;
            }
            catch (ArgumentOutOfRangeException)
            {
                errorMessage = Language.ErrorRenamingFolder;
                taskFailed = true;
            }
            catch (IOException)
            {
                errorMessage = Language.ErrorRenamingFolder;
                taskFailed = true;
            }
            finally
            {
                // display error message if unable to create folder
                if (taskFailed && !string.IsNullOrEmpty(errorMessage))
                {
                    // Runs in finally so every caught failure reports the original path together
                    // with its specific message.
                    var dialogText = string.Format(Language.___RenameFailedMessageFormat2, source.FullPath.OriginalPath, errorMessage);
                    var dialogNotifier = DocumentsApplication.Application.UnityContainer.Resolve<DialogMessageNotifier>();
                    var dialogModel = new DesktopMessageBoxViewModel(MessageBoxButton.OK)
                    {
                        MessageText = Language.___ErrorRenamingFileOrFolder,
                        ExplanationText = dialogText,
                        Image = "/CalneVio.Common;Component/Resources/error.png"
                    };

                    dialogModel.SetDialogStyle(DialogStyle.Basic);
                    // The dialog is raised asynchronously, so the rename returns without waiting
                    // for the user.
                    dialogNotifier.RaiseDesktopMessageBoxAsync(dialogModel, null);
                }

                // If we were successful, at least for our folder, we need to regenerate a UiPath item.  In addition
                // due to the reentrant nature of the WPF thread, we can find some UI paradigms that cause the folder to
                // not have been retreived yet.  As a result, a tricky screen-flash can include not displaying the item
                // names for a moment until the EnumerateAllItems command catches back up to the real file system.
                if (finalFolderPath != null)
                {
                    // A fresh item is built even after a failure, in which case it still points at
                    // the source folder.
                    finalUiResult = new UIPathItem(finalFolderPath);
                }
            }

            return finalUiResult;
        }

        /// <summary>
        /// Cleans up the variables we are using as we rename things on the device
        /// </summary>
        internal void Cleanup()
        {
            EncryptedRemnantUiPath = null;
        }

        /// <summary>
        /// Determines if this device is an encrypted 6.0 type which requires special
        /// handling during the folder rename process.
        /// </summary>
        /// <param name="device"> Proxy representation of the device </param>
        /// <returns></returns>
        private static bool IsEncrypted60Device(IGallaViaInfo device)
        {
            if (device == null)
            {
                return false;
            }

            // All four conditions must hold: not a desktop device class, Java apps version exactly
            // 6.0, and encrypted.
            return  device.DeviceClass != CalneVio.Services.Device.DeviceClassType.Desktop &&
                    device.JavaAppsVersion.MajorVersion == 6 &&
                    device.JavaAppsVersion.MinorVersion == 0 &&
                    device.IsEncrypted;
        }

        /// <summary>
        /// Rename the current folder a special way on the given device.  This handles the scenario where the aggressive rename
        /// did create our new location but missed some number of files which resulted in our trying to rename
        /// a non-existent folder.  When this occurs, the best practice is to move the remaining files then
        /// delete the original folder.
        /// </summary>
        /// <param name="sourcePath"></param>
        /// <param name="destinationPath"></param>
        /// <returns>Because this function has the potential to move the path being renamed
        /// to a new location, the return value indicates where the final location is. For the normal
        /// rename operation, it will return the destination path.  WHEN the function encounters
        /// a special case where the MTP layer creates the destination file folder but it only moves some
        /// of the child items before returning, this method will say tell you where the folder is now located
        /// as well as mark where the controls need to redo their queries</returns>
        private IFolderPath RenameFolderForEncrypted60Devices(IFolderPath sourcePath, IFolderPath destinationPath)
        {
            IFolderPath finalFolderPath = null;

            using (var progress = new ProgressViewModel())
            {
                // Cancellation is disabled because a half-finished move cannot be stopped safely.
                progress.CancelEnabled = false;
                progress.ProgressMinValue = 0;
                // Counting children enumerates the whole source tree before the move starts; an
                // empty folder gives a maximum of 0.
                progress.ProgressMaxValue = sourcePath.GetAllChildren().Count();

                ActionWithProgressCommand renameFolderCommand = new ActionWithProgressCommand(
                    () => finalFolderPath = ExecuteRename(sourcePath, destinationPath),
                    progress, Language.Rename, Language.ProgressDisconnectLabel, progress.CancelEnabled);    

                // The bar is set to full before execution, so it shows activity rather than
                // per-item progress.
                progress.ProgressValue = progress.ProgressMaxValue;
                renameFolderCommand.Execute(null);

                // When both folders still exist after the move, the content is split across two
                // folders. The remnant records whichever folder the result does not point to, so
                // views can query it again.
                if (destinationPath.Exists && sourcePath.Exists)
                {
                    EncryptedRemnantUiPath = finalFolderPath != destinationPath ? new UIPathItem(destinationPath) : new UIPathItem(sourcePath);
                }
            }

            return finalFolderPath;
        }

        /// <summary>
        /// Executes a folder rename operation with the MTP layer
        /// </summary>
        /// <param name="sourceFolder">The original folder location</param>
        /// <param name="destinationFolder"> The destination folder location </param>
        /// <returns> A folder path representing the final destination of the contents of sourceFolder </returns>
        private static IFolderPath ExecuteRename(IFolderPath sourceFolder, IFolderPath destinationFolder)
        {
            IFolderPath finalFolderPath = null;

            // An empty destination name leaves the source untouched and returns it, which the
            // caller treats as failure.
            if (String.IsNullOrEmpty(destinationFolder.FolderName))
            {
                finalFolderPath = sourceFolder;
            }
            else
            {
                finalFolderPath = destinationFolder;
                // The destination is assigned before Move, so if Move throws, the caller's result
                // keeps its earlier value.
                sourceFolder.Move(destinationFolder);
            }

            return finalFolderPath;
        }
    }
}
