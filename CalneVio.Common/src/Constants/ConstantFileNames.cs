/*
 * Holds file names and search patterns as shared constants, and marks the type to be left out of
 * code coverage.
 */
using Torrora.Common.Utilities.Attributes;

namespace CalneVio.Common.Constants
{
    /// <summary>
    /// Names of files and extensions.
    /// </summary>
    [CoverageExclude]
    public static class ConstantFileNames
    {
        public const string Wildcard = "*";
        /// <summary>
        /// This prefix is meant to be followed by an extension, so "*." plus "xml" gives "*.xml".
        /// </summary>
        public const string WildcardWithExtensionDot = "*.";
        public const string DeviceCharacteristicsXml = "DeviceCharacteristics.xml";
        public const string CrashMiniDump = "DesktopCrash.dmp";
        public const string LicensesXml = "licenses.xml";
        public const string DesktopDiagnosticstReporter = "CalneVio.DiagnosticsReport.exe";
    }
}
