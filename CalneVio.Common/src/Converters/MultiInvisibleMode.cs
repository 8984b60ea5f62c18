namespace CalneVio.Common.Converters
{
    /// <summary>
    /// Determines how the visibility is reflected to be seen per multivalue converter
    /// </summary>
    public enum MultiInvisibleMode
    {
        /// <summary>
        /// All requires every value to match, while Any requires at least one.
        /// </summary>
        All = 0,
        Any
    }
}
