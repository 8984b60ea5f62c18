using CalneVio.DataSync.PiSynchFacade;

namespace CalneVio.DataSync.Organizer.ViewModel
{
    public interface ISettingsValidator
    {
        /// <summary>
        /// Validates specified advanced synch configuration.
        /// </summary>
        /// <param name="engine">Engine instance.</param>
        /// <param name="config">Advanced synch configuration to be validated.</param>
        /// <param name="errorMessage">Multi-line string containing all error messages.</param>
        /// <param name="errorDetails">Multi-line string containing more information about the error.</param>
        /// <returns>true if the specified configuration is valid; otherwise, false.</returns>
        bool Validate(SynchEngine engine, IAdvancedSynchConfiguration config, ref string errorMessage, ref string errorDetails);
    }
}
