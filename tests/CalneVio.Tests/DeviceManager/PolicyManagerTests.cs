/*
 * Checks that PolicyManager forgets its preconfigured-settings target PIN when a device's settings
 * history is reset. The manager gets a Unity container holding a configuration manager, a
 * configuration service over a fresh temp folder, an event aggregator and a device manager double.
 * The test first marks the BESIntegration group applied, so it is no longer pending, and then
 * resets the history.
 */
using System.Collections.Generic;
using CalneVio.Services.Configuration;
using CalneVio.Services.Device;
using CalneVio.Services.DeviceManager;
using CalneVio.Services.PolicyManager;
using CalneVio.Tests.Services;
using CalneVio.Tests.Shell;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Events;
using Microsoft.Practices.Unity;
using Torrora.Common.Filesystem;
using Xunit;

namespace CalneVio.Tests.DeviceManager
{
    public class PolicyManagerTests
    {
        [Fact]
        public void ForgettingTheTargetDevice_ClearsItsPreconfiguredSettings()
        {
            var container = new UnityContainer();
            var configuration = new ConfigurationManager();
            container.RegisterInstance(configuration);
            container.RegisterInstance(new ConfigurationService(configuration, new FolderPath(TempFolderFileSystem.CreateFolder())));
            container.RegisterInstance<IEventAggregator>(new EventAggregator());
            // The device manager double answers CurrentDevice with null.
            container.RegisterInstance(InterfaceDouble<IDeviceManager>.With(new Dictionary<string, object> { { "CurrentDevice", null } }));
            // The device double is given only a PIN, the one member this test reads from it.
            IDevice device = InterfaceDouble<IDevice>.With(new Dictionary<string, object> { { "PIN", 0x2A3B4C5Du } });
            // The manager gets the container after all four instances are registered in it.
            var policyManager = new PolicyManager(container);

            policyManager.PreconfiguredSettingsTargetPIN = device.PIN;
            policyManager.MarkPreconfiguredSettingsApplied(device, PreconfiguredSettingsGroup.BESIntegration);
            // Confirming the mark took hold first means the final assertion tests the reset, not a
            // state that was never set.
            Assert.False(policyManager.IsPreconfiguredSettingsPending(device, PreconfiguredSettingsGroup.BESIntegration));

            policyManager.ResetPreconfiguredSettingsHistory(device);

            // Zero is the expected PIN after the reset, not the device's PIN set before it.
            Assert.Equal(0u, policyManager.PreconfiguredSettingsTargetPIN);
        }
    }
}
