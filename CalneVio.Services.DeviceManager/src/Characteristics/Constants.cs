/*
 * Holds the fallback minimum desktop version, kept as a string constant because the XML file
 * requires that default.
 */
using System.Diagnostics.CodeAnalysis;
using Torrora.Common.Utilities.Attributes;

namespace CalneVio.Services.DeviceManager.Characteristics
{
    [CoverageExcludeAttribute]
    internal static class Constants
    {
        /// <value>The default for the minimum desktop version.</value>
        [SuppressMessage("Microsoft.Design", "CA1720:IdentifiersShouldNotContainTypeNames",
            Justification = "This is the default and required by the XML file.")]
        internal const string DefaultMinimumDesktopVersion = "6.0";

    }
}
