using System;
using System.Linq;
using System.Collections;
using System.IO;

using CalneVio.Services.Device;
using Torrora.Media.Device;
using CalneVio.Common;
using CalneVio.Common.Resources;
using Torrora.Media.Device.Support;
using Torrora.Common.Utilities;
using Torrora.Common.Filesystem;
using CalneVio.Services.FileSystem;
using Torrora.Common.Utilities.Events;
using CalneVio.Services.DeviceManager;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;

namespace Torrora.Media.Device
{
    /// <summary>
    /// Type that represents media settings for device. This value is 
    /// persisted between sessions.
    /// </summary>
    public class DriveSettings
    {
        private readonly IFilePath _mediaSettingsFile;
        private readonly uint _devicePin;
        private readonly bool _isInternal;
        private bool _isDirty;
        private Hashtable _allSettings;
        /// <summary>
        /// Line breaks are stripped from values because a newline would split one name=value record
        /// into two lines.
        /// </summary>
        private readonly char[] UNSUPPORTED_CHARS = new char[]{'\n','\r'};
        private readonly object _tempFileLock = new object();
        private bool _inMemoryOnly;

        /// <summary>
        /// Construct an instance of device settings.
        /// </summary>
        /// <param name="mediaSettingsFile">File path for persistent device settings.</param>
        /// <param name="devicePin">Device pin (primary key) for device settings.</param>
        /// <param name="isInternal">Is device drive internal?.</param>
        public DriveSettings(IFilePath mediaSettingsFile, uint devicePin, bool isInternal)
        {
            _mediaSettingsFile = mediaSettingsFile;
            _devicePin = devicePin;
            _isInternal = isInternal;
            // A new instance starts dirty, so the first save writes the file even if nothing was
            // set.
            _isDirty = true;
            _allSettings = new Hashtable();
        }

        /// <summary>
        /// The username used during known device discovery.
        /// Only makes sense when on an internal drive.
        /// </summary>
        public string AutofillName
        {
            set
            {
                // This only fills the value once; later sets are ignored while a value is stored,
                // and loaded values win over runtime ones.
                if (AutofillName == null)
                {
                    SettingField field = new SettingField("AUTOFILL_NAME", value, LoadLocation.RUNTIME, false);
                    updateOrAddSetting("AUTOFILL_NAME", field);
                }
            }
            get
            {
                if (_allSettings.ContainsKey("AUTOFILL_NAME"))
                {
                    return _allSettings["AUTOFILL_NAME"].ToString();
                }
                return null;
            }
        }

        /// <summary>
        /// Resolved unknown folder for the device.
        /// Only makes sense when on an internal drive.
        /// </summary>
        public string UnknownFolder
        {
            set
            {
                if (UnknownFolder == null)
                {
                    SettingField field = new SettingField("UNKNOWN_FOLDER", value, LoadLocation.RUNTIME, false);
                    updateOrAddSetting("UNKNOWN_FOLDER", field);
                }
            }
            get
            {
                if (_allSettings.ContainsKey("UNKNOWN_FOLDER"))
                {
                    return _allSettings["UNKNOWN_FOLDER"].ToString();
                }
                return null;
            }
        }


        /// <summary>
        /// Resolved compilation folder for the device.
        /// Only makes sense when on an internal drive.
        /// </summary>
        public string CompilationFolder
        {
            set
            {
                if (CompilationFolder == null)
                {
                    SettingField field = new SettingField("COMPILATION_FOLDER", value, LoadLocation.RUNTIME, false);
                    updateOrAddSetting("COMPILATION_FOLDER", field);
                }
            }
            get
            {
                if (_allSettings.ContainsKey("COMPILATION_FOLDER"))
                {
                    return _allSettings["COMPILATION_FOLDER"].ToString();
                }
                return null;
            }
        }

        /// <summary>
        /// Autofill status setting.
        /// </summary>
        public bool Autofill
        {
            set
            {
                SettingField field = new SettingField("AUTOFILL", value, LoadLocation.RUNTIME, false);
                updateOrAddSetting("AUTOFILL", field);
            }
            get
            {
                // A missing key reads as false. A stored value other than true or false throws
                // FormatException.
                return (_allSettings.ContainsKey("AUTOFILL") && Convert.ToBoolean(_allSettings["AUTOFILL"].ToString()));
            }
        }


        /// <summary>
        /// Get or set the pin from a stored settings file.  This is only
        /// available on external drives, where the metadata on the phone can be re-used
        /// as drive settings when the mount path is the only identifier available.
        /// DevicePin is available for PIN based identification, but is not always
        /// set if the device is paired or encountered for the first time.
        /// </summary>
        public uint CurrentDevicePIN
        {
            set
            {
                // The pin is stored only for external drives, where the mount path may be the only
                // identity; internal drives throw on both get and set.
                if (_isInternal)
                {
                    throw new InvalidOperationException();
                }

                SettingField field = new SettingField("CURRENT_DEVICE_PIN", value, LoadLocation.RUNTIME, false);
                updateOrAddSetting("CURRENT_DEVICE_PIN", field);
            }
            get
            {
                if (_isInternal)
                {
                    throw new InvalidOperationException();
                }

                if (_allSettings.ContainsKey("CURRENT_DEVICE_PIN"))
                {
                    // The loader accepts letters, but UInt32.Parse here takes decimal digits only,
                    // so a stored value with letters throws FormatException.
                    return UInt32.Parse(_allSettings["CURRENT_DEVICE_PIN"].ToString());
                }
                return 0;
            }
        }

        /// <summary>
        /// Free space setting.
        /// </summary>
        public long ReservedSpace
        {
            set
            {

                SettingField field = new SettingField("RESERVED_SPACE", value, LoadLocation.RUNTIME, false);
                updateOrAddSetting("RESERVED_SPACE", field);
                //when the reserved space changes we need to report it in the Stats so
                //run reports can reveal stats nicely
                Stats.ReportReservedSpaceChange();
            }
            get
            {
                if (_allSettings.ContainsKey("RESERVED_SPACE"))
                {
                    return Int64.Parse(_allSettings["RESERVED_SPACE"].ToString());
                }
                // -1 means no reserved space has been set; IsComplete depends on this same key.
                return -1;
            }
        }

        /// <summary>
        /// Whether Wireless Drive is enabled on the device.
        /// </summary>
        public bool WifiEnabled
        {
            set
            {
                SettingField field = new SettingField("WIFI_ENABLED", value, LoadLocation.RUNTIME, false);
                updateOrAddSetting("WIFI_ENABLED", field);

            }
        }

        /// <summary>
        /// Whether Remote is shown on the device.
        /// </summary>
        public bool ShowRemote
        {
            set
            {
                SettingField field = new SettingField("SHOW_REMOTE", value, LoadLocation.RUNTIME, false);
                updateOrAddSetting("SHOW_REMOTE", field);

            }
        }

        /// <summary>
        /// Identifier of the library the device settings belong to.
        /// </summary>
        public virtual string LibraryId
        {
            set
            {
                SettingField field = new SettingField("LIBRARY_ID", value, LoadLocation.RUNTIME, false);
                updateOrAddSetting("LIBRARY_ID", field);
            }
            get
            {
                if (_allSettings.ContainsKey("LIBRARY_ID"))
                {
                    return _allSettings["LIBRARY_ID"].ToString();
                }

                // Needs to be empty string to support OTA backup,
                // since the default value will be the owner library's guid. 
                return string.Empty;
            }
        }

        /// <summary>
        /// Determine if device settings that are relevant to the FENRETO have been determined   
        /// </summary>
        public bool IsComplete
        {
            get
            {
                // Only RESERVED_SPACE is checked, so any drive that has a reserved space counts as
                // complete.
                return _allSettings.ContainsKey("RESERVED_SPACE") ? true : false;
            }
        }

        /// <summary>
        /// Marks device settings as not persist-able to the device.
        /// </summary>
        public void MarkInMemoryOnly()
        {
            // LoadSettings clears this flag again.
            _inMemoryOnly = true;
        }

        /// <summary>
        /// Persists device settings to device.
        /// </summary>
        public void SaveSettings()
        {
            // _isDirty is never cleared after a write, so repeated calls keep rewriting until
            // something calls updateOrAddSetting with makeDirty false.
            if (_isDirty == false)
            {
                return;
            }
            if (_inMemoryOnly)
            {
                return;
            }

            // If a file locking issue happens, don't leave the app unusable.
            // Just log an error and continue.
            try
            {
                // Have to set temp settings file '.$$' before other settings
                // file '.settings' to make sure it doesn't get backed up.
                IFilePath finalFile = _mediaSettingsFile;
                // The temp file sits beside the final file with the same name and a .$$ extension,
                // so the later move stays inside one folder.
                IFilePath tempSettingsFile = finalFile.Parent.ChildFileWithExtension(finalFile.FileName, ".$$");

                // Write to a temporary file.  Once we're done, move it over (an atomic operation)
                // so the BBM thumbsDrive.db will never see this in a half-written state.
                lock (_tempFileLock)
                {
                    using (StreamWriter settings = new StreamWriter(tempSettingsFile.Create()))
                    {
                        // Hashtable order is undefined, so the line order in the file can change
                        // between saves.
                        foreach (SettingField field in _allSettings.Values)
                        {
                            settings.Write(field.Name);
                            settings.Write("=");
                            string value = field.Value.ToString();
                            // Values are trimmed here, and LoadSettings trims them again, so
                            // leading or trailing spaces never survive a round trip.
                            string sanitized = value.Trim().Trim(UNSUPPORTED_CHARS);
                            settings.WriteLine(sanitized);
                        }
                        settings.Close();
                    }

                    // Delete the old (uh) file if it exists, then move the new one into place.
                    // In case of a failure here, the local media sync SHOULD automatically
                    // recreate thumbsDrive.db if it doesn't exist.
                    if (finalFile.Exists)
                    {
                        // The delete and the move are two steps, so a failure between them can
                        // leave only the .$$ file on disk.
                        finalFile.TryDelete();
                    }

                    tempSettingsFile.TryMove(finalFile);
                }
            }
            catch (IOException e)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_WRITE_SETTINGS_ERROR);
            }
        }

        /// <summary>
        /// Persists device settings to machine.
        /// </summary>
        public void SaveSettingsOnMachine()
        {
            if (!_isDirty)
            {
                return;
            }

            // In memory only skips saving settings to the board.
            // Saving settings to the drive should be skipped for simulated connection.
            if (_inMemoryOnly)
            {
                return;
            }

            try
            {
                // The machine copy is keyed by the pin in hex, for example pin 305419896 gives the
                // file 12345678.settings.
                IFilePath settingsPath = Torrora.Application.Utilities.Constants.MediaSyncConstantFolders.ApplicationData
                    .ChildFileWithExtension(string.Format("{0:X}", _devicePin), "settings");
                // Have to set temp settings file '.$$' before other settings
                // file '.settings' to make sure it doesn't get backed up.
                IFilePath finalFile = settingsPath;
                IFilePath tempSettingsFile = settingsPath.Parent.ChildFileWithExtension(string.Format("{0:X}", _devicePin), ".$$");

                using (StreamWriter settings = new StreamWriter(tempSettingsFile.Create()))
                {
                    foreach (SettingField field in _allSettings.Values)
                    {
                        // Only names in localSettingsFilter go to the machine copy; the other
                        // settings stay on the device file only.
                        if (localSettingsFilter.includeSettings.IndexOf(field.Name) > -1)
                        {
                            settings.Write(field.Name);
                            settings.Write("=");
                            string value = field.Value.ToString();
                            string sanitized = value.Trim().Trim(UNSUPPORTED_CHARS);

                            settings.WriteLine(sanitized);
                        }
                    }
                    settings.Close();
                }

                // Delete the old (uh) file if it exists, then move the new one into place.
                // In case of a failure here, the local media sync SHOULD automatically
                // recreate thumbsDrive.db if it doesn't exist.
                if (finalFile.Exists)
                {
                    finalFile.TryDelete();
                }

                tempSettingsFile.TryMove(finalFile);
            }
            catch (IOException e)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_WRITE_SETTINGS_ON_MACHINE_ERROR);
            }
        }

        /// <summary>
        /// Loads device settings from persistance store.
        /// </summary>
        public void LoadSettings()
        {
            // Loading re-enables saving even if MarkInMemoryOnly was called before.
            _inMemoryOnly = false;

            IFilePath sourceFile = null;
            string devicePINFolder = string.Format("{0:X}", _devicePin);

            IFilePath finalFile = _mediaSettingsFile;
            IFilePath settingsPath = Torrora.Application.Utilities.Constants.MediaSyncConstantFolders.ApplicationData
                .ChildFileWithExtension(devicePINFolder, "settings");

            // The device file wins; the machine copy is read only when the device file is missing.
            if (finalFile.Exists)
            {
                sourceFile = finalFile;
            }
            else if (settingsPath.Exists)
            {
                sourceFile = settingsPath;
            }

            if (sourceFile != null && sourceFile.Exists)
            {
                try
                {
                    using (StreamReader reader = new StreamReader(sourceFile.OpenRead()))
                    {
                        while (!reader.EndOfStream)
                        {
                            string currentItem = reader.ReadLine().Trim().Trim(UNSUPPORTED_CHARS);
                            // Split at the first '=', so a value may itself contain '='; lines
                            // with no '=' are skipped.
                            int index = currentItem.IndexOf("=");
                            if (index != -1)
                            {
                                string key = currentItem.Substring(0, index).Trim();
                                string value = currentItem.Substring(index + 1).Trim();

                                					// Unknown names and badly formed values are dropped,
                                					// which keeps stray file content out of the
                                					// settings.
                                					if (isValidSetting(key, value))
					{
						SettingField setting;
						if (_isInternal)
						{
							setting = new SettingField(key, value, LoadLocation.INTERNAL);
						}
						else
						{
							setting = new SettingField(key, value, LoadLocation.EXTERNAL);
						}
						// Loaded values do not mark the settings dirty, so loading alone never
						// causes a write.
						updateOrAddSetting(key, setting, false);
					}

                            }
                        }
                        reader.Close();
                    }
                }
                catch (IOException)
                {
                    // Ignore, corrupted file or does not exist.  Will write regardless.                 
                }
            }
        }

        private bool isValidSetting(string propertyName, string propertyValue)
        {
            bool valid = true;
            switch (propertyName)
            {
                case "AUTOFILL":
                case "AUTOSYNC":
                case "WIFI_ENABLED":
                case "SHOW_REMOTE":
                case "IS_INTERNAL_PREFERRED":
                    // Booleans must be true or false in any case, matching what Convert.ToBoolean
                    // reads back.
                    if (propertyValue.ToLower() != "true" && propertyValue.ToLower() != "false")
                    {
                        valid = false;
                    }
                    break;
                case "CURRENT_DEVICE_PIN":
                    char[] currentDevicePinChars = propertyValue.ToCharArray();
                    foreach(char value in currentDevicePinChars)
                    {
                        if(!Char.IsLetterOrDigit(value))
                        {
                            valid = false;
                            break;
                        }
                    }
                    break;
                case "MEDIA_SYNC_VERSION":
                    string[] versionComponents = propertyValue.Split('.');
                    // The version needs exactly four dot-separated parts of digits; an empty part
                    // such as in "1..2.3" still passes.
                    if (versionComponents.Length == 4)
                    {
                        foreach (string versionComponent in versionComponents)
                        {
                            char[] chars = versionComponent.ToCharArray();
                            foreach (char character in chars)
                            {
                                if (!char.IsDigit(character))
                                {
                                    valid = false;
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        valid = false;
                    }
                    break;
                case "RESERVED_SPACE":
                    char[] reservedSpaceValue = propertyValue.ToCharArray();
                    foreach (char value in reservedSpaceValue)
                    {
                        // An empty value passes this check, but Int64.Parse on it later throws; a
                        // minus sign is rejected.
                        if (!Char.IsNumber(value))
                        {
                            valid = false;
                            break;
                        }
                    }
                    break;
                case "COMPILATION_FOLDER":
                case "UNKNOWN_FOLDER":
                case "AUTOFILL_NAME":
                case "OS_VERSION":
                case "SMALL_DRIVE_OK":
                case "USER_CHOSEN_NAME":
                case "LIBRARY_ID":
                    // Folder and name values must not be empty and must not hold characters that
                    // are invalid in Windows file names.
                    if (string.IsNullOrEmpty(propertyValue) ||
                        propertyValue.IndexOfAny(new char[]{ '/', '\\', ':', '*', '?', '"', '<', '>', '|'}) != -1)
                    {
                        valid = false;
                    }
                    break;
                default:
                    // Any name not listed here is rejected, so a new setting must be added to this
                    // switch or it will be lost on load.
                    valid = false;
                    break;
            }

            return valid;
        }

        /// <summary>
        /// Gets the name value pair for the setting specified.
        /// </summary>
        /// <param name="key">Key for the value to retrieve.</param>
        /// <returns>SettingField for the given name.</returns>
        public SettingField GetSettingByName(string key)
        {
            return (_allSettings.ContainsKey(key)) ? (SettingField)_allSettings[key] : null;

        }

        /// <summary>
        /// Sets the given setting and marks it as to be saved.
        /// </summary>
        /// <param name="setting">SettingField to save.</param>
        public void SaveSetting(SettingField setting)
        {
            if (setting != null)
            {
                // Saving through here always marks the settings dirty, unlike the load path.
                this.updateOrAddSetting(setting.Name, setting, true);
            }
        }

        /// <summary>
        /// Update or add the setting.  Mark drive settings as dirty to be saved.
        /// </summary>
        /// <param name="key">Name of the setting.</param>
        /// <param name="value">Name value pair.</param>
        protected void updateOrAddSetting(string key, SettingField value)
        {
            updateOrAddSetting(key, value, true);
        }

        /// <summary>
        /// Update or add the setting.  Mark drive settings as dirty if desired.
        /// </summary>
        /// <param name="key">Name of the setting.</param>
        /// <param name="value">Name value pair.</param>
        protected void updateOrAddSetting(string key, SettingField value, bool makeDirty)
        {
            if (_allSettings.ContainsKey(key))
            {
                SettingField oldValue = _allSettings[key] as SettingField;
                if (oldValue != null)
                {
                    //Only overwrite device setting from internal to external
                    if (oldValue.IsDeviceSetting)
                    {
                        // The new value wins only when its source is at or before the old one in
                        // LoadLocation order, RUNTIME first.
                        if (value.LoadedFrom <= oldValue.LoadedFrom)
                        {
                            oldValue.Value = value.Value;
                            oldValue.LoadedFrom = value.LoadedFrom;
                        }
                    }
                    else
                    {
                        oldValue.Value = value.Value;
                        oldValue.LoadedFrom = value.LoadedFrom;
                    }
                }
            }
            else
            {
                _allSettings.Add(key, value);
            }

            // This sets the flag rather than OR-ing it, so a clean update after a dirty one clears
            // pending changes.
            _isDirty = makeDirty;

        }
    }

    /// <summary>
    /// Names listed here are the only ones copied to the machine settings file.
    /// </summary>
    public class localSettingsFilter
    {
        public static ArrayList includeSettings =  new ArrayList();
        static localSettingsFilter()
        {
            includeSettings.Add("OS_VERSION");
            includeSettings.Add("USER_CHOSEN_NAME");
            includeSettings.Add("MEDIA_SYNC_VERSION");
        }
    }
}
