namespace CalneVio.Services.Interfaces.BesIntegration
{
    using System;

    /// <summary>
    /// One device's BES integration settings and mail server session (CalneVio.Services.BesIntegration BesIntegrationSettings).
    /// Members are those its callers (CalneVio.CertSync, CalneVio.Services.BesIntegration wizard pages) use.
    /// </summary>
    public interface IBesIntegrationSettings
    {
        /// <summary>Mail server type in use; setting another type resets the settings.</summary>
        MailServerType Type { get; set; }

        /// <summary>PIN of the device using these settings (0 without a device).</summary>
        uint DevicePin { get; }

        IntegrationSessionStatus SessionStatus { get; }

        void CommitSettings();

        bool EstablishSession(IntPtr hWnd, bool resolveDeviceConflict, bool performActiveDeviceActions);

        bool EstablishSession(IntPtr hWnd, bool resolveDeviceConflict, bool performActiveDeviceActions, SettingsSource activationMethod);

        void ResetSettingsAndSessionToNone();

        void ConfirmDeviceSwitch();

        /// <summary>Null unless the session is online.</summary>
        IBesEmailSettings LoadEmailSettings();

        void SaveEmailSettings();

        /// <summary>
        /// Requests the device and activates it; completedDelegate gets the outcome.
        /// </summary>
        void ActivateDevice(GetRandomDataDelegate randomDataDelegate, ActivationCompleted completedDelegate);
    }
}
