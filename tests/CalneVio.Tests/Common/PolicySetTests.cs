/*
 * Tests how PolicySet stores values and reads them back as types: string and number values are
 * converted on read, and an item that was never set reads as null.
 */
using CalneVio.Common.Policy;
using Xunit;

namespace CalneVio.Tests.Common
{
    public class PolicySetTests
    {
        [Fact]
        public void ReadsAPolicyValueAndGivesNullForAnItemNotSet()
        {
            var policies = new PolicySet();
            policies.AddPolicy(PolicyItem.AutoBackupFrequency, 7);
            // The second value added is the one read below, as the integer 14 converted from its
            // string form.
            policies.AddPolicy(PolicyItem.AutoBackupFrequency, "14");
            policies.AddPolicy(PolicyItem.MessagePrompt, "Company rules apply");

            Assert.Equal(14, policies.GetValue<int>(PolicyItem.BackupAutoFrequencyNDays));
            Assert.Equal("Company rules apply", policies.GetValue(PolicyItem.ShellPromptMessage));
            // GetValue<int> gives a nullable result: an item never added reads as null, not zero.
            Assert.Null(policies.GetValue<int>(PolicyItem.DevicePasswordCacheTimeout));
        }

        [Fact]
        public void AValueThatDoesNotConvertGivesTheTypesDefaultAndBooleansAcceptNumbers()
        {
            var policies = new PolicySet();
            policies.AddPolicy(PolicyItem.DevicePasswordCacheTimeout, "abc");
            policies.AddPolicy(PolicyItem.AllowDeviceSwitch, 1);
            policies.AddPolicy(PolicyItem.AllowDesktopAddins, "yes");

            // A string that does not parse as an integer gives 0, the int default, rather than
            // null.
            Assert.Equal(0, policies.GetValue<int>(PolicyItem.DevicePasswordCacheTimeout));
            Assert.True(policies.GetBoolValue(PolicyItem.AllowDeviceSwitch));
            // The number 1 reads as true, but the word yes is not accepted and gives null.
            Assert.Null(policies.GetBoolValue(PolicyItem.AllowDesktopAddins));
        }
    }
}
