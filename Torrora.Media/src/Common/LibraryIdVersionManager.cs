using System.Globalization;
using Torrora.Application.Logging;
using Torrora.Application.Utilities;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;

namespace Torrora.Media.Common
{
    /// <summary>
    /// Moves v6.0.2 library files and folders to names built from the v6.0.3 ids.
    /// </summary>
    public class LibraryIdVersionManager
    {
        #region File upgrading methods

        /// <summary>
        /// Upgrades files from v602 to v603 for each library type.  It does this by changing the renaming
        /// the old file names to the corresponding new file names.
        /// </summary>
        /// <param name="settingsFolder"></param>
        public void UpgradeTransactionFiles(IFolderPath settingsFolder)
        {
            // Each desktop library is handled on its own; a missing old file is skipped.
            UpgradeTransactionFilePath(LibraryIdentifier.DesktopPictureLibrary, settingsFolder);
            UpgradeTransactionFilePath(LibraryIdentifier.DesktopVideoLibrary, settingsFolder);
            UpgradeTransactionFilePath(LibraryIdentifier.WmpLibrary, settingsFolder);

            // Runs after the fenreto renames, so any WMP file still left under the old id is caught
            // here.
            UpgradeWmsFilesForWmp(settingsFolder);
        }

        /// <summary>
        /// Upgrades the device transaction files 
        /// </summary>
        /// <param name="devicePin"></param>
        public void UpgradeDeviceTransactionFiles(uint devicePin)
        {
            Validate.ParamNotZero(devicePin, "devicePin");

            UpgradeDeviceTransactionFilePath(LibraryIdentifier.DevicePictureLibrary,
                RegistryManagerMediaSync.GetPictureImportPath(), devicePin);
            UpgradeDeviceTransactionFilePath(LibraryIdentifier.DeviceVideoLibrary,
                RegistryManagerMediaSync.GetVideoImportPath(), devicePin);
        }

        /// <summary>
        /// Upgrades the device transaction files move the old file to a file that uses the new
        /// library id algorithm defined in v603.
        /// </summary>
        /// <param name="libraryIdentifier"></param>
        /// <param name="importFolder"></param>
        /// <param name="devicePin"></param>
        private static void UpgradeDeviceTransactionFilePath(LibraryIdentifier libraryIdentifier, 
            string importFolder, uint devicePin)
        {

            switch(libraryIdentifier)
            {
                case LibraryIdentifier.DevicePictureLibrary:
                case LibraryIdentifier.DeviceVideoLibrary:
                    // Without an import folder there is no import-style file name to move to.
                    if (string.IsNullOrEmpty(importFolder) || devicePin == 0)
                    {
                        return;
                    }
                    var settingsFolder = MediaSyncConstantFolders.ApplicationData;
                    var newLibId = LibraryIdGenerator.GetDeviceLibraryId(libraryIdentifier, devicePin);
                    // The old path is built from the new device id: a device file moves from the
                    // plain id name to the id_importhash name.
                    var oldFilePath = LibraryFilePathHelper.GetLibraryFilePath(
                        newLibId,
                        settingsFolder);
                    var newFilePath = LibraryFilePathHelper.GetLibraryFilePath(
                        newLibId,
                        settingsFolder,
                        new FolderPath(importFolder));

                    // The move result is ignored, so a failed move is simply left for a later run.
                    oldFilePath.TryMove(newFilePath);
                    break;
            }
        }

        /// <summary>
        /// Removes the cache file at the path provided.
        /// </summary>
        /// <param name="infoCache">The path to the cache file.</param>
        /// <returns>True if successful.</returns>
        public bool TryRemoveInformationCache(IFilePath infoCache)
        {
            return infoCache.TryDelete();
        }

        public void UpgradeMobileAlbumArtFolder()
        {
            var oldWMPLibId = LibraryIdGenerator.GetV602DesktopLibraryId(
                                                LibraryIdentifier.WmpLibrary);

            var parentFolder = MediaSyncConstantFolders.UserMobileAlbumArtCache;
            // Both folders sit under the album art cache root, named by the old and new WMP ids.
            var oldLocation = parentFolder.Combine<IFolderPath>(oldWMPLibId.ToFileNameString());

            var newWMPLibId = LibraryIdGenerator.GetDesktopLibraryId(LibraryIdentifier.WmpLibrary);
            var newLocation = parentFolder.Combine<IFolderPath>(newWMPLibId.ToFileNameString());

            UpgradeFolderPath(oldLocation, newLocation);
        }

        /// <summary>
        /// Maps the v6.0.2 WMP id to the current one and returns every other id unchanged.
        /// </summary>
        public static IntegerLibraryId GetLibraryId(IntegerLibraryId libraryId)
        {
            var wmpOldLibId = LibraryIdGenerator.GetV602DesktopLibraryId(LibraryIdentifier.WmpLibrary);
            if (libraryId == wmpOldLibId)
            {
                return LibraryIdGenerator.GetDesktopLibraryId(LibraryIdentifier.WmpLibrary);
            }

            return libraryId;
        }

        /// <summary>
        /// Upgrades the transaction file path to a file name that uses the new library 
        /// id algorigthm (defined in v603).
        /// </summary>
        /// <param name="libraryIdentifier"></param>
        /// <param name="settingsFolder"></param>
        private void UpgradeTransactionFilePath( LibraryIdentifier libraryIdentifier,
                                                IFolderPath settingsFolder)
        {
            var oldLibId = LibraryIdGenerator.GetV602DesktopLibraryId(
                                libraryIdentifier);

            // Uses the same lower-case hex name as LibraryFilePathHelper, so the new name matches
            // what it will look up.
            var oldFileName = string.Format(CultureInfo.CurrentCulture, "{0:x}", oldLibId.AsInt64);
            var oldSettingsFile = settingsFolder.ChildFileWithExtension(oldFileName, "fenreto");

            var newLibId = LibraryIdGenerator.GetDesktopLibraryId(
                                libraryIdentifier);

            var newFileName = string.Format(CultureInfo.CurrentCulture,
                                            "{0:x}", newLibId.AsInt64);
            var newSettingsFile = settingsFolder.ChildFileWithExtension(newFileName, "fenreto");


            UpgradeFilePath(oldSettingsFile, newSettingsFile);
        }

        private void UpgradeWmsFilesForWmp(IFolderPath settingsFolder)
        {
            //If you need to upgrade any other files from v602 to v603 I would suggest adding those
            //exts to these lists here.  For example, if you need to upgrade album art or something
            //then add those exts here.
            var oldLibId = LibraryIdGenerator.GetV602DesktopLibraryId(
                                                LibraryIdentifier.WmpLibrary);
            var newLibId = LibraryIdGenerator.GetDesktopLibraryId(
                                                LibraryIdentifier.WmpLibrary);

            var oldSpecs = new System.Collections.Generic.List<string>();
            // The wildcard matches every extension that starts with the old id, such as fenreto and
            // wms.
            oldSpecs.Add(oldLibId.ToFileNameString() + ".*");

            //First move the fenreto or wms files
            foreach (IFilePath mediaFile in settingsFolder.GetChildFiles(false, oldSpecs))
            {
                // Double-extension files (cache.dat, changes.dat) are left for their own upgrades below.
                if (!string.Equals(mediaFile.FileNameWithoutExtension, oldLibId.ToFileNameString(), System.StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                // Keeps the file's extension and swaps only the id part of the name.
                var newFileName = newLibId.ToFileNameString() + "." + mediaFile.FileExtension;

                mediaFile.TryMove(mediaFile.Parent.Combine<IFilePath>(newFileName));
            }

            var oldCacheFile = settingsFolder.ChildFileWithExtension(oldLibId.ToFileNameString(),
                "cache.dat");
            var newCacheFile = settingsFolder.ChildFileWithExtension(newLibId.ToFileNameString(),
                "cache.dat");
            UpgradeFilePath(oldCacheFile, newCacheFile);

            var oldChangeFile = settingsFolder.ChildFileWithExtension(oldLibId.ToFileNameString(),
               "changes.dat");
            var newChangeFile = settingsFolder.ChildFileWithExtension(newLibId.ToFileNameString(),
               "changes.dat");
            UpgradeFilePath(oldChangeFile, newChangeFile);
        }

        /// <summary>
        /// Generic method to upgrade a file.
        /// </summary>
        /// <param name="oldFilePath"></param>
        /// <param name="newFilePath"></param>
        public void UpgradeFilePath(IFilePath oldFilePath, IFilePath newFilePath)
        {
            // Only moves when the old file exists and the new one doesn't, so an existing new file
            // is never overwritten and a second run does nothing.
            if (oldFilePath.Exists && !newFilePath.Exists)
            {
                LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_UBER_DEBUG,
                    string.Format("Upgrading file: {0}", oldFilePath));
                bool wasMoved = oldFilePath.TryMove(newFilePath);

                if (!wasMoved)
                {
                    LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_UBER_DEBUG,
                        string.Format("Failed to move file path from: {0}, to: {1}", oldFilePath, newFilePath));
                }
            }
        }

        /// <summary>
        /// Generic method to upgrade a folder.
        /// </summary>
        /// <param name="oldFolderPath"></param>
        /// <param name="newFolderPath"></param>
        private void UpgradeFolderPath(IFolderPath oldFolderPath, IFolderPath newFolderPath)
        {
            // Same rule as for files: moves only when the old folder exists and the new one does
            // not.
            if (oldFolderPath.Exists && !newFolderPath.Exists)
            {
                LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_UBER_DEBUG,
                    string.Format("Upgrading folder: {0}", oldFolderPath));
                bool wasMoved = oldFolderPath.TryMove(newFolderPath);

                if (!wasMoved)
                {
                    LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_UBER_DEBUG,
                        string.Format("Failed to move folder path from: {0}, to: {1}", oldFolderPath, newFolderPath));
                }
            }
        }

        #endregion
    }
}
