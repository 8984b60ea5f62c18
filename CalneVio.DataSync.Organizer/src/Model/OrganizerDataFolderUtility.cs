/*
 * Works out where organizer data lives and moves older sync data folders into the current local
 * location. Current paths are built from ConstantFolders.LocalApplicationData, while the
 * registry-backed lookup is used to find the old config folder, with roaming app data as its
 * fallback. Both migrations return true when there is nothing to move, when the destination
 * already exists, or when the move succeeds. They return false only after a move throws, and in
 * that case they try to remove what reached the destination. MigrateDataFolders runs only the
 * config folder migration.
 */
using System;
using System.IO;
using CalneVio.Common.Constants;
using CalneVio.DataSync.PiSynchFacade;
using CalneVio.Services.Configuration;
using Microsoft.Win32;

namespace CalneVio.DataSync.Organizer.Model
{
    internal class OrganizerDataFolderUtility
    {
        public const string DataPathConfigSettingName = "OrganizerFilePath";
        /// <summary>
        /// Folder names for the Sync SDK data and its release and debug subfolders, which
        /// MigrateSyncSdkDataFolder moves one at a time.
        /// </summary>
        public const string SyncSdkDataFolderName = "XCPCSync.OEM";
        public const string SyncSdkDebugFolderName = "SyncSDK.209.601";
        public const string SyncSdkReleaseFolderName = "SyncSDK.209.603";

        /// <summary>
        /// Reads the "App Data Path" value under the current user's hive through RegistryEntry,
        /// passing defaultValue and the config setting name along with it.
        /// </summary>
        public static string GetDataFolderPathFromRegistry(string defaultValue)
        {
            RegistryEntry dataPathEntry = new RegistryEntry("Software\\Research In Motion\\GallaVia\\", "App Data Path", defaultValue,
                                                            DataPathConfigSettingName, Microsoft.Win32.Registry.CurrentUser);
            return dataPathEntry.GetValue<string>();            
        }

        /// <summary>
        /// This overload defaults to local app data, unlike MigrateSyncConfigFolder, which passes
        /// roaming app data.
        /// </summary>
        public static string GetDataFolderPathFromRegistry()
        {
            return GetDataFolderPathFromRegistry(ConstantFolders.LocalApplicationData.ToString());
        }

        /// <summary>
        /// Does not consult the registry, and every current path and migration destination below
        /// starts here.
        /// </summary>
        public static string GetDataFolderPath()
        {
            return ConstantFolders.LocalApplicationData.ToString();
        }

        public static string GetSyncConfigFolderPath()
        {
            return Path.Combine(GetDataFolderPath(), Constants.TorroraConfigSubFolderPath);
        }

        /// <summary>
        /// Adds a per-device subfolder, named by OrganizerModel.GetDevicePin(devicePin), under the
        /// sync config folder.
        /// </summary>
        public static string GetDeviceSyncConfigFolderPath(uint devicePin)
        {
            return Path.Combine(GetSyncConfigFolderPath(), OrganizerModel.GetDevicePin(devicePin));
        }

        /// <summary>
        /// Moves the whole config folder in one Directory.Move call and is the only migration run
        /// by MigrateDataFolders.
        /// </summary>
        static internal bool MigrateSyncConfigFolder()
        {
            //Old torrora sync config data folder was stored in roaming appdata folder
            string oldSyncConfigDataFolderPath = Path.Combine(GetDataFolderPathFromRegistry(ConstantFolders.ApplicationData.ToString()),
                                                 Constants.TorroraConfigSubFolderPath);

            // Nothing to migrate returns true.
            if (Directory.Exists(oldSyncConfigDataFolderPath)) //The old folder exists
            {
                LogService.Logger.Debug("Old sync config data folder exists");
                //New torrora sync config data folder is stored in local appdata folder
                string newSyncConfigDataFolderPath = GetSyncConfigFolderPath();
                // An existing destination is never merged or overwritten, so the old folder stays
                // where it is and the method still returns true.
                if (!Directory.Exists(newSyncConfigDataFolderPath)) //New folder doesn't exist, move here
                {
                    try
                    {
                        LogService.Logger.DebugFormat("Move \"{0}\" to \"{1}\"", oldSyncConfigDataFolderPath, newSyncConfigDataFolderPath);
                        // If the move throws, the catch logs the error and control falls through
                        // to the cleanup below instead of returning.
                        Directory.Move(oldSyncConfigDataFolderPath, newSyncConfigDataFolderPath);
                        LogService.Logger.Debug("Successfully moved old sync config data folder to new location");
                        return true;
                    }
                    catch (Exception e)
                    {
                        LogService.Logger.Error("Failed to move old sync config data folder to new location. Exception:", e);
                    }

                    // Reached only after the move threw.
                    LogService.Logger.Warn("Failed to migrate sync sdk data folder. Remove partially migrated sync config files");
                    try
                    {
                        // The destination did not exist before the move, so anything found there
                        // now came from this attempt. The recursive delete removes it, and any
                        // failure is logged and swallowed so the method still returns false.
                        if (Directory.Exists(newSyncConfigDataFolderPath))
                        {
                            LogService.Logger.DebugFormat("Delete \"{0}\"", newSyncConfigDataFolderPath);
                            Directory.Delete(newSyncConfigDataFolderPath, true);
                        }
                    }
                    catch (Exception e)
                    {
                        LogService.Logger.Error("Failed to remove partially migrated sync config files", e);
                    }

                    return false;
                }
                else
                {
                    LogService.Logger.Warn("Can't migrate sync config data folder. Destination folder exists");
                }
            }

            return true;
        }

        //Tries to moves the Sync SDK data folders to the new location, and return true if successful
        //Logs errors on failure
        public static bool MigrateSyncSdkDataFolder()
        {
            //Old Sync SDK data folder was stored directly inside appdata root folder
            string oldSyncSdkDataFolderPath = Path.Combine(ConstantFolders.ApplicationDataRoot.ToString(), SyncSdkDataFolderName);
            // The old location is the app data root itself, not the registry path. Only the
            // release and debug subfolders are moved, so any other content of the old folder stays
            // behind.
            if (Directory.Exists(oldSyncSdkDataFolderPath)) //The old folder exists
            {
                LogService.Logger.Debug("Old sync sdk data folders exists");
                //New Sync SDK data folder is stored inside the new Organizer data folder
                string newSyncSdkDataFolderPath = Path.Combine(GetDataFolderPath(), SyncSdkDataFolderName);
                if (!Directory.Exists(newSyncSdkDataFolderPath)) //New folder doesn't exist, move here
                {
                    try
                    {
                        // Creating the parent first gives each subfolder Directory.Move an
                        // existing target parent.
                        Directory.CreateDirectory(newSyncSdkDataFolderPath);

                        string oldReleaseDataFolderPath = Path.Combine(oldSyncSdkDataFolderPath, SyncSdkReleaseFolderName);
                        string newReleaseDataFolderPath = Path.Combine(newSyncSdkDataFolderPath, SyncSdkReleaseFolderName);
                        // A subfolder is moved only if it exists in the old place and not in the
                        // new one. For example, with only the release subfolder present, just that
                        // one moves and the method returns true.
                        if (Directory.Exists(oldReleaseDataFolderPath) && !Directory.Exists(newReleaseDataFolderPath))
                        {
                            LogService.Logger.DebugFormat("Move \"{0}\" to \"{1}\"", oldReleaseDataFolderPath, newReleaseDataFolderPath);
                            Directory.Move(oldReleaseDataFolderPath, newReleaseDataFolderPath);
                        }

                        string oldDebugDataFolderPath = Path.Combine(oldSyncSdkDataFolderPath, SyncSdkDebugFolderName);
                        string newDebugDataFolderPath = Path.Combine(newSyncSdkDataFolderPath, SyncSdkDebugFolderName);
                        if (Directory.Exists(oldDebugDataFolderPath) && !Directory.Exists(newDebugDataFolderPath))
                        {
                            LogService.Logger.DebugFormat("Move \"{0}\" to \"{1}\"", oldDebugDataFolderPath, newDebugDataFolderPath);
                            // If this move throws after the release subfolder has already moved,
                            // the cleanup below moves the release subfolder back.
                            Directory.Move(oldDebugDataFolderPath, newDebugDataFolderPath);
                        }

                        LogService.Logger.Debug("Successfully moved sync sdk data folder to new location");
                        return true;
                    }
                    catch (Exception e)
                    {
                        LogService.Logger.Error("Failed to move old sync sdk data folder to new location. Exception: ", e);
                    }
                    
                    LogService.Logger.Warn("Failed to migrate sync sdk data folder. Remove partially migrated sync sdk data files");
                    try
                    {
                        // The new folder was created by this call, so deleting it recursively
                        // removes only partly moved data; subfolders already moved are first
                        // returned to the old location.
                        if (Directory.Exists(newSyncSdkDataFolderPath))
                        {
                            // Reverses each move that completed, but never onto a subfolder that
                            // already exists at the old location.
                            foreach (string subFolderName in new[] { SyncSdkReleaseFolderName, SyncSdkDebugFolderName })
                            {
                                string movedFolderPath = Path.Combine(newSyncSdkDataFolderPath, subFolderName);
                                string originalFolderPath = Path.Combine(oldSyncSdkDataFolderPath, subFolderName);
                                if (Directory.Exists(movedFolderPath) && !Directory.Exists(originalFolderPath))
                                {
                                    LogService.Logger.DebugFormat("Move \"{0}\" to \"{1}\"", movedFolderPath, originalFolderPath);
                                    Directory.Move(movedFolderPath, originalFolderPath);
                                }
                            }

                            LogService.Logger.DebugFormat("Delete \"{0}\"", newSyncSdkDataFolderPath);
                            // The recursive delete then removes the created folder and anything
                            // left in it. Errors are logged and swallowed, and the method returns
                            // false.
                            Directory.Delete(newSyncSdkDataFolderPath, true);
                        }
                    }
                    catch (Exception e)
                    {
                        LogService.Logger.Error("Failed to remove partially migrated sync sdk data files migration. Exception: ", e);
                    }

                    return false;
                }
                else
                {
                    LogService.Logger.Warn("Can't migrate sync sdk data folder. Destination folder exists");
                }
            }

            return true;
        }

        /// <summary>
        /// MigrateSyncSdkDataFolder is not called from here.
        /// </summary>
        public static bool MigrateDataFolders()
        {
            return MigrateSyncConfigFolder();
        }
    }
}
