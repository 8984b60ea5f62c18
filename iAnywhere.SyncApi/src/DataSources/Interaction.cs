namespace iAnywhere.SyncApi.DataSources
{
    /// <summary>
    /// Defines the interaction accessor methods needed to support the interaction events.
    /// </summary>
    public class Interaction
    {
        /// <summary>
        /// Returns the interaction string that identifies the data source select interaction
        /// </summary>
        public static string SelectSource
        {
            // The returned string is the interaction identifier itself, so it must match the value
            // the engine sends for this interaction.
            get { return "DataSources"; }
        }

        /// <summary>
        /// Returns the interaction string that identifies the settings interaction
        /// </summary>
        public static string Settings
        {
            get { return "Settings"; }
        }
    }
}
