namespace CalneVio.Common.Converters
{
    /// <summary>
    /// Determines how the visibility is reflected to be seen
    /// </summary>
    public enum InvisibleMode
    { 
        /// <summary>
        /// Collapsed frees layout space, while Hidden keeps the element's space.
        /// </summary>
        Collapsed = 0,
        Hidden,
    }
}
