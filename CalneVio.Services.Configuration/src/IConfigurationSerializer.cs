using System.IO;

namespace CalneVio.Services.Configuration
{
    /// <summary>
    /// Interface to serialize a <see cref="ConfigurationManager"/> instance.
    /// </summary>
    public interface IConfigurationSerializer
    {
        /// <summary>
        /// Loads the configuration into the configuration manager.
        /// </summary>
        /// <param name="stream">Stream to load configuration from.</param>
        void LoadConfiguration(Stream stream);

        /// <summary>
        /// Saves the configuration from the configuration manager.
        /// </summary>
        /// <param name="stream">Stream to save configuration into.</param>
        void SaveConfiguration(Stream stream);
    }
}
