using System;
using System.Collections.Generic;
using System.IO;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using CalneVio.Common.Constants;
using CalneVio.Services.DeviceManager.Characteristics;

namespace CalneVio.Services.DeviceManager.Characteristics
{
    /// <summary>
    /// Root node validation and repair for device comms data file
    /// </summary>
    internal class CharacteristicsDataValidator
    {
        /// <summary>
        /// The active data path file
        /// </summary>
        private readonly IFilePath _appDataXml;
        /// <summary>
        /// The installation data file
        /// </summary>
        private readonly IFilePath _installXml;
        /// <summary>
        /// The active data folder
        /// </summary>
        private readonly IFolderPath _appDataXmlFolder;
        /// <summary>
        /// The installation data folder
        /// </summary>
        private readonly IFolderPath _installDataFolder;
        /// <summary>
        /// The reader for the install data
        /// </summary>
        private readonly DownloaderXmlReader _installXmlReader;
        /// <summary>
        /// The reader for the active data
        /// </summary>
        private readonly DownloaderXmlReader _appDataXmlReader;

        /// <summary>
        /// Creates an instance of the data validator class
        /// </summary>
        /// <param name="appDataXmlPath">The path to a device comms data container file</param>
        internal CharacteristicsDataValidator(IFilePath appDataXmlPath)
        {
            // The install copy is found under the application's base directory, so the same
            // DeviceData folder is used wherever the process was started.
            this._appDataXmlFolder = ConstantFolders.UserSupportedDevices;
            this._appDataXml = appDataXmlPath;
            this._installDataFolder = new FolderPath(AppDomain.CurrentDomain.BaseDirectory).Combine<IFolderPath>(new string[] { "DeviceData" });
            this._installXml = this._installDataFolder.Combine<IFilePath>(new string[] { "DeviceCharacteristics.xml" });
            this._installXmlReader = new DownloaderXmlReader(this._installXml);
            this._appDataXmlReader = new DownloaderXmlReader(this._appDataXml);
            // ValidateAppDataFiles reads ImageChecksums from the active reader, so both readers
            // are prepared here, before any validation runs.
            this._installXmlReader.InitializeImageChecksum();
            this._appDataXmlReader.InitializeImageChecksum();
        }

        /// <summary>
        /// Validates the root data file, repairs as necessary by
        /// initializing from installationdatafolder
        /// </summary>
        internal void ValidateAppDataFiles()
        {
            // A missing folder, a missing active file or a newer install version triggers a full
            // overwrite from the install folder. Otherwise only the missing files are filled in
            // below.
            if (!this._appDataXmlFolder.Exists || !this._appDataXml.Exists || this.IsInstallFilesetNewer)
            {
                this.RefreshDeviceCharacteristicsFiles(this._installDataFolder, this._appDataXmlFolder);
                return;
            }
            try
            {
                // Only file names listed in the active data's checksums are checked. Files already
                // present are never replaced here, and failures are logged rather than thrown.
                foreach (string imageFileName in this._appDataXmlReader.ImageChecksums.Keys)
                {
                    IFilePath appDataImageFile = this._appDataXmlFolder.Combine<IFilePath>(new string[] { imageFileName });
                    if (!appDataImageFile.Exists)
                    {
                        IFilePath installImageFile = this._installDataFolder.Combine<IFilePath>(new string[] { imageFileName });
                        if (installImageFile.Exists)
                        {
                            installImageFile.CopyTo(appDataImageFile);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                LogService.Logger.Warn("Exception thrown while validating device characteristics fileset", exception);
            }
        }

        /// <summary>
        /// Checks if version the root element in the install file is newer than the live version
        /// </summary>
        /// <returns>true if the install copy is newer</returns>
        private bool IsInstallFilesetNewer
        {
            get
            {
                VersionInfo installVersion = this._installXmlReader.XmlLocalVersion;
                VersionInfo appDataVersion = this._appDataXmlReader.XmlLocalVersion;
                LogService.Logger.InfoFormat("Install: {0} > Active: {1}", installVersion, appDataVersion);
                // Equal versions return false, so no full refresh happens.
                return (installVersion > appDataVersion);
            }
        }

        /// <summary>
        /// Copies files from souce directory to the destination directory
        /// </summary>
        /// <param name="src">Directory to copy the server device comms files from</param>
        /// <param name="dest">Directory to copy the user device comms files to</param>
        private void RefreshDeviceCharacteristicsFiles(IFolderPath src, IFolderPath dest)
        {
            try
            {
                dest.EnsureExists(new FileAttributes[0]);
            }
            catch
            {
            }
            // With no install folder nothing is copied and no error is raised.
            if (src.Exists)
            {
                foreach (IFilePath path in src.GetChildFiles())
                {
                    IFilePath file = dest.Combine<IFilePath>(new string[] { path.FileName });
                    // Every file from GetChildFiles overwrites its namesake in the destination.
                    path.CopyTo(file, true);
                }
            }
        }
    }
}
