/*
 * Declares the session contract: profile enumeration, configuration UI, login and logout, reading
 * and saving configuration, the active device and IsBesUser queries, activation as a
 * begin/complete pair, desktop policy data and the cradle flag. Disposing ends the session.
 */
using System;
using CalneVio.Services.Interfaces.BesIntegration;
using System.Runtime.InteropServices;

namespace CalneVio.Services.BesMailServer
{
    /// <summary>
    /// Represents a BesMobileSystemManager (BESMSM) session. This interface governs
    /// access to basic E2E integration attributes.
    /// </summary>
    public interface ISession : IDisposable
    {
        MailServerType Type{
            get;
        }

        MailServerError EnumerateProfiles();
        [return:MarshalAs(UnmanagedType.U1)]
        Boolean RunConfigurationUI(LoginParameters loginParams);
        void Login(LoginParameters loginParams);
        void Logout();
        String GetProfileName();
        IConfiguration GetConfiguration();
        void SaveConfiguration(IConfiguration Config);
        IBesDevice GetActiveDevice();
        [return:MarshalAs(UnmanagedType.U1)]
        Boolean IsBesUser();
        IActivationData BeginActivation(ActivationParameters actParams);
        /// <summary>
        /// BesSession copies succeeded into m_bDeviceDataInjectionSucceeded of the passed
        /// ActivationData before queuing the completion work.
        /// </summary>
        void CompleteActivation(IActivationData actData, [MarshalAs(UnmanagedType.U1)]Boolean succeeded);
        Byte[] GetDesktopPolicyData();
        void SetDeviceInCradleFlag([MarshalAs(UnmanagedType.U1)]Boolean bInCradle);
    }
}
