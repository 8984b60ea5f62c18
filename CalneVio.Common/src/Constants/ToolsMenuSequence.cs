/*
 * Integer positions for Tools menu entries, grouped in blocks with gaps between them. The two
 * ReportBug values, 1000 and 1001, are far above all the others listed here.
 */
using Torrora.Common.Utilities.Attributes;

namespace CalneVio.Common.Constants
{
    [CoverageExclude]
    public static class ToolsMenuSequence
    {
        public const int IPModemLaunch = 10;
        public const int IPModemConnection = 11;
        public const int IPModemSeparator = 12;
        public const int BluetoothSeperator = 13;
        public const int RemoteMusicWiFi = 40;
        public const int RemoteMusicWiFiSeparator = 41;
        public const int ToolsPreferences = 60;
        public const int ReportBugSeparator = 1000;
        public const int ReportBug = 1001;
    }
}
