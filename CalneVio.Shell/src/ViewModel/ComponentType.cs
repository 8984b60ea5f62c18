namespace CalneVio.Shell.ViewModel
{
    /// <summary>
    /// The component type
    /// </summary>
    public enum ComponentType
    {
        /// <summary>
        /// Normal component, i.e. able to select
        /// </summary>
        Normal = 0,

        /// <summary>
        /// Grouping with no action
        /// </summary>
        Header = 1,

        /// <summary>
        /// Seperator with no action
        /// </summary>
        Seperator = 2
    }
}
