/*
 * Finds a legacy sync configuration XML file for a device and turns its SyncSection elements into
 * IlsSectionData objects. The constructor first chooses the path and then calls
 * LoadConfigurations. The path is a fixed automation folder, else a registry-supplied file if that
 * file exists, else an old per-device folder. LoadConfigurations checks that the root element is
 * SyncConfig, applies the wizard-suppression attribute when automating, and keeps only sections
 * that report IsValid. Sections ends up null, not empty, when the file is missing, holds no valid
 * section, or any step throws.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using CalneVio.Common.Constants;
using CalneVio.Services.Configuration;
using CalneVio.Services.Logging;
using CalneVio.Services.Tasks;
using Microsoft.Practices.Composite.Events;
using Microsoft.Win32;

namespace CalneVio.DataSync.Organizer.Model
{
    internal class ConfigurationData
    {
        internal string ConfigXmlFileName
        {
            get
            {
                return "SyncConfig.xml";
            }
        }

        /// <summary>
        /// Null until the first valid section is found; callers must handle null, since an empty
        /// list is never produced.
        /// </summary>
        internal List<IlsSectionData> Sections
        {
            get;
            private set;
        }

        internal string IntelliSyncFilePath
        {
            get;
            private set;
        }

        internal ConfigurationData(uint devicePin, bool automation)
        {
            try
            {
                // This local shadows the property of the same name. Only the assignment before
                // LoadConfigurations copies the chosen path into the property, so the property is
                // set even when parsing later fails.
                string IntelliSyncFilePath = string.Empty;

                if (automation)
                {
                    // Under automation the device pin plays no part in the path.
                    IntelliSyncFilePath = System.IO.Path.Combine(@"c:\OrganizerAutomation\", ConfigXmlFileName);
                }
                else
                {
                    // figure out the new paths
                    var appDataKey = new RegistryEntry(@"Software\Research In Motion\GallaVia\", "App Data Path", ConstantFolders.ApplicationData.ToString(), "OrganizerFilePath", Registry.CurrentUser);
                    string appDataPath = appDataKey.GetValue<string>();
                    // The registry value is used only when it names an existing file; an unset or
                    // stale value falls through to the old per-device location.
                    if (System.IO.File.Exists(appDataPath))
                    {
                        IntelliSyncFilePath = appDataPath;
                    }
                    else
                    {
                        // The fallback path is OldIntellisyncPath, then a folder named by
                        // OrganizerModel.GetDevicePin(devicePin), then SyncConfig.xml.
                        IntelliSyncFilePath = System.IO.Path.Combine(ConstantFolders.OldIntellisyncPath, OrganizerModel.GetDevicePin(devicePin));
                        IntelliSyncFilePath = System.IO.Path.Combine(IntelliSyncFilePath, ConfigXmlFileName);
                    }
                }
                this.IntelliSyncFilePath = IntelliSyncFilePath;
                LoadConfigurations(IntelliSyncFilePath, automation, devicePin);

            }
            catch (Exception ex)
            {
                // Registry, file and XML errors all end here: the error is logged at debug level
                // and Sections is reset to null, discarding any sections added before the failure.
                LogService.Logger.Debug(ex);
                this.Sections = null;
            }
        }

        /// <summary>
        /// Acts only when the root carries SupressNewDeviceWizard, spelled as in the file, with the
        /// exact value "1". It then marks HasRunNewDeviceWizard true under the device's section,
        /// commits that setting and has the configuration service save.
        /// </summary>
        private void LoadDTMSettings(XmlAttributeCollection attributes, uint devicePin)
        {
            XmlAttribute attribute = attributes["SupressNewDeviceWizard"];
            if ((attribute != null) && (attribute.Value == "1"))
            {
                // Suppress new device wizard
                ConfigurationSetting wizardCompleted = null;
                ConfigurationManager configManager = SyncApplication.Resolver.Resolve<ConfigurationManager>();

                // Need to set the auto run wizard registry setting
                ConfigurationSection deviceSection = configManager.LoadOrCreateConfigurationSection(configManager.DeviceConfiguration, devicePin.ToString());
                ConfigurationSection wizardSection = configManager.LoadOrCreateConfigurationSection(deviceSection, "NewDeviceWizard");
                wizardCompleted = configManager.LoadOrCreateConfigurationSetting<bool>(wizardSection, "HasRunNewDeviceWizard", false);                
                wizardCompleted.SetValue<bool>(true);
                wizardCompleted.Commit();
                
                ConfigurationService configService = SyncApplication.Resolver.Resolve<ConfigurationService>();
                configService.SaveConfiguration();         
            }
        }

         private void LoadConfigurations(string ilsConfigFilePath, bool automation, uint devicePin)
        {
            // A missing file is not an error: nothing is loaded and Sections stays null.
            if (File.Exists(ilsConfigFilePath))
            {
                LogService.Logger.DebugFormat("Attempt to load old sync config from {0}", ilsConfigFilePath);

                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.Load(ilsConfigFilePath);

                // The root element is used, so an XML declaration or a leading comment before it
                // does not prevent loading.
                XmlNode iLSyncDataNode = xmlDocument.DocumentElement;
                // The root name check is exact and case-sensitive; any other root leaves Sections
                // null.
                if (iLSyncDataNode != null && iLSyncDataNode.Name == "SyncConfig")
                {
                    if (automation)
                    {
                        LoadDTMSettings(iLSyncDataNode.Attributes, devicePin);
                    }
                    // Only SyncSection elements directly under the root are considered.
                    XmlNodeList syncSections = iLSyncDataNode.SelectNodes("SyncSection");
                    if (syncSections != null)
                    {
                        foreach (XmlNode xmlNodeSection in syncSections)
                        {
                            IlsSectionData data = new IlsSectionData(xmlNodeSection);
                            // Sections whose constructor got an exception are skipped here, and
                            // the list is only created once the first section is kept.
                            if (data.IsValid)
                            {
                                if (this.Sections == null)
                                {
                                    this.Sections = new List<IlsSectionData>();
                                }

                                this.Sections.Add(data);
                            }
                        }
                    }
                }
            }
        }
    }
}
