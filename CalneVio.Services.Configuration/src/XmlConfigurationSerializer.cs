using System.IO;
using System.Transactions;
using Torrora.Common.Utilities;
using System;
using System.Xml;
using System.Xml.Linq;
using System.Linq;

namespace CalneVio.Services.Configuration
{
    /// <summary>
    /// Provides functionality to store/restore configuration as xml format.
    /// </summary>
    public class XmlConfigurationSerializer : IConfigurationSerializer, IEnlistmentNotification
    {
        /// <summary>
        /// Gets the configuration manager.
        /// </summary>
        private ConfigurationManager Manager
        {
            get; 
            set;
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="XmlConfigurationSerializer"/> class. 
        /// </summary>
        /// <param name="manager"><see cref="ConfigurationManager"/> to use.</param>
        public XmlConfigurationSerializer(ConfigurationManager manager)
        {
            Validate.ParamNotNull(manager, "manager");

            this.Manager = manager;
        }
        
        /// <summary>
        /// Loads the configuration into the configuration manager.
        /// </summary>
        /// <param name="stream">Stream to load configuration from.</param>
        public void LoadConfiguration(Stream stream)
        {
            Validate.ParamNotNull(stream, "stream");

            // Loading runs inside a transaction enlisted with this serializer, so completing it
            // commits every setting and an exception rolls them back.
            using (TransactionScope tx = new TransactionScope())
            {
                Transaction.Current.EnlistVolatile(this, EnlistmentOptions.None);

                // Clear current configuration.
                this.Manager.Clear();

                // Read the xml format of configuration.
                XDocument doc = XDocument.Load(XmlReader.Create(new StreamReader(stream), new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit }));

                XElement root = doc.Root;

                // Loop all the configuration levels.
                foreach (ConfigurationLevel level in Enum.GetValues(typeof(ConfigurationLevel)))
                {
                    LoadConfiguration(this.Manager, root, level);
                }

                // Complete only marks the transaction; the Commit callback runs when the scope is
                // disposed.
                tx.Complete();
            }
        }
        
        /// <summary>
        /// Saves the configuration from the configuration manager.
        /// </summary>
        /// <param name="stream">Stream to save configuration into.</param>
        public void SaveConfiguration(Stream stream)
        {
            Validate.ParamNotNull(stream, "stream");

            using (TransactionScope tx = new TransactionScope())
            {
                Transaction.Current.EnlistVolatile(this, EnlistmentOptions.None);

                // Root element.
                XElement root = new XElement("Configuration");
                // The timestamp uses the current culture's date format and is not read back on
                // load.
                root.Add(new XAttribute("Timestamp", DateTime.Now.ToString()));

                // Loop all the configuration levels.
                foreach (ConfigurationLevel level in Enum.GetValues(typeof(ConfigurationLevel)))
                {
                    this.SaveConfiguration(this.Manager, root, level);
                }
                
                // Disposing the writer also closes the stream passed in, so the caller's stream
                // cannot be used after this.
                using (StreamWriter writer = new StreamWriter(stream))
                {
                    // Save configuration in xml format.
                    XDocument doc = new XDocument(root);

                    doc.Save(writer);
                }

                tx.Complete();
            }
        }

        /// <summary>
        /// Loads configuration into the configuration manager from xml representation.
        /// </summary>
        /// <param name="manager">The configuration manager object.</param>
        /// <param name="root">Root xml element.</param>
        /// <param name="configurationLevel">The configuration level to load.</param>
        private void LoadConfiguration(ConfigurationManager manager, XElement root, ConfigurationLevel configurationLevel)
        {
            // Get the root configuration section.
            ConfigurationSection levelSection = manager.GetSection(configurationLevel);
            if (levelSection == null)
            {
                return;
            }

            // Level sections are matched by Name; only the first matching element per level is
            // used, and extra matches are ignored.
            XElement xmlLevelSection = root.Elements("ConfigurationSection").Where(section => (string)section.Attribute("Name") == levelSection.Name).FirstOrDefault();
            if (xmlLevelSection != null)
            {
                 this.LoadConfiguration(levelSection, xmlLevelSection);
            }
        }

        /// <summary>
        /// Loads configuration into the configuration manager from xml representation.
        /// </summary>
        /// <param name="levelSection">The root configuration section.</param>
        /// <param name="xmlLevelSection">The xml node of root configuration section.</param>
        private void LoadConfiguration(ConfigurationSection levelSection, XElement xmlLevelSection)
        {
            foreach (var configuration in from property in xmlLevelSection.Elements("Configuration") select property)
            {
                XAttribute name = configuration.Attribute("Name");
                XAttribute value = configuration.Attribute("Value");

                // Attribute.Value is never null, so the check only depends on the attribute being
                // present; a setting without a Value attribute is loaded as null.
                if (name != null && name.Value != null)
                {
                    // A duplicate name in one section overwrites the earlier one, so the last
                    // element wins.
                    levelSection.AddSetting(name.Value, value == null ? null : value.Value);
                }
            }

            foreach (var section in from section in xmlLevelSection.Elements("ConfigurationSection") select section)
            {
                XAttribute name = section.Attribute("Name");
                
                if (name != null && name.Value != null)
                {
                    // A duplicate section name replaces the earlier subsection, so the settings
                    // loaded into it are dropped.
                    ConfigurationSection subSection = levelSection.AddSection(name.Value);
                    if (subSection != null)
                    {
                        LoadConfiguration(subSection, section);
                    }
                }
            }
        }

        /// <summary>
        /// Saves configuration from the configuration manager into xml representation.
        /// </summary>
        /// <param name="manager">The configuration manager object.</param>
        /// <param name="root">Root xml element.</param>
        /// <param name="configurationLevel">The configuration level to save.</param>
        private void SaveConfiguration(ConfigurationManager manager, XElement root, ConfigurationLevel configurationLevel)
        {
            // Get the root configuration section.
            ConfigurationSection levelSection = manager.GetSection(configurationLevel);
            if (levelSection == null)
            {
                return;
            }

            // Aliased levels (e.g. UserMachine = User) share one section, which is written once.
            if (root.Elements("ConfigurationSection").Any(section => (string)section.Attribute("Name") == levelSection.Name))
            {
                return;
            }

            XElement xmlLevelSection = new XElement("ConfigurationSection");
            // The level name written here has to match the section Name set in
            // ConfigurationManager.Clear for loading to find it again. (An aliased level's
            // ToString may give the alias, so the section's own Name is written.)
            xmlLevelSection.Add(new XAttribute("Name", levelSection.Name));
            root.Add(xmlLevelSection);

            // Save the level configuration section.
            SaveConfiguration(levelSection, xmlLevelSection);
        }

        /// <summary>
        /// Saves configuration from the configuration manager into xml representation.
        /// </summary>
        /// <param name="levelSection">The level configuration section.</param>
        /// <param name="configSection">The xml node of level configuration section.</param>
        private void SaveConfiguration(ConfigurationSection levelSection, XElement configSection)
        {
            // Loop each setting in the configuration section.
            foreach (string key in levelSection.Settings.Keys)
            {
                ConfigurationSetting setting = levelSection.GetSetting(key);
                if (setting != null)
                {
                    XElement xmlSetting = new XElement("Configuration");
                    xmlSetting.Add(new XAttribute("Name", key));
                    // A null value is written as an empty string, so it is loaded back as empty
                    // rather than null.
                    xmlSetting.Add(new XAttribute("Value", setting.NewValue ?? string.Empty));
                    configSection.Add(xmlSetting);
                }
            }

            // Loop each child section within the current configuration section.
            foreach (string subKey in levelSection.Sections.Keys)
            {
                ConfigurationSection subSection = levelSection.GetSection(subKey);
                if (subSection != null)
                {
                    XElement xmlSubSection = new XElement("ConfigurationSection");
                    xmlSubSection.Add(new XAttribute("Name", subKey));
                    configSection.Add(xmlSubSection);

                    this.SaveConfiguration(subSection, xmlSubSection);
                }
            }
        }

        /// <summary>
        /// Acts on configuration.
        /// </summary>
        /// <param name="section">Configuration section.</param>
        /// <param name="action">Configuration action.</param>
        private void ActOnConfiguration(ConfigurationSection section, Action<ConfigurationSetting> action)
        {
            // Loop on each setting in the configuration section.
            foreach (string key in section.Settings.Keys)
            {
                ConfigurationSetting setting = section.GetSetting(key);
                if (setting == null)
                {
                    LogService.Logger.ErrorFormat("Get configuration setting ({0}) failed.", key);
                    continue;
                }

                action(setting);
            }

            // Loop on each configuration section in the current configuration section.
            foreach (string subKey in section.Sections.Keys)
            {
                ConfigurationSection subSection = section.GetSection(subKey);
                if (subSection == null)
                {
                    LogService.Logger.ErrorFormat("Get configuration section ({0}) failed.", subKey);
                    continue;
                }

                this.ActOnConfiguration(subSection, action);
            }
        }

        /// <summary>
        /// Prepares for <see cref="Transaction"/> conclusion.
        /// </summary>
        /// <param name="preparingEnlistment">A <see cref="PreparingEnlistment"/> object.</param>
        public void Prepare(PreparingEnlistment preparingEnlistment)
        {
            // Prepare always votes yes; nothing in this enlistment can refuse to commit.
            preparingEnlistment.Prepared();
        }

        /// <summary>
        /// Resolves the <see cref="Transaction"/> by commit.
        /// </summary>
        /// <param name="enlistment">An <see cref="Enlistment"/> object.</param>
        public void Commit(Enlistment enlistment)
        {
            // Commit and Rollback act on the whole manager, not just the settings this serializer
            // touched.
            this.Manager.Commit();
            enlistment.Done();
        }

        /// <summary>
        /// Resolves the <see cref="Transaction"/> by rollback.
        /// </summary>
        /// <param name="enlistment">An <see cref="Enlistment"/> object.</param>
        public void Rollback(Enlistment enlistment)
        {
            this.Manager.Rollback();
            enlistment.Done();
        }

        /// <summary>
        /// Resolves the <see cref="Transaction"/> in rollback when in-doubt.
        /// </summary>
        /// <param name="enlistment">An <see cref="Enlistment"/> object.</param>
        public void InDoubt(Enlistment enlistment)
        {
            // An in-doubt outcome is treated the same as a rollback.
            this.Rollback(enlistment);
        }
	}
}
