using System;
using System.IO;
using Microsoft.Practices.Unity;
using Torrora.Application.Logging;
using Torrora.Application.Utilities;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;
using CalneVio.Common.Configuration;
using Torrora.Media.Device;

namespace Torrora.Media.Sync.SyncProviders
{
    /// <summary>
    /// Abstract class that deals with retrieving and setting the import location path.
    /// </summary>
    public abstract class ImportPathHelper : IImportPathHelper
    {
        /// <summary>
        /// Gets the import path.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="device">The device.</param>
        /// <returns></returns>
        public abstract IFolderPath GetImportPath(IUnityContainer container, IGallaViaInfo device);

        /// <summary>
        /// Sets the import path.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="pin">The pin.</param>
        /// <param name="folderPath">The folder path.</param>
        public abstract void SetImportPath(IUnityContainer container, uint pin, IFolderPath folderPath);

        /// <summary>
        /// Gets the media source.
        /// </summary>
        public abstract MediaSource MediaSource { get; }

        /// <summary>
        /// Gets the full path of the my <media type> folder.
        /// </summary>
        /// <returns></returns>
        protected abstract IFolderPath GetDefaultImportPathRoot();

        /// <summary>
        /// Gets the default import path.
        /// </summary>
        /// <param name="friendlyName">Name of the friendly.</param>
        /// <returns></returns>
        public IFolderPath GetDefaultImportPath(string friendlyName)
        {
            // Returns null when the folder cannot be created, so callers must handle a missing
            // default.
            IFolderPath defaultImportPath;
            try
            {
                defaultImportPath = GetDefaultImportPathRoot();

                // When a friendly name is given, the default folder becomes a per-device subfolder
                // under the media root.
                if (!string.IsNullOrEmpty(friendlyName))
                {
                    defaultImportPath = defaultImportPath.Combine(friendlyName);
                }

                // The folder is created here, so asking for the default path has the side effect
                // of creating a directory.
                defaultImportPath.EnsureExists();
            }
            catch (DirectoryNotFoundException)
            {
                LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_FULLPATH_CREATE_ENSURED_FOLDER,
                    "Could not create a default import folder path in this location, likely due to the user not having rights to read the root of the path.");
                    
                return null;
            }
            catch (UnauthorizedAccessException)
            {
                LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_GENERAL_ERROR,
                    "Could not create a default import folder path in this location, likely due to the user not having authorized access to the path.");

                return null;
            }
            catch
            {
                LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_GENERAL_ERROR,
                    "Default import folder path create failed.");

                return null;
            }

            return defaultImportPath;
        }

        /// <summary>
        /// Determines whether the import path is the default import path.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="device">The device.</param>
        /// <param name="friendlyName">Name of the friendly.</param>
        /// <returns></returns>
        public bool IsDefaultImportPath(IUnityContainer container, IGallaViaInfo device, string friendlyName)
        {
            // The abstract overload may persist the default path as a side effect.
            IFolderPath importPath = this.GetImportPath(container, device);
            if (importPath == null)
            {
                return false;
            }

            // Equals against a null default returns false for a non-null import path.
            return importPath.Equals(GetDefaultImportPath(friendlyName));
        }

        /// <summary>
        /// Gets the import path.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="device">The device.</param>
        /// <param name="deviceSetting">The device setting.</param>
        /// <param name="getRegistrySetting">The get registry setting.</param>
        /// <returns></returns>
        protected IFolderPath GetImportPath(IUnityContainer container, IGallaViaInfo device, string deviceSetting, System.Func<string> getRegistrySetting)
        {
            // The per-device setting is keyed by section "Media", the PIN as a decimal string, and
            // the setting name.
            string importPath = SimpleConfiguration.GetDeviceSetting(container, "Media", device.Pin.ToString(), deviceSetting, string.Empty);
            if (string.IsNullOrEmpty(importPath))
            {
                // The registry value is consulted only when the settings file holds no value.
                importPath = getRegistrySetting();
            }

            // The default path is computed, and its folder created, only when both sources are
            // empty.
            IFolderPath importFolderPath = string.IsNullOrEmpty(importPath)
                                               ? GetDefaultImportPath(device.FriendlyName)
                                               : new FolderPath(importPath);

            // When the default cannot be created (null), nothing is stored, so the next call tries
            // again.
            if (string.IsNullOrEmpty(importPath) && importFolderPath != null)
            {
                // Only store the default path when neither the settings file nor the registry holds one
                this.SetImportPath(container, device.Pin, importFolderPath, deviceSetting);
            }

            return importFolderPath;
        }

        /// <summary>
        /// Sets the import path.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="pin">The pin.</param>
        /// <param name="folderPath">The folder path.</param>
        /// <param name="deviceSetting">The device setting.</param>
        protected void SetImportPath(IUnityContainer container, uint pin, IFolderPath folderPath, string deviceSetting)
        {
            // OriginalPath is stored so the path reads back exactly as it was given.
            SimpleConfiguration.CommitDeviceSetting(container, "Media", pin.ToString(), deviceSetting, folderPath.OriginalPath);
            // The configuration is saved on every set, so each change reaches disk immediately.
            SimpleConfiguration.SaveConfiguration(container);
        }
    }
}
