/*
 * Reads and writes per-device sync options that are stored as named settings on each of the
 * device's drives. Every setter builds a runtime-level SettingField and saves it to every drive.
 * Every getter picks one copy among the drives through FindMostRelevantSettingInDrives. If no
 * drive has the key, it falls back to a default: false, or version 1.0.0.16.
 * UpdateDrivesWithDeviceSettings writes the chosen copy of each of five keys back to all drives.
 * The drive list is read from the device on each call, so it reflects the drives present at that
 * time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Utilities;

namespace Torrora.Media.Device
{
    public class DeviceSettings
    {
        private readonly VersionInfo _mediaSyncVersion;

        public DeviceSettings(IGallaViaInfo device)
        {
            Device = device;
            // The running version is captured once at construction and is not re-read, so
            // MediaSyncVersion stays constant for this instance.
            _mediaSyncVersion = RegistryManager.GetRunningVersion();
        }

        private IGallaViaInfo Device { get; set; }

        public virtual VersionInfo MediaSyncVersion
        {
            get
            {
                return _mediaSyncVersion;
            }
        }

        /// <summary>
        /// Write-only: the OS value is pushed to the drives but can't be read back through this
        /// class.
        /// </summary>
        public virtual Torrora.Common.Utilities.OperatingSystem OsVersion
        {
            set
            {
                // send over os to all drives
                SettingField setting = new SettingField("OS_VERSION", value, LoadLocation.RUNTIME, true);
                UpdateDeviceSettingOnAllDrives(setting);
            }
        }

        public virtual VersionInfo MediaSyncVersionLastSync
        {
            get
            {
                SettingField setting = FindMostRelevantSettingInDrives("MEDIA_SYNC_VERSION");
                if (setting != null)
                {
                    return new VersionInfo(setting.Value.ToString());
                }
                // A device with no stored sync version on any drive is reported as version
                // 1.0.0.16.
                return new VersionInfo("1.0.0.16");
            }            
            set
            {
                // send over version to all drives
                SettingField setting = new SettingField("MEDIA_SYNC_VERSION", value, LoadLocation.RUNTIME, true);
                UpdateDeviceSettingOnAllDrives(setting);
            }
        }

        public bool IsInternalPreferred
        {
            get
            {
                SettingField setting = FindMostRelevantSettingInDrives("IS_INTERNAL_PREFERRED");
                // Convert.ToBoolean accepts "True" or "False" in any letter case and throws
                // FormatException for other text. A setting missing from every drive reads as
                // false.
                return (setting != null && Convert.ToBoolean(setting.Value.ToString()));
            }
            set
            {
                SettingField setting = new SettingField("IS_INTERNAL_PREFERRED", value, LoadLocation.RUNTIME, true);
                UpdateDeviceSettingOnAllDrives(setting);
            }
        }

        public bool AutoSync
        {
            get
            {
                SettingField setting = FindMostRelevantSettingInDrives("AUTOSYNC");
                return (setting != null && Convert.ToBoolean(setting.Value.ToString()));
            }
            set
            {
                SettingField setting = new SettingField("AUTOSYNC", value, LoadLocation.RUNTIME, true);
                UpdateDeviceSettingOnAllDrives(setting);
            }
        }

        public bool IsSmallDriveOK
        {
            get
            {
                SettingField setting = FindMostRelevantSettingInDrives("SMALL_DRIVE_OK");
                return (setting != null && Convert.ToBoolean(setting.Value.ToString()));
            }
            set
            {
                SettingField setting = new SettingField("SMALL_DRIVE_OK", value, LoadLocation.RUNTIME, true);
                UpdateDeviceSettingOnAllDrives(setting);
            }
        }

        private void UpdateDeviceSettingOnAllDrives(SettingField setting)
        {
            // Each drive is cast to the concrete GallaViaDriveInfo, so every drive the device
            // lists is expected to be of that type.
            foreach (GallaViaDriveInfo driveInfo in Device.Drives)
            {
                driveInfo.Settings.SaveSetting(setting);
            }
        }

        /// <summary>
        /// Find the setting closest to runtime, Most relevant found
        /// </summary>
        /// <param name="key">Key we are looking for for the setting</param>
        /// <returns></returns>
        private SettingField FindMostRelevantSettingInDrives(string key)
        {
            // Drives is enumerated more than once here (Count, First, foreach), so it must yield
            // the same drives each time. With no drives, null is returned.
            IEnumerable<IGallaViaDriveInfo> drives = Device.Drives;
            SettingField bestSetting = null;
            if (drives.Count() == 1)
            {
                IGallaViaDriveInfo driveInfo = drives.First();                
                bestSetting = driveInfo.Settings.GetSettingByName(key);
            }
            
            if (drives.Count() > 1)
            {
                // check all drives for latest setting
                foreach (GallaViaDriveInfo driveInfo in drives)
                {
                    SettingField setting = driveInfo.Settings.GetSettingByName(key);
                    // The first drive's copy is taken even when it is null. A later non-null copy
                    // replaces the current pick when its LoadedFrom is lower or equal, so the last
                    // drive wins ties. E.g. copies loaded from locations 2, none, 1 give the third
                    // drive's copy, and 2, 2 give the second drive's copy.
                    if (bestSetting == null)
                    {
                        bestSetting = setting;
                    }
                    else if (setting != null && setting.LoadedFrom <= bestSetting.LoadedFrom)
                    {
                        bestSetting = setting;                        
                    }
                }
            }
            return bestSetting;
        }

        /// <summary>
        /// Each of the five keys is resolved with the same lowest-LoadedFrom rule and saved back to
        /// every drive, so afterwards every drive holds the same copy of each key.
        /// </summary>
        public void UpdateDrivesWithDeviceSettings()
        {
            {
                SettingField testSetting = FindMostRelevantSettingInDrives("USER_CHOSEN_NAME");
                UpdateDeviceSettingOnAllDrives(testSetting);
            }

            {
                SettingField testSetting = FindMostRelevantSettingInDrives("IS_INTERNAL_PREFERRED");
                UpdateDeviceSettingOnAllDrives(testSetting);
            }

            {
                SettingField testSetting = FindMostRelevantSettingInDrives("AUTOSYNC");
                UpdateDeviceSettingOnAllDrives(testSetting);
            }

            {
                SettingField testSetting = FindMostRelevantSettingInDrives("MEDIA_SYNC_VERSION");
                UpdateDeviceSettingOnAllDrives(testSetting);
            }

            {
                SettingField testSetting = FindMostRelevantSettingInDrives("SMALL_DRIVE_OK");
                UpdateDeviceSettingOnAllDrives(testSetting);
            }
        }
    }
}
