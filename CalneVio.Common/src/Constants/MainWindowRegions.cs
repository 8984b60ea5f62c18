/*
 * Names the regions of the main window as string constants: menus, backup controls, IP modem
 * settings, wireless sync, the WMP listener, device status and sync logging options. Each
 * constant's value is spelled exactly like its field name, so a renamed field still holds the old
 * string until the value is changed too.
 */
using Torrora.Common.Utilities.Attributes;

namespace CalneVio.Common.Constants
{
    [CoverageExclude]
    public static class MainWindowRegions
    {
        public const string DeviceMenu = "DeviceMenu";
        public const string ToolsMenu = "ToolsMenu";
        public const string MediaMenu = "MediaMenu";
        public const string HelpMenu = "HelpMenu";
        public const string BackupNow = "BackupNow";
        public const string BackupLocation = "BackupLocation";
        public const string LastBackupTime = "LastBackupTime";
        public const string IPModem = "IPModem";
        public const string IPModemKeepActive = "IPModemKeepActive";
        public const string WirelessSync = "WirelessSync";
        public const string WmpListener = "WmpListener";
        public const string CurrentDeviceStatus = "CurrentDeviceStatus";
        public const string SyncLoggingOptions = "SyncLoggingOptions";
    }
}
