/*
 * Extensions are stored without the leading dot, so ExtensionDot + Png gives ".png" when the
 * dotted form is needed.
 */
using Torrora.Common.Utilities.Attributes;

namespace Torrora.Common.Utilities.Constants
{
    [CoverageExclude]
    public static class ConstantFileExtensions
    {
        public const string ExtensionDot = ".";
        public const string EncryptionExtension = "rem";
        public const string Png = "png";
        public const string NullFileExt = "nul";
    }
}
