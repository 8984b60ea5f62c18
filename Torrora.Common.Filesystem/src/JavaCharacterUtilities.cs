namespace Torrora.Common.Filesystem
{
    /// <summary>
    /// Character conversions as Java's Character class does them.
    /// </summary>
    public static class JavaCharacterUtilities
    {
        /// <summary>Character.toLowerCase: the Unicode lower-case mapping, independent of culture.</summary>
        public static char ToLowerCaseInvariant(char c)
        {
            return char.ToLowerInvariant(c);
        }
    }
}
