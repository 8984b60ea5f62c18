/*
 * Reads and writes the media sync application's settings in the Windows registry through static
 * wrappers over the inherited GetRegKey, SetRegKey and delete helpers. Most values are per-user
 * under REGKEY_SETTINGS; the transcoder and logging values are read from the machine-wide hive.
 * Booleans are written as 0 or 1 with Convert.ToInt32, and most getters turn a missing (null)
 * value into a fixed default. Per-device wireless data lives in subkeys of REGKEY_WMS_SETTINGS
 * named by device pin, and those subkey names form the device list. The auto-enable and
 * media-server flags together decide whether the helper executable gets a per-user Run entry.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using Microsoft.Win32;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using CalneVio.Common;

namespace Torrora.Application.Utilities
{
    /// <summary>
    /// Holds no instance state; all members are static, and the only mutable field is the cached
    /// picture optimization factor.
    /// </summary>
    public class RegistryManagerMediaSync : RegistryManager
    {
        // Logging
        public const string REGKEY_LOGGING = @"Software\Research In Motion\GallaVia Media Sync\Logging";
        public const string REGKEY_DEBUGLOGLEVEL = "DebugLogLevel";

        // Settings
        public const string REGKEY_BBTHUMBS = @"Software\Research In Motion\GallaVia Media Sync\BBThumbs";
        /// <summary>
        /// Names used under REGKEY_BBTHUMBS; GetHostId, GetCurrentThumbMtpIndex and
        /// GetUseBbThumbsDbFor50Devices read them, and SetBbThumbsKey writes any value by name.
        /// </summary>
        public const string REGVAL_HOST_PIN = "HostPin";
        public const string REGVAL_CURRENT_THUMB_MTP_INDEX = "MtpLsIndex";
        public const string REGVAL_USE_BBTHUMBDB_FOR_50_DEVICES = "UseBbThumbDriveDb";
        public const string REGKEY_GALLAVIA_TRANSCODER = @"SOFTWARE\Research In Motion\GallaViaTranscoder";
        public const string REGVAL_SKIP_SUPPORT_CHECK = "SkipSupportCheck";
        public const string REGVAL_CODECS_PATH = "CodecsPath";
        public const string REGKEY_SETTINGS = @"Software\Research In Motion\GallaVia Media Sync\Settings";
        /// <summary>
        /// Under the current-user hive this is the Windows per-user autostart list, whose entries
        /// run at logon.
        /// </summary>
        public const string REGKEY_RUN = @"Software\Microsoft\Windows\CurrentVersion\Run";
        public const string REGKEY_WMS_SETTINGS = @"Software\Research In Motion\GallaVia Media Sync\WMS";
        /// <summary>
        /// Used both as the value name in the Run key and as the file name of the helper
        /// executable, so renaming it changes both.
        /// </summary>
        public const string REGVAL_RUNWMS = "CalneVioHelper.exe";

        // media sharing values.
        private const string REGVAL_MEDIASHARING_SUPPORTED   = "MediaSharingSupported";
        private const string REGVAL_MEDIASHARING_ENABLED     = "MediaServerEnabled";
        private const string REGVAL_MEDIASYNC_ENABLED        = "MediaSyncEnabled";
        private const string REGVAL_MEDIASHARING_MUSIC_ENABLED = "MediaSharingMusicEnabled";

                // Registry values.
        public const string REGVAL_DEFAULTMEDIASOURCE_V2 = "DefaultMediaSource";
        public const string REGVAL_DEFAULTMEDIAMODE      = "DefaultMediaMode";
        public const string REGVAL_DEFAULTMUSICSOURCE    = "DefaultMusicSource";
        public const string REGVAL_DEFAULTPICTURESOURCE  = "DefaultPictureSource";
        public const string REGVAL_DEFAULTVIDEOSOURCE    = "DefaultVideoSource";
        public const string REGVAL_WMP_LIBRARY_ID        = "WMPLibraryId";
        public const string REGVAL_DESKTOP_PICTURE_LIBRARY_ID = "PictureLibraryId";
        public const string REGVAL_DESKTOP_VIDEO_LIBRARY_ID = "VideoLibraryId";
        public const string REGVAL_DESKTOP_AUTOMATED_WMP_LIBRARY_ID = "AutomatedWMPLibraryId";
        public const string REGVAL_PICTURE_IMPORT_PATH   = "PictureImportPath";
        public const string REGVAL_VIDEO_IMPORT_PATH     = "VideoImportPath";
        public const string REGVAL_PRESERVE_PICTURE_QUALITY = "PreservePictureQuality";
        public const string REGVAL_PICTURE_OPTIMIZATION_FACTOR = "PictureOptimizationFactor";
        public const string REGVAL_VIDEO_QUALITY_BITRATE_FACTOR = "VideoQualityBitrateFactor";
        public const string REGVAL_AUTOENABLE_HTTP_SERVER = "AutoEnableHttpServer";
        public const string REGVAL_SHOW_ENCRYPTION_REMINDER = "ShowEncryptionReminder";
        public const string REGVAL_DYNAMIC_MEMORY_BAR = "DynamicMemoryBar";
        public const string REGVAL_AUTOSYNC_CONFIRM = "AutoSyncConfirmed";
        public const string REGVAL_LAUNCH_ITUNES_FOR_ALBUM_ART = "LaunchiTunesForAlbumArt";
        public const string REGVAL_WIFI_SYNC_SUPPORTED = "WifiSyncSupported";
        public const string REGVAL_WIFI_HTTPPORT = "WifiHttpPort";
        public const string REGVAL_WIFI_HTTPSPORT = "WifiHttpsPort";
        public const string REGVAL_WIFI_BASELINE_INCREMENTAL = "IncrementalBaseline";
        public const string REGVAL_WIFI_LIBRARY_MD5 = "LibraryHash";
        public const string REGVAL_WIFI_DEVICE_MD5 = "DeviceHash";
        public const string REGVAL_WIFI_JAVA_APPS_VERSION = "JavaAppsVersion";
        public const string REGVAL_KEEP_PICURE_VIDEO_ALBUMS_TOGETHER  = "KeepPictureVideoAlbumsTogether";

        // media-sharing defaults.
        public const int DefaultWifiHttpPort = 4481;
        public const int DefaultWifiHttpsPort = 4482;

        public static bool GetLaunchiTunesForAlbumArt()
        {
            try
            {
                // Convert.ToBoolean maps a stored nonzero integer to true and a null result to
                // false.
                return Convert.ToBoolean(GetRegKey(REGKEY_SETTINGS, REGVAL_LAUNCH_ITUNES_FOR_ALBUM_ART, Registry.CurrentUser));
            }
            catch (InvalidCastException)
            {
                // This can happen if it is not set or we got garbage data in the key.
                // Ignore it and return the default setting.
            }

            return false;
        }

        public static bool GetAutoSyncConfirm()
        {
            // A null result from GetRegKey converts to false, so an unset value reads as not
            // confirmed.
            return Convert.ToBoolean(GetRegKey(REGKEY_SETTINGS, REGVAL_AUTOSYNC_CONFIRM, Registry.CurrentUser));
        }

        public static void SetAutoSyncConfirm(bool value)
        {
            SetRegKey(REGKEY_SETTINGS, REGVAL_AUTOSYNC_CONFIRM, Convert.ToInt32(value), Registry.CurrentUser);
        }

        public static bool GetSkipSupportCheck()
        {
            // Read from the machine-wide hive, so only a machine-level value affects it.
            return Convert.ToBoolean(GetRegKey(REGKEY_GALLAVIA_TRANSCODER, REGVAL_SKIP_SUPPORT_CHECK, Registry.LocalMachine));
        }

        /// <summary>
        /// The transcoder's codec folder, from the machine-wide transcoder key; empty when it is not set.
        /// </summary>
        public static string GetCodecsPath()
        {
            // Convert.ToString turns a null result into an empty string rather than null.
            return Convert.ToString(GetRegKey(REGKEY_GALLAVIA_TRANSCODER, REGVAL_CODECS_PATH, Registry.LocalMachine));
        }

        public static bool GetWifiSyncSupported()
        {
            return Convert.ToBoolean(GetRegKey(REGKEY_SETTINGS, REGVAL_WIFI_SYNC_SUPPORTED, Registry.CurrentUser));
        }

        public static void SetWifiSyncSupported(bool value)
        {
            SetRegKey(REGKEY_SETTINGS, REGVAL_WIFI_SYNC_SUPPORTED, Convert.ToInt32(value), Registry.CurrentUser);
        }

        public static bool GetKeepPictureVideoAlbumsTogether()
        {
            return Convert.ToBoolean(GetRegKey(REGKEY_SETTINGS, REGVAL_KEEP_PICURE_VIDEO_ALBUMS_TOGETHER, Registry.CurrentUser));
        }

        public static void SetKeepPictureVideoAlbumsTogether(bool value)
        {
            SetRegKey(REGKEY_SETTINGS, REGVAL_KEEP_PICURE_VIDEO_ALBUMS_TOGETHER, Convert.ToInt32(value), Registry.CurrentUser);
        }

        public static int GetDefaultMediaSourceV2()
        {
            // Unboxing to int? accepts a stored DWORD or null; a value stored as a string makes
            // the cast throw InvalidCastException, which is not caught here.
            int? defaultMediaSource = (int?)GetRegKey(REGKEY_SETTINGS, REGVAL_DEFAULTMEDIASOURCE_V2, Registry.CurrentUser);

            // A missing value and a stored 0 both come back as 0, so callers cannot tell them
            // apart.
            if (!defaultMediaSource.HasValue)
            {
                return 0; // Not set
            }

            return defaultMediaSource.Value;
        }

        public static void SetDefaultMediaSourceV2(int value)
        {
            SetRegKey(REGKEY_SETTINGS, REGVAL_DEFAULTMEDIASOURCE_V2, value, Registry.CurrentUser);
        }

        public static int GetDefaultMusicSource()
        {
            int? defaultMusicSource = (int?)GetRegKey(REGKEY_SETTINGS, REGVAL_DEFAULTMUSICSOURCE, Registry.CurrentUser);

            if (!defaultMusicSource.HasValue)
            {
                return 0; // Not set
            }

            return defaultMusicSource.Value;
        }

        public static int GetDefaultPictureSource()
        {
            int? defaultPictureSource = (int?)GetRegKey(REGKEY_SETTINGS, REGVAL_DEFAULTPICTURESOURCE, Registry.CurrentUser);

            if (!defaultPictureSource.HasValue)
            {
                return 0; // Not set
            }

            return defaultPictureSource.Value;
        }

        public static int GetDefaultVideoSource()
        {
            int? defaultVideoSource = (int?)GetRegKey(REGKEY_SETTINGS, REGVAL_DEFAULTVIDEOSOURCE, Registry.CurrentUser);

            if (!defaultVideoSource.HasValue)
            {
                return 0; // Not set
            }

            return defaultVideoSource.Value;
        }

        public static void SetLaunchiTunesForAlbumArt(bool value)
        {
            SetRegKey(REGKEY_SETTINGS, REGVAL_LAUNCH_ITUNES_FOR_ALBUM_ART, Convert.ToInt32(value), Registry.CurrentUser);
        }

        public static void SetDefaultPictureSource(int value)
        {
            SetRegKey(REGKEY_SETTINGS, REGVAL_DEFAULTPICTURESOURCE, value, Registry.CurrentUser);
        }

        public static void SetDefaultVideoSource(int value)
        {
            SetRegKey(REGKEY_SETTINGS, REGVAL_DEFAULTVIDEOSOURCE, value, Registry.CurrentUser);
        }

        public static void SetDefaultMusicSource(int value)
        {
            SetRegKey(REGKEY_SETTINGS, REGVAL_DEFAULTMUSICSOURCE, value, Registry.CurrentUser);
        }

        public static int GetDefaultMediaMode()
        {
            int? mode = (int?)GetRegKey(REGKEY_SETTINGS, REGVAL_DEFAULTMEDIAMODE, Registry.CurrentUser);

            if (!mode.HasValue)
            {
                return 0; // Not set
            }

            return mode.Value;
        }

        public static void SetDefaultMediaMode(int value)
        {
            SetRegKey(REGKEY_SETTINGS, REGVAL_DEFAULTMEDIAMODE, value, Registry.CurrentUser);
        }

        public static string GetWindowsMediaPlayerLibraryId()
        {
            // The plain cast gives null when the value is absent.
            return (string)GetRegKey(REGKEY_SETTINGS, REGVAL_WMP_LIBRARY_ID, Registry.CurrentUser);
        }

        public static void SetWindowsMediaPlayerLibraryId(string value)
        {
            SetRegKey(REGKEY_SETTINGS, REGVAL_WMP_LIBRARY_ID, value, Registry.CurrentUser);
        }

        public static bool GetAutoEnableHttpServerSetting()
        {
            int? autoEnableHttpServer = (int?)GetRegKey(REGKEY_SETTINGS, REGVAL_AUTOENABLE_HTTP_SERVER, Registry.CurrentUser);
            // Only an exact 1 counts as on; a stored 2 reads as false here, although
            // Convert.ToBoolean would treat it as true elsewhere.
            if (autoEnableHttpServer.HasValue && autoEnableHttpServer.Value == 1)
            {
                return true;
            }

            return false;
        }

        public static int GetWifiHttpPort()
        {
            // Falls back to 4481 only when the value is missing; a stored 0 or any other number is
            // returned unchanged.
            int? wifiHttpPort = (int?)GetRegKey(REGKEY_SETTINGS, REGVAL_WIFI_HTTPPORT, Registry.CurrentUser);
            if (wifiHttpPort.HasValue)
            {
                return wifiHttpPort.Value;
            }
            else
            {
                return DefaultWifiHttpPort;
            }
        }

        public static int GetWifiHttpsPort()
        {
            int? wifiHttpsPort = (int?)GetRegKey(REGKEY_SETTINGS, REGVAL_WIFI_HTTPSPORT, Registry.CurrentUser);
            if (wifiHttpsPort.HasValue)
            {
                return wifiHttpsPort.Value;
            }
            else
            {
                return DefaultWifiHttpsPort;
            }
        }

        /// <summary>
        /// Tells an unset value apart from an explicit 0, which GetAutoEnableHttpServerSetting
        /// cannot do.
        /// </summary>
        public static bool DoesAutoEnableHttpServerKeyExist()
        {
            int? autoEnableHttpServer = (int?)GetRegKey(REGKEY_SETTINGS, REGVAL_AUTOENABLE_HTTP_SERVER, Registry.CurrentUser);
            return autoEnableHttpServer != null;
        }

        public static bool SetAutoEnableHttpServerSetting(bool setting)
        {
            // The value is written before the Run entry is rebuilt, and the new flag is passed
            // straight in rather than read back.
            SetRegKey(REGKEY_SETTINGS, REGVAL_AUTOENABLE_HTTP_SERVER, Convert.ToInt32(setting), Registry.CurrentUser);

            // Take this opportunity to update the auto-run setting for
            // the wmshelper process.
            bool? mediaSharingSetting = IsTwonkyServerEnabled();

            // A missing media-server value counts as disabled. Example: setting true with no
            // server value stored still creates the Run entry, since one flag is enough.
            SetDesktopHelperAutoRunSetting(setting, mediaSharingSetting.HasValue && mediaSharingSetting.Value);

            // Returns its argument unchanged, not a value read back from the registry.
            return setting;
        }

        /// <summary>
        /// Three-state result: null when nothing is stored, otherwise the stored integer as a
        /// boolean, so any nonzero value is true.
        /// </summary>
        public static bool? IsTwonkyServerEnabled()
        {
            int? fValue = (int?) GetRegKey(REGKEY_SETTINGS, REGVAL_MEDIASHARING_ENABLED, Registry.CurrentUser);
            if (fValue.HasValue)
            {
                return Convert.ToBoolean(fValue.Value);
            }

            return null;
        }

        public static void SetTwonkyServerEnabled(bool enabled)
        {
            SetRegKey(REGKEY_SETTINGS, REGVAL_MEDIASHARING_ENABLED, Convert.ToInt32(enabled), Registry.CurrentUser);

            // Reads the auto-enable flag back from the registry, so the Run entry reflects
            // whatever is stored there now together with the new server flag.
            SetDesktopHelperAutoRunSetting(GetAutoEnableHttpServerSetting(), enabled);
        }

        /// <summary>
        /// Keeps the helper's autostart in step with the two flags: the entry exists while either
        /// is true and is removed once both are false.
        /// </summary>
        public static void SetDesktopHelperAutoRunSetting(bool wmsEnabled, bool mediaSharingEnabled)
        {
            if (wmsEnabled || mediaSharingEnabled)
            {
                // Puts the helper next to the entry assembly and wraps the path in quotes so a
                // path with spaces is taken as one command. Example: entry at C:\Apps\Sync\app.exe
                // gives "C:\Apps\Sync\CalneVioHelper.exe" with quotes. Needs a managed entry
                // assembly.
                string exePath = "\"" + Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), REGVAL_RUNWMS) + "\"";
                SetRegKey(REGKEY_RUN, REGVAL_RUNWMS, exePath, Registry.CurrentUser);
            }
            else
            {
                // Removes only this one value from the Run key and leaves the key's other entries
                // alone.
                DeleteRegKeyValue(REGKEY_RUN, REGVAL_RUNWMS, Registry.CurrentUser);
            }
        }

        public static bool GetDynamicMemoryBarSetting()
        {
            int? dynamicMemoryBar = (int?)GetRegKey(REGKEY_SETTINGS, REGVAL_DYNAMIC_MEMORY_BAR, Registry.CurrentUser);
            // Defaults to false when unset; any nonzero stored value means on.
            return dynamicMemoryBar != null && Convert.ToBoolean(dynamicMemoryBar);
        }

        public static bool GetShowEncryptionReminderSetting()
        {
            int? showEncryptionReminder = (int?)GetRegKey(REGKEY_SETTINGS, REGVAL_SHOW_ENCRYPTION_REMINDER, Registry.CurrentUser);
            // Defaults to true when unset, so the reminder shows until it is explicitly turned
            // off.
            return showEncryptionReminder == null || Convert.ToBoolean(showEncryptionReminder);
        }

        public static void SetShowEncryptionReminderSetting(bool setting)
        {
            SetRegKey(REGKEY_SETTINGS, REGVAL_SHOW_ENCRYPTION_REMINDER, Convert.ToInt32(setting), Registry.CurrentUser);
        }

        public static string GetPictureImportPath()
        {
            return (string)GetRegKey(REGKEY_SETTINGS, REGVAL_PICTURE_IMPORT_PATH, Registry.CurrentUser);
        }

        public static void SetPictureImportPath(string value)
        {
            SetRegKey(REGKEY_SETTINGS, REGVAL_PICTURE_IMPORT_PATH, value, Registry.CurrentUser);
        }

        public static string GetVideoImportPath()
        {
            return (string)GetRegKey(REGKEY_SETTINGS, REGVAL_VIDEO_IMPORT_PATH, Registry.CurrentUser);
        }

        public static void SetVideoImportPath(string value)
        {
            SetRegKey(REGKEY_SETTINGS, REGVAL_VIDEO_IMPORT_PATH, value, Registry.CurrentUser);
        }

        public static string GetDesktopPictureLibraryId()
        {
            return (string)GetRegKey(REGKEY_SETTINGS, REGVAL_DESKTOP_PICTURE_LIBRARY_ID, Registry.CurrentUser);
        }

        public static void SetDesktopPictureLibraryId(string value)
        {
            SetRegKey(REGKEY_SETTINGS, REGVAL_DESKTOP_PICTURE_LIBRARY_ID, value, Registry.CurrentUser);
        }

        public static string GetDesktopVideoLibraryId()
        {
            return (string)GetRegKey(REGKEY_SETTINGS, REGVAL_DESKTOP_VIDEO_LIBRARY_ID, Registry.CurrentUser);
        }

        public static void SetDesktopVideoLibraryId(string value)
        {
            SetRegKey(REGKEY_SETTINGS, REGVAL_DESKTOP_VIDEO_LIBRARY_ID, value, Registry.CurrentUser);
        }

        public static void SetAutomatedWMPLibraryId(string value)
        {
            SetRegKey(REGKEY_SETTINGS, REGVAL_DESKTOP_AUTOMATED_WMP_LIBRARY_ID, value, Registry.CurrentUser);
        }

        public static bool GetPreservePictureQuality()
        {
            int? preserve = (int?)GetRegKey(REGKEY_SETTINGS, REGVAL_PRESERVE_PICTURE_QUALITY, Registry.CurrentUser);
            // As with the auto-enable flag, only an exact 1 counts as on.
            if (preserve.HasValue && preserve.Value == 1)
            {
                return true;
            }

            return false;
        }

        public static void SetPreservePictureQuality(bool resize)
        {
            // Written as an explicit 0 or 1, the same result Convert.ToInt32 gives the other
            // boolean setters.
            int resizeValue = 0;
            if (resize == true)
            {
                resizeValue = 1;
            }
            SetRegKey(REGKEY_SETTINGS, REGVAL_PRESERVE_PICTURE_QUALITY, resizeValue, Registry.CurrentUser);
        }

        /// <summary>
        /// Caches the factor for the process lifetime; -1 means not yet loaded.
        /// </summary>
        private static int _pictureOptimizationFactor = -1;

        public static int GetPictureOptimizationFactor()
        {
            // Only a positive cached value short-circuits, so a stored 0 or negative value is read
            // again on every call.
            if (_pictureOptimizationFactor > 0)
            {
                return _pictureOptimizationFactor;
            }

            // Default used when no value is stored. Example: first call with nothing stored caches
            // and returns 3; with 5 stored it caches 5, and later registry changes are not seen
            // until the process restarts.
            _pictureOptimizationFactor = 3;

            int? factor = (int?)GetRegKey(REGKEY_SETTINGS, REGVAL_PICTURE_OPTIMIZATION_FACTOR, Registry.CurrentUser);
            if (factor.HasValue)
            {
                _pictureOptimizationFactor = factor.Value;
            }

            return _pictureOptimizationFactor;
        }

        public static bool DoesVideoQualityBitrateFactorKeyExist()
        {
            int? factor = (int?)GetRegKey(REGKEY_SETTINGS, REGVAL_VIDEO_QUALITY_BITRATE_FACTOR, Registry.CurrentUser);
            if (factor == null)
            {
                return false;
            }
            return true;
        }

        public static int GetVideoQualityBitrateFactor()
        {
            int? factor = (int?)GetRegKey(REGKEY_SETTINGS, REGVAL_VIDEO_QUALITY_BITRATE_FACTOR, Registry.CurrentUser);
            // Accepts only 0 through 100. Examples: 40 gives 40, 150 gives 100, missing gives 100.
            if (factor != null && factor >= 0 && factor <= 100)
            {
                return factor.Value;
            }
            return 100;
        }

        public static void SetVideoQualityBitrateFactor(int factor)
        {
            int quality = 100;
            // Negative input is stored as 100, but values above 100 are written as given;
            // GetVideoQualityBitrateFactor then reads them as 100. Example: setting 250 stores 250
            // and reads back 100.
            if (factor >= 0)
            {
                quality = factor;
            }
            SetRegKey(REGKEY_SETTINGS, REGVAL_VIDEO_QUALITY_BITRATE_FACTOR, quality, Registry.CurrentUser);
        }

        /// <summary>
        /// Reads only from the current-user hive, whatever key path is passed.
        /// </summary>
        public static int GetValue(string keyPath, string regValue, int defaultValue)
        {
            try
            {
                RegistryKey key = Registry.CurrentUser.OpenSubKey(keyPath, false);
                if (key != null)
                {
                    // A missing value makes the unbox fail, and the catch below turns that, or any
                    // other exception, into defaultValue.
                    return (int)key.GetValue(regValue);
                }
            }
            catch
            {
                return defaultValue;
            }

            return defaultValue;
        }

        public static int GetLoggingValue(string regValue, int defaultValue)
        {
            try
            {
                // Reads from the machine-wide logging key named in LogConstants instead of the
                // settings key.
                RegistryKey key = Registry.LocalMachine.OpenSubKey(LogConstants.LOG_REG_KEY, false);
                if (key != null)
                {
                    // The default is handed to GetValue, so a missing value comes back as
                    // defaultValue.
                    object result = key.GetValue(regValue, defaultValue);
                    // A value of any non-integer type, such as a string, falls through to
                    // defaultValue.
                    if (result is int)
                    {
                        return (int)result;
                    }
                }
            }
            catch (IOException)
            { }
            catch (UnauthorizedAccessException)
            { }
            catch
            {
                throw;
            }

            return defaultValue;
        }

        // BBThumbs support

        public static void SetBbThumbsKey(string keyAttribute, string value)
        {
            SetRegKey(REGKEY_BBTHUMBS, keyAttribute, value, Registry.CurrentUser);
        }

        public static string GetHostId()
        {
            return (string)GetRegKey(REGKEY_BBTHUMBS, REGVAL_HOST_PIN, Registry.CurrentUser);
        }

        public static ulong GetCurrentThumbMtpIndex()
        {
            object value = GetRegKey(REGKEY_BBTHUMBS, REGVAL_CURRENT_THUMB_MTP_INDEX, Registry.CurrentUser);
            if (value == null)
            {
                return 0;
            }

            // Parsing the text form accepts a value stored either as a number or as a string.
            // NumberStyles.Integer allows surrounding whitespace and a sign; a negative or
            // non-numeric value makes Parse throw.
            return ulong.Parse(value.ToString(), NumberStyles.Integer);
        }

        public static bool GetUseBbThumbsDbFor50Devices()
        {
            // Only the presence of the value matters: absent gives true, and any stored value,
            // whatever its content, gives false. Example: a stored 1 returns false.
            object value = GetRegKey(REGKEY_BBTHUMBS, REGVAL_USE_BBTHUMBDB_FOR_50_DEVICES, Registry.CurrentUser);
            if (value == null)
            {
                return true;
            }

            return false;
        }

        public static void DeleteBbThumbsTree()
        {
            // Deletes the whole subtree, so the host pin and thumbnail index are lost together.
            DeleteRegKeyTree(REGKEY_BBTHUMBS, Registry.CurrentUser);
        }

        public static void DeleteSettingsTree()
        {
            // Removes every per-user setting under REGKEY_SETTINGS, which brings back the getters'
            // defaults, but leaves REGKEY_RUN and the per-device WMS keys alone.
            DeleteRegKeyTree(REGKEY_SETTINGS, Registry.CurrentUser);
        }

        public static bool IsDeviceEnabledForWms(string pinKey)
        {
            string keyPath = GetDeviceWmsKey(pinKey);

            // Uses the same value name as the global wireless-sync flag, but read from the
            // device's own subkey.
            int? fValue = (int?)GetRegKey(keyPath, REGVAL_WIFI_SYNC_SUPPORTED, Registry.CurrentUser);

            if (fValue == null)
            {
                return false;
            }

            // Only an exact 1 enables the device; any other stored number reads as false.
            return (fValue == 1);
        }

        public static void SetWmsEnabledSetting(string pinKey, bool value)
        {
            string keyPath = GetDeviceWmsKey(pinKey);
            SetRegKey(keyPath, REGVAL_WIFI_SYNC_SUPPORTED, Convert.ToInt32(value), Registry.CurrentUser);
        }

        private static string GetDeviceWmsKey(string pinKey)
        {
            // Example: pin "2A3B" gives REGKEY_WMS_SETTINGS followed by a backslash and "2A3B".
            // GetWifiDevicePins lists these subkey names, so the pin must be usable as one key
            // name.
            return string.Format("{0}\\{1}", REGKEY_WMS_SETTINGS, pinKey);
        }

        public static void DeleteDeviceWmsKey(string pinKey)
        {
            // Builds the same path as GetDeviceWmsKey inline, so the two must stay in step or this
            // deletes the wrong key.
            DeleteRegKeyTree(string.Format("{0}\\{1}", REGKEY_WMS_SETTINGS, pinKey), Registry.CurrentUser);
        }

        public static void SetWifiLibraryHashes(string devicePin, string md5Hash, string deviceMd5Hash)
        {
            string deviceKey = GetDeviceWmsKey(devicePin);
            // The two hashes are written as separate values, one after the other, and read back as
            // a pair by GetWifiLibraryHashes.
            SetRegKey(deviceKey, REGVAL_WIFI_LIBRARY_MD5, md5Hash, Registry.CurrentUser);
            SetRegKey(deviceKey, REGVAL_WIFI_DEVICE_MD5, deviceMd5Hash, Registry.CurrentUser);
        }

        public static void GetWifiLibraryHashes(string devicePin, out string md5Hash, out string deviceMd5Hash)
        {
            string deviceKey = GetDeviceWmsKey(devicePin);
            object val = GetRegKey(deviceKey, REGVAL_WIFI_LIBRARY_MD5, Registry.CurrentUser);
            // The as cast yields null when a value is missing or not a string, so each out value
            // can be null on its own.
            md5Hash = val as string;

            val = GetRegKey(deviceKey, REGVAL_WIFI_DEVICE_MD5, Registry.CurrentUser);
            deviceMd5Hash = val as string;
        }

        public static string[] GetWifiDevicePins()
        {
            // Any device that ever had one of the per-device setters called has a subkey here, so
            // it appears in this list until DeleteDeviceWmsKey removes it.
            using (RegistryKey subKey = Registry.CurrentUser.OpenSubKey(REGKEY_WMS_SETTINGS, false))
            {
                if (subKey != null)
                {
                    return subKey.GetSubKeyNames();
                }
            }

            // An absent WMS key gives an empty array rather than null.
            return new string[0];
        }

        public static string GetWifiBaselineIncrementalHash(string devicePin)
        {
            string deviceKey = GetDeviceWmsKey(devicePin);
            object val = GetRegKey(deviceKey, REGVAL_WIFI_BASELINE_INCREMENTAL, Registry.CurrentUser);
            return val as string;
        }

        public static void SetWifiBaselineIncrementalHash(string devicePin, string hash)
        {
            string deviceKey = GetDeviceWmsKey(devicePin);
            SetRegKey(deviceKey, REGVAL_WIFI_BASELINE_INCREMENTAL, hash, Registry.CurrentUser);
        }

        public static void SetJavaAppsVersion(string devicePin, string javaAppsVersion)
        {
            string deviceKey = GetDeviceWmsKey(devicePin);
            SetRegKey(deviceKey, REGVAL_WIFI_JAVA_APPS_VERSION, javaAppsVersion, Registry.CurrentUser);
        }

        public static string GetJavaAppsVersion(string devicePin)
        {
            string deviceKey = GetDeviceWmsKey(devicePin);
            object val = GetRegKey(deviceKey, REGVAL_WIFI_JAVA_APPS_VERSION, Registry.CurrentUser);
            return val as string;
        }


        public static bool GetMediaSharingSupported()
        {
            // The override takes precedence: when it is on, the stored supported flag is never
            // read.
            if (GetMediaSharingOverride())
            {
                return true;
            }

            return Convert.ToBoolean(GetRegKey(REGKEY_SETTINGS, REGVAL_MEDIASHARING_SUPPORTED, Registry.CurrentUser));
        }

        public static void SetMediaSharingSupported(bool value)
        {
            SetRegKey(REGKEY_SETTINGS, REGVAL_MEDIASHARING_SUPPORTED, Convert.ToInt32(value), Registry.CurrentUser);
        }

        public static bool GetMediaSyncEnabled()
        {
            object val = GetRegKey(REGKEY_SETTINGS, REGVAL_MEDIASYNC_ENABLED, Registry.CurrentUser);
            if (val == null)
            {
                // Unset means enabled, the reverse of most boolean getters here.
                return true;
            }

            // Handles both a stored integer (nonzero is true) and a string that Convert.ToBoolean
            // can parse.
            return Convert.ToBoolean(val);
        }

        public static void SetMediaSyncEnabled(bool value)
        {
            SetRegKey(REGKEY_SETTINGS, REGVAL_MEDIASYNC_ENABLED, Convert.ToInt32(value), Registry.CurrentUser);
        }

        public static bool GetMediaSharingMusicEnabled()
        {
           object val = GetRegKey(REGKEY_SETTINGS, REGVAL_MEDIASHARING_MUSIC_ENABLED, Registry.CurrentUser);
            if (val == null)
            {
                // Unset means music sharing is on, just as for media sync.
                return true;
            }

            return Convert.ToBoolean(val);
        }

        public static void SetMediaSharingMusicEnabled(bool value)
        {
            SetRegKey(REGKEY_SETTINGS, REGVAL_MEDIASHARING_MUSIC_ENABLED, Convert.ToInt32(value), Registry.CurrentUser);
        }

        private const string REGVAL_MEDIASHARING_OVERRIDE = "MediaSharingOverride";

        public static bool GetMediaSharingOverride()
        {
            // An unset override converts to false, so GetMediaSharingSupported then falls back to
            // the stored supported flag.
            return Convert.ToBoolean(GetRegKey(REGKEY_SETTINGS, REGVAL_MEDIASHARING_OVERRIDE, Registry.CurrentUser));
        }
    }
}
