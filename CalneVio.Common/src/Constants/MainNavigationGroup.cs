namespace CalneVio.Common.Constants
{
    /// <summary>
    /// Previously, it was used to determin the sequence of the leftside panes. 
    /// </summary>
    public enum MainNavigationGroup
    {
        /// <summary>
        /// Summary
        /// </summary>
        DeviceSummary = 10,
        
        /// <summary>
        /// Personal Info
        /// </summary>
        Organizer = 20,

        /// <summary>
        /// Media
        /// </summary>
        MediaSync = 30,

        /// <summary>
        /// Documents
        /// </summary>
        Documents = 40,

        MainTaskItem = 0,

        Device = DeviceSummary,

        Sync = Organizer,

        Media = MediaSync,

        MediaFeatureCommands = 35,

        Applications = 50,

        Apps = Applications,

        Options = 60
    }
}
