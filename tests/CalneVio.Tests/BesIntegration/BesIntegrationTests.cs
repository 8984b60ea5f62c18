/*
 * Runs mail server sessions and integration settings with no mail server present, storing all
 * settings under per-test registry keys in HKCU. Sessions come from a manager and report errors
 * through MailServerException codes, including after they are disposed. The settings tests use a
 * device double keyed by PIN and check that cloning carries settings from one PIN to another.
 */
using System;
using System.Collections.Generic;
using CalneVio.Common.Constants;
using CalneVio.Services.BesIntegration.Model;
using CalneVio.Services.BesMailServer;
using CalneVio.Services.Configuration;
using CalneVio.Services.Device;
using CalneVio.Services.Interfaces.BesIntegration;
using CalneVio.Tests.Shell;
using Microsoft.Win32;
using Xunit;

namespace CalneVio.Tests.BesIntegration
{
    public class BesIntegrationTests
    {
        [Fact]
        public void SessionLogsInThroughItsWorkQueueAndReportsTheMailServerError()
        {
            // A random path under HKCU, so sessions from different test runs never share settings;
            // it is deleted at the end.
            string settingsPath = @"Software\CalneVio.Tests\" + Guid.NewGuid().ToString("N");
            var manager = new BesMailServerManager();
            // Both types are listed, Exchange first.
            Assert.Equal(new[] { MailServerType.Exchange, MailServerType.Domino }, manager.GetMailServerTypes(true));
            ISession session = manager.CreateSession(MailServerType.Domino, settingsPath);
            Assert.Equal(MailServerType.Domino, session.Type);
            // A fresh settings path has no profile to enumerate.
            Assert.Equal(MailServerError.NoProfile, session.EnumerateProfiles());
            // Default LoginParameters do not complete configuration, while parameters naming the
            // profile "Work" do, and that name is then read back from the session.
            Assert.False(session.RunConfigurationUI(new LoginParameters()));
            Assert.True(session.RunConfigurationUI(new LoginParameters(IntPtr.Zero, true, "Work")));
            Assert.Equal("Work", session.GetProfileName());

            // With no mail server reachable, login fails with LoginFailedException as the error
            // code.
            var failure = Assert.Throws<MailServerException>(() => session.Login(new LoginParameters()));
            Assert.Equal(MailServerError.LoginFailedException, failure.ErrorCode);

            session.Dispose();
            // A disposed session throws rather than returning the stored profile name.
            Assert.Throws<MailServerException>(() => session.GetProfileName());
            manager.Dispose();
            Registry.CurrentUser.DeleteSubKeyTree(settingsPath, false);
        }

        [Fact]
        public void FailedLoginLeavesTheSessionLoggedOutSoTheNextLoginTriesAgain()
        {
            string settingsPath = @"Software\CalneVio.Tests\" + Guid.NewGuid().ToString("N");
            var manager = new BesMailServerManager();
            ISession session = manager.CreateSession(MailServerType.Exchange, settingsPath);

            Assert.Throws<MailServerException>(() => session.Login(new LoginParameters()));
            // The second login also throws, so the first failure did not leave the session in a
            // logged-in state.
            Assert.Throws<MailServerException>(() => session.Login(new LoginParameters()));

            session.Dispose();
            manager.Dispose();
            Registry.CurrentUser.DeleteSubKeyTree(settingsPath, false);
        }

        [Fact]
        public void DeviceSwitchCopiesTheIntegrationSettingsAndTheMailLibrarySettings()
        {
            // The upper bound is exclusive, so newPin = oldPin + 1 stays at or below 0x3FFFFFFF; a
            // random PIN keeps this run's registry data apart from leftovers.
            uint oldPin = (uint)new Random().Next(0x10000000, 0x3FFFFFFF), newPin = oldPin + 1;
            var configuration = new ConfigurationManager();
            var mailServers = new BesMailServerManager();
            var oldSettings = new BesIntegrationSettings(Device(oldPin), mailServers, configuration, null, null);
            Assert.Equal(IntegrationSessionStatus.Disabled, oldSettings.SessionStatus);
            bool? activated = null;
            oldSettings.ActivateDevice(null, succeeded => activated = succeeded);
            // With no mail server type chosen the status is Disabled, and activation reports false
            // through its callback.
            Assert.False(activated);

            oldSettings.IsValidated = true;
            oldSettings.Type = MailServerType.Exchange;
            // Choosing a type clears IsValidated even though it was just set, and moves the status
            // to Ready.
            Assert.False(oldSettings.IsValidated);
            Assert.Equal(IntegrationSessionStatus.Ready, oldSettings.SessionStatus);
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryPaths.GetPinDataPath(oldPin) + @"\MailServer"))
                key.SetValue("Profile", "Work");

            // Cloning has to copy both the type held by the configuration and the MailServer
            // registry subkey under the PIN's data path, which the next lines check on the new
            // PIN.
            BesIntegrationSettings.CloneSettings(oldPin, newPin, configuration);
            var newSettings = new BesIntegrationSettings(Device(newPin), mailServers, configuration, null, null);
            Assert.Equal(MailServerType.Exchange, newSettings.Type);
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryPaths.GetPinDataPath(newPin) + @"\MailServer"))
                Assert.Equal("Work", key.GetValue("Profile"));

            mailServers.Dispose();
            Registry.CurrentUser.DeleteSubKeyTree(RegistryPaths.GetPinDataPath(oldPin), false);
            Registry.CurrentUser.DeleteSubKeyTree(RegistryPaths.GetPinDataPath(newPin), false);
        }

        private static IDevice Device(uint pin)
        {
            // An IDevice double whose PIN member returns the given value.
            return InterfaceDouble<IDevice>.With(new Dictionary<string, object> { { "PIN", pin } });
        }
    }
}
