/*
 * Tests that a per-device setting written through SimpleConfiguration's static helpers survives a
 * save and then a load by a new container over the same folder. Each container holds its own
 * ConfigurationService, so the folder on disk is the only link between the two.
 */
using System.IO;
using CalneVio.Common.Configuration;
using CalneVio.Services.Configuration;
using CalneVio.Tests.Services;
using Microsoft.Practices.Unity;
using Torrora.Common.Filesystem;
using Xunit;

namespace CalneVio.Tests.Common
{
    public class SimpleConfigurationTests
    {
        /// <summary>
        /// Builds a container whose only registration is a ConfigurationService over the given
        /// folder; the static helpers get nothing else.
        /// </summary>
        private static IUnityContainer ContainerOver(string folder)
        {
            var container = new UnityContainer();
            container.RegisterInstance(new ConfigurationService(new ConfigurationManager(), new FolderPath(folder)));
            return container;
        }

        [Fact]
        public void AStoredDeviceSettingIsReadBackAfterSavingAndLoading()
        {
            string folder = TempFolderFileSystem.CreateFolder();
            var container = ContainerOver(folder);
            SimpleConfiguration.CommitDeviceSetting(container, DeviceConfigurationSection.MediaSection, "2100000A", DeviceMediaSection.AutoSyncOnDeviceConnect, true);
            // The commit is followed by an explicit save before a second container reads the
            // folder.
            SimpleConfiguration.SaveConfiguration(container);

            var reloaded = ContainerOver(folder);
            SimpleConfiguration.LoadConfiguration(reloaded);

            // The last argument is the default. The key that was written returns the stored true,
            // and a key never written falls back to false.
            Assert.True(SimpleConfiguration.GetDeviceSetting(reloaded, DeviceConfigurationSection.MediaSection, "2100000A", DeviceMediaSection.AutoSyncOnDeviceConnect, false));
            Assert.False(SimpleConfiguration.GetDeviceSetting(reloaded, DeviceConfigurationSection.MediaSection, "2100000B", DeviceMediaSection.AutoSyncOnDeviceConnect, false));
            Directory.Delete(folder, true);
        }
    }
}
