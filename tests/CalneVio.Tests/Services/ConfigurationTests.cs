using System;
using System.IO;
using CalneVio.Services.Configuration;
using Torrora.Common.Filesystem;
using Xunit;

namespace CalneVio.Tests.Services
{
    public class ConfigurationTests
    {
        /// <summary>
        /// Lookup order for reads: the first level in this array that holds the setting wins, so
        /// Device overrides User and User overrides Machine, as the asserts below show.
        /// </summary>
        private static readonly ConfigurationLevel[] DeviceUserMachine =
            { ConfigurationLevel.Device, ConfigurationLevel.User, ConfigurationLevel.Machine };

        /// <summary>
        /// Creates the Options section at the given level if it is absent, then the Theme setting
        /// with the given value. The setting is returned so the test can change it later.
        /// </summary>
        private static ConfigurationSetting AddSetting(ConfigurationManager manager, ConfigurationLevel level, string value)
        {
            var section = manager.LoadOrCreateConfigurationSection(manager.GetSection(level), "Options");
            return manager.LoadOrCreateConfigurationSetting(section, "Theme", value);
        }

        [Fact]
        public void UpperLevelWinsAndRollbackUndoesOnlyUncommittedChanges()
        {
            var manager = new ConfigurationManager();
            AddSetting(manager, ConfigurationLevel.Machine, "machine");
            Assert.Equal("machine", manager.GetConfigurationValue<string>(@"Options\Theme", DeviceUserMachine));
            var user = AddSetting(manager, ConfigurationLevel.User, "user");
            Assert.Equal("user", manager.GetConfigurationValue<string>(@"Options\Theme", DeviceUserMachine));
            AddSetting(manager, ConfigurationLevel.Device, "device");
            Assert.Equal("device", manager.GetConfigurationValue<string>(@"Options\Theme", DeviceUserMachine));
            // A path with no setting at any level gives null rather than throwing.
            Assert.Null(manager.GetConfiguration(@"Options\Missing", DeviceUserMachine));

            user.SetValue("dark");
            // Commit makes "dark" the value that Rollback returns to. Rollback then drops only
            // "light", which was set after the commit.
            manager.Commit();
            user.SetValue("light");
            manager.Rollback();
            Assert.Equal("dark", manager.GetConfigurationValue<string>(@"Options\Theme", ConfigurationLevel.User));
        }

        [Fact]
        public void CorruptSettingsFileFallsBackToLastKnownGoodCopy()
        {
            // CreateFolder also routes file calls under the temp path through System.IO.
            string folder = TempFolderFileSystem.CreateFolder();
            string settingsFile = Path.Combine(folder, "Settings.config");
            var manager = new ConfigurationManager();
            var service = new ConfigurationService(manager, new FolderPath(folder));

            var theme = AddSetting(manager, ConfigurationLevel.User, "first");
            service.SaveConfiguration();
            theme.SetValue("second");
            manager.Commit();
            // The second save leaves the first save's file behind as Settings.config.backup.
            service.SaveConfiguration();
            Assert.True(File.Exists(settingsFile + ".backup"));

            File.WriteAllText(settingsFile, "<Configuration><broken");
            // The settings file cannot be parsed, so loading falls back to the backup. The backup
            // is moved into place: the settings file exists afterwards and the .backup does not.
            service.LoadConfiguration();
            Assert.Equal("first", manager.GetConfigurationValue<string>(@"Options\Theme", ConfigurationLevel.User));
            Assert.True(File.Exists(settingsFile));
            Assert.False(File.Exists(settingsFile + ".backup"));
            Directory.Delete(folder, true);
        }
    }
}
