/*
 * Holds two groups of string constants: identifiers for device context menu entries, and the
 * values used to build a device usage report, which are a target address, fixed first and header
 * rows, and key names for installation details.
 */
using Torrora.Common.Utilities.Attributes;

namespace CalneVio.Common.Constants
{
    /// <summary>
    /// Contains device menu item names for context menu bar.
    /// </summary>
    [CoverageExclude]
    public static class DeviceMenuItems
    {
        public const string DeviceOptionsSeparator = "DeviceOptionsSeparator";
        public const string DeviceOptionsMenu = "DeviceOptions";
        public const string SyncByType = "SyncByType";
        public const string DeviceProperties = "DeviceProperties";
        public const string DeviceSwitchWizard = "DeviceSwitchWizard";
    }

    /// <summary>
    /// Contains device report settings
    /// </summary>
    public static class DeviceReport
    {
        public const string DeviceReportURL = "https://devicereports.example/ReportProcessor/";
        /// <summary>
        /// Both rows are pipe-delimited and each contains twelve pipes, so the header names twelve
        /// fields and ends with a trailing separator.
        /// </summary>
        public const string DeviceReportFirstRow = "Batch|DesktopMgrUsage|1||||||||||";
        public const string DeviceReportHeader = "DesktopUID|OriginalVersion|OriginalVersionInstallTime|Version|InstallTime|InstallMethod|PIN|HWID|VendorID|PlatformVersion|AppVersion|dateConnected|";

        /// <summary>
        /// There are six installation keys, listed in the same order as the first six header
        /// fields.
        /// </summary>
        public const string InstallationGUIDKey = "InstallationGUID";
        public const string VersionOriginallyInstalledKey = "VersionOriginallyInstalled";
        public const string DateOriginallyInstalledKey = "DateOriginallyInstalled";
        public const string VersionInstalledKey = "VersionInstalled";
        public const string DateInstalledKey = "DateInstalled";
        public const string InstallationMethodKey = "InstallationMethod";
    }
}
