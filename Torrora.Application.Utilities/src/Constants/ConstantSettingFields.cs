namespace Torrora.Application.Utilities.Constants
{
    using Torrora.Common.Utilities.Attributes;

    /// <summary>
    /// Constants used to describe all root level xml fields in the application's setting file.
    /// </summary>
    [CoverageExclude]
    public static class ConstantSettingFields
    {
        /// <summary>Whether to automatically fill in empty username fields using what was used to login to the Windows desktop.</summary>
        public const string Autofill = "AUTOFILL";

        /// <summary>The value that <see cref="Autofill"/> should use instead to fill in username fields.</summary>
        public const string AutofillName = "AUTOFILL_NAME";

        /// <summary>The location to dump temporary files while creating javaloader cods.</summary>
        public const string CompilationFolder = "COMPILATION_FOLDER";

        /// <summary>The pin for the device currently updated on the desktop.</summary>
        public const string CurrentDevicePin = "CURRENT_DEVICE_PIN";

        /// <summary>Whether or not the internal media card, if it exists, should be mounted before the external one.</summary>
        public const string IsInternalPreferred = "IS_INTERNAL_PREFERRED";

        /// <summary>The  version of the media sync app.</summary>
        public const string MediaSyncVersion = "MEDIA_SYNC_VERSION";

        /// <summary>The base operating system (e.g., 4.6.0).</summary>
        public const string OsVersion = "OS_VERSION";

        /// <summary>The reserved space on a device odf the media card.</summary>
        public const string ReservedSpace = "RESERVED_SPACE";

        /// <summary>Whether or not we allow a drive that is too small to hold all of our applications.</summary>
        public const string SmallDriveOk = "SMALL_DRIVE_OK";

        /// <summary>The compilation folder value selected by Desktop Manager.</summary>
        public const string UnknownFolder = "UNKNOWN_FOLDER";

        /// <summary>The user that was logged into Windows.</summary>
        public const string UserChosenName = "USER_CHOSEN_NAME";

        /// <summary>Whether DM is syncing all media to the device instead of just the drop box.</summary>
        public const string AutoSync = "AUTOSYNC";

        /// <summary>The library id on the device used by DM.</summary>
        public const string LibraryId = "LIBRARY_ID";

        /// <summary>If Wifi was enabled by Desktop Manager.</summary>
        public const string WifiEnabled = "WIFI_ENABLED";

        /// <summary>Whether to show or hide remote applications on the device.</summary>
        public const string ShowRemote = "SHOW_REMOTE";
    }
}
