/*
 * Acts as the module's device client for backup and restore. It tracks the current device and
 * reports whether that device has an internal SD card. It also requests access to the device,
 * registers a handler for device logins, and loads a backup file. LoadBackupFileList lists the
 * files in a folder whose data types the device can back up. CreateBackupFileName builds a backup
 * file name from the device name and today's date that does not clash with an existing file.
 */
namespace CalneVio.BackupRestore.Model
{
    using System;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.IO;
    using System.Text;
    using CalneVio.BackupRestore.ViewModel;
    using CalneVio.Common;
    using CalneVio.Services.Device;
    using CalneVio.Services.Device.BackupRestore;
    using CalneVio.Services.Device.Storage;
    using CalneVio.Services.DeviceManager;

    /// <summary>
    /// Represents a BackupRestoreModel.
    /// </summary>
    public class BackupRestoreModel : IDeviceClient
    {
        /// <summary>
        /// Taken by the CurrentDevice setter so that assignments from different threads are
        /// serialized; it is created in the constructor.
        /// </summary>
        private object _lock;
        public IDevice _currentDevice;

        public string Name
        {
            get { return "BackupRestore"; }
        }

        public string Status
        {
            get { return "Doing something"; }
        }

        /// <summary>
        /// Supplies text only for AcquireFail and returns true; for any other id it returns false
        /// and leaves v unchanged.
        /// </summary>
        bool IDeviceClient.LoadOperationContextString(DeviceClientOperationContextString id, ref string v)
        {
            switch (id)
            {
                case DeviceClientOperationContextString.AcquireFail:
                    v = "Warning: If you are not in Mass Storage Mode, your on-board device memory is not backed up or restored.";
                    return true;
            }

            return false;
        }

        public IDevice CurrentDevice
        {
            get
            {
                return _currentDevice;
            }

            set
            {
                lock (_lock)
                {
                    _currentDevice = value;
                }
            }
        }

        public bool HasInternalSDCard
        {
            get
            { 
                bool result = false;
                // Reports false when there is no device, when the volume list is null, or when the
                // device does not support media-card backup.
                if (CurrentDevice == null || CurrentDevice.MassStorageVolumes == null || !CurrentDevice.Capabilities.BackupMediacardBackupSupported)
                {
                    return result;
                }
                
                // An exception raised while enumerating volumes is logged, not thrown; the
                // property then returns what was found before it, normally false.
                try
                {
                    foreach (IMassStorageVolume volume in CurrentDevice.MassStorageVolumes)
                    {
                        if (volume != null && volume.Type == MassStorageVolumeType.InternalSDCard)
                        {
                            result = true;
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogService.Logger.Error("BackupRestoreModel::HasInternalSDCard exception", ex);
                }

                return result;
            }
        }

        public BackupLocationViewModel BackupLocationViewModel { get; set; }

        public AutoBackupViewModel AutoBackupViewModel { get; set; }

        public BackupHelpViewModel BackupHelpViewModel { get; set; }

        public BackupRestoreModel()
        {
            _lock = new object();
        }

        public DeviceAcquireResult AcquireDeviceRequest(DeviceAcquiredCompleteDelegate acquiredCompleteDelegate)
        {
            // Only an online device is asked; otherwise Failed is returned without contacting the
            // device, and the delegate is not passed on.
            if (CurrentDevice != null && CurrentDevice.IsOnline)
            {
                return CurrentDevice.AcquireDeviceRequest(this, DevicePriority.Normal, -1, TransportType.Any, acquiredCompleteDelegate);
            }

            return DeviceAcquireResult.Failed;
        }

        public void RegisterDeviceDelegate(DeviceAcquiredCompleteDelegate AutoBackupDelegate)
        {
            // Hands the delegate to the device manager with normal priority and any transport,
            // with this model as the owning client.
            IDeviceManager deviceManager = DesktopApplication.Resolver.Resolve<IDeviceManager>();
            deviceManager.RegisterDeviceLoginHandler(this, DevicePriority.Normal, TransportType.Any, AutoBackupDelegate);
        }
        
        public IBackupFile LoadBackupFile(string backupFileName)
        {
            return BackupFileLoader.Load(backupFileName);
        }

        internal ObservableCollection<BackupFileMeta> LoadBackupFileList(RestoreOptionsViewModel viewModel, string filePath)
        {
            // A missing folder is created; null is returned only when that create call yields
            // null.
            if (!Directory.Exists(filePath) && Directory.CreateDirectory(filePath) == null)
            {
                return null;
            }

            ObservableCollection<BackupFileMeta> result = new ObservableCollection<BackupFileMeta>();
            DirectoryInfo dir = new DirectoryInfo(filePath);
            // Only top-level files are read; subfolders are not searched.
            FileInfo[] files = dir.GetFiles(); 
            int type;
            foreach (FileInfo file in files)
            {
                // GetDataType returns a bit mask. A file is listed when any of its bits matches a
                // backup kind the device supports: a file with only TYPE_MASSSTORAGE set is shown
                // only if media-card backup is supported.
                type = BackupFileLoader.GetDataType(file.FullName);
                if ((CurrentDevice.Capabilities.BackupDatabaseBackupSupported && (type & (int)BackupFileDataType.TYPE_DATABASE) > 0) 
                    || ((CurrentDevice.Capabilities.BackupMediacardBackupSupported && (type & (int)BackupFileDataType.TYPE_MASSSTORAGE) > 0)
                    || CurrentDevice.Capabilities.BackupDeviceImageBackupSupported && (type & (int)BackupFileDataType.TYPE_DEVICE_IMAGE) > 0))
                {
                    // Every listed file is labelled "Full" and carries its last write time.
                    BackupFileMeta meta = new BackupFileMeta(viewModel, file.Name, "Full", file.LastWriteTime);
                    result.Add(meta);
                }
            }

            return result;
        }

        internal string CreateBackupFileName(string folder)
        {
            // Returns null for a null folder, a folder shorter than two characters, or no current
            // device.
            if (folder == null || folder.Length < 2)
            {
                return null;
            }

            if (CurrentDevice == null)
            {
                return null;
            }

            bool hasDirectoryException = false;
            string extension = ".bbb";
            // A failure to create the folder is logged. The name is still built, but the existence
            // check below is skipped.
            try
            {
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }
            }
            catch (Exception exp)
            {
                LogService.Logger.Error("Directory exception", exp);
                hasDirectoryException = true;
            }

            // fileNameBuilder holds the full path and is used only for the existence check;
            // originalFileNameBuilder holds the bare name that is returned.
            StringBuilder fileNameBuilder = new StringBuilder(folder);
            StringBuilder originalFileNameBuilder = new StringBuilder();

            if (!folder[folder.Length - 1].Equals('\\'))
            {
                fileNameBuilder.Append("\\");
            }
            // Marks where the file name begins within the full path, so the loop can swap in a new
            // name after the folder.
            int fileNameOffset = fileNameBuilder.Length;

            originalFileNameBuilder.Append(CurrentDevice.FriendlyName);
            // A new DateTimeFormatInfo is culture-invariant, with the short-date pattern
            // MM/dd/yyyy; turning its '/' separator into '-' keeps slashes out of the name.
            DateTimeFormatInfo myDTFI = new DateTimeFormatInfo();
            if (myDTFI.DateSeparator == "/")
            {
                myDTFI.DateSeparator = "-";
            }

            string strBackupDate = DateTime.Now.ToString("d", myDTFI);
            originalFileNameBuilder.Append(" ("); 
            originalFileNameBuilder.Append(strBackupDate); 
            originalFileNameBuilder.Append(")");
            // Marks the end of "FriendlyName (date)" before the extension, so the numbered
            // suffixes replace each other and do not pile up.
            int originalOffset = originalFileNameBuilder.Length;

            originalFileNameBuilder.Append(extension);
            string originalFileName = originalFileNameBuilder.ToString();
            // Invalid file-name characters in the device name or date are replaced with '_' in the
            // returned name; the folder part is left as it is.
            foreach (char errorChar in Path.GetInvalidFileNameChars())
            {
                if (originalFileName.Contains(errorChar.ToString()))
                {
                    originalFileNameBuilder.Replace(errorChar, '_');
                }
            }

            int index;
            if (!hasDirectoryException)
            {
                fileNameBuilder.Append(originalFileNameBuilder);
                index = 1;
                // When "Name (date).bbb" exists, the loop tries "Name (date)-1.bbb", then "-2",
                // and so on, until no file with that name exists in the folder.
                while (File.Exists(fileNameBuilder.ToString()))
                {
                    fileNameBuilder.Remove(fileNameOffset, fileNameBuilder.Length - fileNameOffset);
                    originalFileNameBuilder.Remove(originalOffset, originalFileNameBuilder.Length - originalOffset);
                    originalFileNameBuilder.Append("-"); 
                    originalFileNameBuilder.Append(index.ToString()); 
                    originalFileNameBuilder.Append(extension);
                    fileNameBuilder.Append(originalFileNameBuilder);
                    index ++;
                }
            }

            // Only the file name is returned, not the folder path.
            return originalFileNameBuilder.ToString();
        }
    }
}
