using Microsoft.Practices.Unity;
using CalneVio.Documents.Configuration;
using CalneVio.Documents.Controllers;
using CalneVio.Services.Configuration;
using Torrora.Media.Device;

namespace CalneVio.Documents.Utility
{
    /// <summary>
    /// Utility to store persisted Configuration info for Documents
    /// </summary>
    internal class DocumentsConfigInfoHelper
    {
        // Config Options
        private ConfigurationManager _configurationManager;
        private ConfigurationSection _deviceSection;
        private ConfigurationSection _documentsSection;
        private ConfigurationSetting _lastViewedFolderSetting;
        private ConfigurationSetting _lastViewedDriveSetting;

        /// <summary>
        /// Initialize the containers for documents configuration operations
        /// </summary>
        /// <param name="device">Device for which to open the proper configuration</param>
        internal void InitializeDocumentConfigurationInfo(IGallaViaInfo device)
        {
            // InitializeDocumentConfigurationInfo must run before the other members;
            // CommitLastViewedFolder dereferences the setting with no null check.
            _configurationManager = DocumentsApplication.Application.UnityContainer.Resolve<ConfigurationManager>();
            // Settings are keyed per device by PIN, so each handheld keeps its own last folder and
            // drive.
            _deviceSection = _configurationManager.LoadOrCreateConfigurationSection(_configurationManager.DeviceConfiguration, device.Pin.ToString());
            _documentsSection = _configurationManager.LoadOrCreateConfigurationSection(_deviceSection, "Documents");
        }

        /// <summary>
        /// Initialize the last viewed folder and drive settings
        /// </summary>
        internal void InitializeLastViewedFolderAndDrive()
        {
            // Load last viewed drive
            _lastViewedDriveSetting = _configurationManager.LoadOrCreateConfigurationSetting(_documentsSection, DocumentsConfiguration.LastViewedDrive, LastViewedDrive.Unknown);

            // Load last viewed
            _lastViewedFolderSetting = _configurationManager.LoadOrCreateConfigurationSetting(_documentsSection, DocumentsConfiguration.LastViewedFolder, "");

            // Now assign the value we just retrieved directly to our LastViewedFolder property
            LastViewedFolder = _lastViewedFolderSetting.GetValue<string>(null);
        }

        /// <summary>
        /// Get or set the data content of the last visited folder
        /// </summary>
        internal string LastViewedFolder { get; set; }

        /// <summary>
        /// Reads the last viewed drive type - no WRITE option for this because we only want to store
        /// a value when the user visits the folder.  Storing the value when the application initializes
        /// means we'll display a screen before actually loading that the user hasn't necessarily seen
        /// yet, which is not as desired
        /// </summary>
        internal LastViewedDrive LastViewedDrive
        {
            get
            {
                return _lastViewedDriveSetting == null
                           ? LastViewedDrive.Unknown
                           : _lastViewedDriveSetting.GetValue<LastViewedDrive>(LastViewedDrive.Unknown);
            }
        }

        /// <summary>
        /// Commits the last visited folder into the configuration
        /// </summary>
        /// <param name="value"> The path data to store in the configuration </param>
        internal void CommitLastViewedFolder(string value)
        {
            // Throws if InitializeLastViewedFolderAndDrive has not run, unlike
            // CommitLastViewedDrive, which skips silently.
            _lastViewedFolderSetting.SetValue(value);
            _lastViewedFolderSetting.Commit();
        }

        /// <summary>
        /// Commit the last visited drive into the configuration
        /// </summary>
        /// <param name="value"></param>
        internal void CommitLastViewedDrive(LastViewedDrive value)
        {
            if (_lastViewedDriveSetting != null)
            {
                _lastViewedDriveSetting.SetValue(value);
                _lastViewedDriveSetting.Commit();
            }
        }
    }
}
