/*
 * Parses hand-built policy blobs and checks the values read back. Each item is a tag byte, a
 * length and that many value bytes, and a group tag contains nested items. String values lose
 * their trailing spaces. An item whose length runs past the end stops parsing and is left unset. A
 * length with the high bit set continues into the next byte, 7 bits at a time: 0x81 0x02 is 1 ×
 * 128 + 2 = 130.
 */
using System.Collections.Generic;
using System.Text;
using CalneVio.Common.Policy;
using CalneVio.Services.PolicyManager;
using Xunit;

namespace CalneVio.Tests.DeviceManager
{
    public class PolicyBlobParserTests
    {
        [Fact]
        public void ParsesValuesStringsSubGroupsAndTheCertSyncGroupUntilABadLength()
        {
            byte[] blob =
            {
                14, 1, 1,                               // AllowGallaViaDesktopSoftwareStatistics = 1
                4, 1, 30,                               // DevicePasswordCacheTimeout = 30
                80, 4, (byte)'H', (byte)'i', 32, 32,    // MessagePrompt "Hi  " (trimmed)
                100, 3, 6, 1, 0,                        // sub group: AllowDeviceSwitch = 0
                0x71, 6, 4, 4, (byte)'h', (byte)'t', (byte)'t', (byte)'p', // cert sync group: tag 4 is RandomSourceURL
                81, 5, 1                                // ShowApplicationLoader with a length past the end
            };

            // The second argument becomes the policy's DevicePin; a null blob gives a null policy
            // rather than an empty one.
            PolicySet policy = InternalPolicyManager.ParsePolicyBlob(blob, 0x2100000A);

            Assert.Equal(0x2100000Au, policy.DevicePin);
            Assert.True(policy.GetBoolValue(PolicyItem.AllowGallaViaDesktopSoftwareStatistics));
            Assert.Equal(30, policy.GetValue<int>(PolicyItem.DevicePasswordCacheTimeout));
            Assert.Equal("Hi", policy.GetValue(PolicyItem.MessagePrompt));
            Assert.False(policy.GetBoolValue(PolicyItem.AllowDeviceSwitch));
            Assert.Equal("http", policy.GetValue(PolicyItem.RandomSourceURL));
            Assert.Null(policy.GetBoolValue(PolicyItem.ShowApplicationLoader));
            Assert.Null(InternalPolicyManager.ParsePolicyBlob(null, 1));

            // A value of 130 bytes takes a two-byte length (0x81 0x02), and a group of 133 bytes
            // does too (0x81 0x05).
            var longBlob = new List<byte> { 86, 0 };    // AutoBackupEnabled with no value
            // Group 100 has length 0x81 0x05 = 133: tag 94, two length bytes and 130 value bytes.
            longBlob.AddRange(new byte[] { 100, 0x81, 0x05, 94, 0x81, 0x02 });
            longBlob.AddRange(Encoding.ASCII.GetBytes(new string('s', 130)));
            longBlob.AddRange(new byte[] { 0x71, 0x81, 0x05, 4, 0x81, 0x02 });
            longBlob.AddRange(Encoding.ASCII.GetBytes(new string('u', 130)));

            policy = InternalPolicyManager.ParsePolicyBlob(longBlob.ToArray(), 1);
            // A zero-length value leaves the item unset, so the bool read gives null.
            Assert.Null(policy.GetBoolValue(PolicyItem.AutoBackupEnabled));
            Assert.Equal(new string('s', 130), policy.GetValue(PolicyItem.AutoSignature));
            Assert.Equal(new string('u', 130), policy.GetValue(PolicyItem.RandomSourceURL));
        }
    }
}
