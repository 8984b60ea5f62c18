namespace CalneVio.Services.Configuration
{
    /// <summary>
    /// Class provides various information about a specific configuration action.
    /// </summary>
    public class ConfigurationActionEventArgs
    {
        /// <summary>
        /// Gets the action related to the configuration.
        /// </summary>
        public ConfigurationAction Action
        {
            get;
            private set;
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationActionEventArgs"/> class. 
        /// </summary>
        /// <param name="action">The action related to the configuration.</param>
        public ConfigurationActionEventArgs(ConfigurationAction action)
        {
            // The action is fixed at construction and cannot be changed afterwards.
            this.Action = action;
        }
    }
}
