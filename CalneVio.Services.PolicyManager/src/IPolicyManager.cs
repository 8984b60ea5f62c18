/*
 * Declares the policy service contract. It covers reading the current, a parsed or a device's
 * cached policy set, and storing a device's policy blob. It also tracks preconfigured settings per
 * group for one target device PIN, reads enterprise email preconfiguration and decides WebSL
 * support.
 */
using CalneVio.Common.Policy;
using CalneVio.Services.Device;

namespace CalneVio.Services.PolicyManager
{
    public interface IPolicyManager
    {
        IPolicySet GetPolicySet();
        IPolicySet GetPolicySet(byte[] blob);
        IPolicySet GetPolicySet(IDevice device);
        void SetPolicyData(IDevice device, byte[] policyData);
        uint PreconfiguredSettingsTargetPIN { get; set; }
        bool IsPreconfiguredSettingsPending(IDevice device, PreconfiguredSettingsGroup settingsGroup);
        void MarkPreconfiguredSettingsApplied(IDevice device, PreconfiguredSettingsGroup settingsGroup);
        int BESIntegrationPreConfig { get; }
        string ProfileName { get; }
        string DominoServers { get; }
        void ResetPreconfiguredSettingsHistory(IDevice device);
        bool IsWebSLEnabled(object token,IDevice device,ref bool _isProvisioning);
    }

    /// <summary>
    /// The name of each member is used as the configuration key that records whether that group has
    /// been applied.
    /// </summary>
    public enum PreconfiguredSettingsGroup
    {
        BESIntegration,
        CertSync,
        RouterConnectionRequirements
    }
}
