/*
 * Search patterns and a placeholder file name for file lookups.
 */
using Torrora.Common.Utilities.Attributes;

namespace Torrora.Common.Utilities.Constants
{
    [CoverageExclude]
    public static class ConstantFileNames
    {
        /// <summary>
        /// Filename 'Wildcard'. Used for pattern matches.
        /// </summary>
        public const string Wildcard = "*";
        /// <summary>
        /// Put this in front of an extension constant to build a pattern: with Png it gives
        /// "*.png".
        /// </summary>
        public const string WildcardWithExtensionDot = "*.";
        public const string WildcardDotWildcard = "*.*";
        public const string NullFile = "NullFile";
    }
}
