/*
 * Keeps one device's mail server integration settings (type, configured, validated and last
 * connect time) in a configuration section named after the device PIN, and runs a mail server
 * session built from them. EstablishSession creates the session and logs in, checks that the
 * server's active device is this device, and turns each outcome or mail server error code into
 * SessionStatus. Most other members check SessionStatus before they use the session. Once a
 * connection is verified and validated, PerformActiveDeviceActions passes desktop policy data to
 * the policy manager and sets the device's in-cradle flag, and timers repeat both steps.
 * InjectServiceBook and the activation methods use the session to produce policy and service book
 * data for the device, and TerminateSession, which Dispose calls, clears the flag, stops both
 * timers and drops the session.
 */
using System;
using System.Threading;
using System.Text;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Threading;
using log4net;
using System.Timers;

using CalneVio.Common;
using CalneVio.Common.Constants;
using CalneVio.Common.Policy;
using CalneVio.Common.View;
using CalneVio.Common.ViewModel;
using CalneVio.Services.BesIntegration.View;
using CalneVio.Services.BesIntegration.ViewModel;
using CalneVio.Services.BesMailServer;
using CalneVio.Services.Common;
using CalneVio.Services.Device;
using CalneVio.Services.Device.Activation;
using CalneVio.Services.Device.HandheldAgent;
using CalneVio.Services.DeviceManager;
using CalneVio.Services.Interfaces.BesIntegration;
using CalneVio.Services.Logging;
using CalneVio.Services.Configuration;
using CalneVio.Services.PolicyManager;
using Torrora.Common.Utilities;
using RegistryManager = Torrora.Common.Utilities.RegistryManager;

namespace CalneVio.Services.BesIntegration.Model
{
    /// <summary>
    /// Settings class for the mail server
    /// </summary>
    internal class BesIntegrationSettings : IBesIntegrationSettings, IDeviceClient, IDisposable
    {
        // Needed for activating device
        private IDevice _device;
        /// <summary>
        /// _msMgr creates sessions by mail server type and registry path, and _configManager owns
        /// the sections and settings below. Several methods check the policy manager for null
        /// before using it.
        /// </summary>
        private IBesMailServerManager _msMgr;
        private ConfigurationManager _configManager;
        private IPolicyManager _policyManager;
        /// <summary>
        /// ActivateDevice runs this once its device request succeeds. When it is null,
        /// ActivateDevice logs the fact and reports failure to its callback.
        /// </summary>
        private ActivateDeviceDelegate _activateDeviceDelegate;

        // Pin Section
        private ConfigurationSection _pinSection;
        // BES Integration Section
        private ConfigurationSection _besIntegrationSection;

        // Mail Server Type
        private ConfigurationSetting _integrationType;
        // Configured?
        private ConfigurationSetting _settingsConfigured;
        // Has this server ever been verified?
        private ConfigurationSetting _settingsValidated;
        // Last time we connected to this server
        private ConfigurationSetting _lastConnectTime;

        // Mail server session
        private ISession _session;
        // Mail server configuration
        private IConfiguration _configuration;
        // Registry path
        private string _regPath;
        // Interval timer for policy updates
        private System.Timers.Timer _policyTimer;
        // Timer for set device inCradle flag
        private System.Timers.Timer _inCradleFlagTimer;
        // lock timer
        private Object _inCradleFlagTimerLock;
        // track perceived config changes
        private bool _configChanged;
        // active status
        private IntegrationSessionStatus _sessionStatus;

        /// <summary>
        /// Constructor
        /// </summary>
        public BesIntegrationSettings(IDevice device,
                                      IBesMailServerManager msMgr,
                                      ConfigurationManager configurationManager,
                                      IPolicyManager policyManager,
                                      ActivateDeviceDelegate activateDeviceDelegate)
        {
            // Each argument is stored as given. The device must be non-null, because its PIN
            // builds both the registry path and the configuration section name.
            _device = device;
            _msMgr = msMgr;
            _configManager = configurationManager;
            _policyManager = policyManager;
            _activateDeviceDelegate = activateDeviceDelegate;
            // The registry path for this PIN's mail server library settings is the PIN data path
            // plus \MailServer. CloneSettings and CopyOldSetting build the same path form, so a
            // change here must be matched there.
            _regPath = String.Concat(RegistryPaths.GetPinDataPath(device.PIN), @"\", "MailServer");

            // Create PIN sub-section
            _pinSection = _configManager.LoadOrCreateConfigurationSection(_configManager.DeviceConfiguration, device.PIN.ToString());
            // The section hierarchy is device configuration, then the PIN as a decimal string,
            // then BesIntegration. CloneSettings walks the same hierarchy for both the source and
            // the target PIN.
            _besIntegrationSection = _configManager.LoadOrCreateConfigurationSection(_pinSection, "BesIntegration");

            // The lock object must exist before anything can reach SetDeviceInCradleFlag or
            // TerminateSession, because timer callbacks on other threads also enter those methods.
            _inCradleFlagTimerLock = new Object();

            // The setter only stores the value. The getter reports Disabled while Type is None, so
            // this stored Ready shows only after a type is set.
            SessionStatus = IntegrationSessionStatus.Ready;

            // LoadSettings must run before any property is read. Type, IsConfigured, IsValidated,
            // LastConnectTime and ToString all read the setting objects it assigns.
            LoadSettings();
        }

        /// <summary>
        /// Loads settings from registry into configuration settings
        /// </summary>
        public void LoadSettings()
        {
            // Each call loads the named setting, or creates it with the given default. A PIN that
            // was never configured therefore starts as type "None", not configured, not validated
            // and with a connect time of 0.
            _integrationType = _configManager.LoadOrCreateConfigurationSetting(
                _besIntegrationSection,
                "Type",
                "None");
            _settingsConfigured = _configManager.LoadOrCreateConfigurationSetting(
                _besIntegrationSection,
                "Configured",
                false);
            _settingsValidated = _configManager.LoadOrCreateConfigurationSetting(
                _besIntegrationSection,
                "Validated",
                false);
            // The time is stored as a long from DateTime.ToBinary. The default 0 reads back
            // through FromBinary as DateTime.MinValue.
            _lastConnectTime = _configManager.LoadOrCreateConfigurationSetting(
                _besIntegrationSection,
                "LastConnectTime",
                (long)0);

            // Placeholder 3 takes the PIN as eight hex digits even though the PIN is passed last.
            // For example, PIN 0x2A logs as 0000002A.
            LogService.Logger.DebugFormat("Loaded settings for {3:X8}: Type={0}, Configured={1}, Validated={2}",
                this.Type, this.IsConfigured, this.IsValidated, _device.PIN);
        }

        /// <summary>
        /// Persists configuration settings to the registry
        /// </summary>
        public void CommitSettings()
        {
            // Property setters only call SetValue. Values are stored by this section-wide commit
            // or by a single-setting Commit, such as the ones on _settingsValidated.
            _besIntegrationSection.CommitSettings();
        }

        /// <summary>
        /// Terminate the session
        /// </summary>
        public void TerminateSession()
        {
            // With no session the method returns at once and leaves any running timers as they
            // are.
            if (_session == null)
            {
                return;
            }

            // Clearing the in-cradle flag on the server is tried only for a verified connection,
            // the same guard SetDeviceInCradleFlag uses. A MailServerException is logged, and
            // teardown goes on.
            if (SessionStatus == IntegrationSessionStatus.VerifiedConnection)
            {
                LogService.Logger.DebugFormat("{0}: Set Device InCradleFlag to false.", this);
                try
                {
                    _session.SetDeviceInCradleFlag(false);
                }
                catch (MailServerException mse)
                {
                    LogService.Logger.InfoFormat("{0}: SetDeviceInCradleFlag failed -- result {1}", this, mse.ErrorCode);
                }
            }

            // This uses the same lock that SetDeviceInCradleFlag holds when it creates or disposes
            // this timer from timer callbacks, so the check, stop, dispose and null happen as one
            // step.
            lock (_inCradleFlagTimerLock)
            {
                if (_inCradleFlagTimer != null)
                {
                    LogService.Logger.DebugFormat("{0}: Stop the SetDeviceInCradleFlag timer because the MailServer session is terminated.", this);
                    _inCradleFlagTimer.Stop();
                    _inCradleFlagTimer.Dispose();
                    _inCradleFlagTimer = null;
                }
            }

            // _session.Type is read before Dispose. The cached configuration from
            // LoadEmailSettings is dropped with the session, so SaveEmailSettings does nothing
            // until LoadEmailSettings runs again.
            LogService.Logger.DebugFormat("{0}: Terminating existing {1} session", this, _session.Type);
            _session.Dispose();
            _session = null;
            _configuration = null;

            // The status goes back to Ready, which still reads as Disabled while Type is None.
            SessionStatus = IntegrationSessionStatus.Ready;

            // The policy refresh timer is stopped last. UpdateDesktopITPolicy creates a new one on
            // the next verified connection.
            if (_policyTimer != null)
            {
                _policyTimer.Stop();
                _policyTimer.Dispose();
                _policyTimer = null;
            }
        }

        /// <summary>
        /// Copies Type, Configured and Validated from one PIN's BesIntegration section to
        /// another's, committing each, then copies the mail server registry tree. LastConnectTime
        /// is not copied. Missing sections and settings are created with the defaults, so a source
        /// PIN with nothing stored writes "None", false and false to the target.
        /// </summary>
        public static void CloneSettings(uint sourcePin, uint targetPin, ConfigurationManager configManager)
        {
            ConfigurationSection sourcePinSection =
                configManager.LoadOrCreateConfigurationSection(configManager.DeviceConfiguration, sourcePin.ToString());
            ConfigurationSection sourceBesSection =
                configManager.LoadOrCreateConfigurationSection(sourcePinSection, "BesIntegration");

            ConfigurationSection targetPinSection =
                configManager.LoadOrCreateConfigurationSection(configManager.DeviceConfiguration, targetPin.ToString());
            ConfigurationSection targetBesSection =
                configManager.LoadOrCreateConfigurationSection(targetPinSection, "BesIntegration");

            ConfigurationSetting srcType =
                configManager.LoadOrCreateConfigurationSetting<string>(sourceBesSection, "Type", "None");

            ConfigurationSetting srcConfigured =
                configManager.LoadOrCreateConfigurationSetting<bool>(sourceBesSection, "Configured", false);

            ConfigurationSetting srcValidated =
                configManager.LoadOrCreateConfigurationSetting<bool>(sourceBesSection, "Validated", false);

            ConfigurationSetting tarType =
                configManager.LoadOrCreateConfigurationSetting<string>(targetBesSection, "Type", "None");

            ConfigurationSetting tarConfigured =
                configManager.LoadOrCreateConfigurationSetting<bool>(targetBesSection, "Configured", false);

            ConfigurationSetting tarValidated =
                configManager.LoadOrCreateConfigurationSetting<bool>(targetBesSection, "Validated", false);

            // The GetValue defaults match the creation defaults, so each target setting gets the
            // source value, or "None" or false when the source was just created.
            tarType.SetValue(srcType.GetValue<string>("None"));
            tarType.Commit();
            tarConfigured.SetValue(srcConfigured.GetValue(false));
            tarConfigured.Commit();
            tarValidated.SetValue(srcValidated.GetValue(false));
            tarValidated.Commit();

            string srcRegPath = String.Concat(RegistryPaths.GetPinDataPath(sourcePin),
                @"\", "MailServer");

            string targetRegPath = String.Concat(RegistryPaths.GetPinDataPath(targetPin),
                @"\", "MailServer");
            
            // Copies the whole MailServer key tree under HKEY_CURRENT_USER. The paths have the
            // same form as the one this class passes to CreateSession.
            RegistryManager.CopyRegKeyTree(Registry.CurrentUser, srcRegPath, targetRegPath);
        }

        /// <summary>
        /// A refresh is needed when there is no session, when the stored Type differs from the live
        /// session's type, or when a configuration change was flagged by the Type setter,
        /// ConfigureSettings or a LoginFailed result. Example: with an Exchange session and Type
        /// since set to Domino, this returns true.
        /// </summary>
        public bool IsEstablishedSessionRefreshRequired()
        {
            if (_session != null && this.Type == _session.Type && !_configChanged)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Establish the session
        /// </summary>
        public bool EstablishSession(IntPtr hWnd, bool resolveDeviceConflict, bool performActiveDeviceActions)
        {
            // Passes SettingsSource.Default, which skips both pre-configuration branches in the
            // full overload.
            return EstablishSession(hWnd, resolveDeviceConflict, performActiveDeviceActions, SettingsSource.Default);
        }

        /// <summary>
        /// Establish the session
        /// </summary>
        public bool EstablishSession(IntPtr hWnd, bool resolveDeviceConflict, bool performActiveDeviceActions, SettingsSource activationMethod)
        {
            // An existing session is reused when no refresh is needed. Otherwise it is torn down,
            // which clears the in-cradle flag and both timers, before a new session is created.
            if (_session != null)
            {
                if (!IsEstablishedSessionRefreshRequired())
                {
                    return true;
                }
                TerminateSession();
            }

            // No session is created for type None, and SessionStatus reads Disabled.
            if (this.Type == MailServerType.None)
            {
                //
                // This is not an error - simply nothing to do
                //
                if (performActiveDeviceActions)
                {
                    // When there is no valid BES settings, the policy server still desires to know the device is in cradle
                    UpdateDesktopITPolicy((Byte[])null);
                }
                return true;
            }

            LogService.Logger.DebugFormat("{0}: Establishing session", this);

            // connected becomes the return value. It is true for a full login, and also for a
            // non-BES user and most mail server errors. It stays false for a cancelled
            // configuration UI, a refused device switch or a LoginAbortedException.
            bool connected = false;
            try
            {
                LogService.Logger.DebugFormat("{0}: Creating session", this);
                // Any MailServerException from here on, including one from CreateSession, goes to
                // the error mapping in the catch block. _regPath tells the library which PIN's
                // registry settings to use.
                _session = _msMgr.CreateSession(this.Type, _regPath);

                LoginParameters loginParams = new LoginParameters();
                loginParams.hWnd = hWnd;

                string preConfigParam = null;

                // For a policy file import, the pre-config value is the policy manager's profile
                // name for Exchange or its Domino server list for Domino.
                if (activationMethod == SettingsSource.PolicyFile)
                {
                    //
                    // If we got here from an import, then pre-configure the
                    // MailServer library with the policy-specified server name.
                    //
                    if (Type == MailServerType.Exchange)
                    {
                        preConfigParam = _policyManager.ProfileName;
                    }
                    else if (Type == MailServerType.Domino)
                    {
                        preConfigParam = _policyManager.DominoServers;
                    }

                    loginParams.PreConfig = true;
                    loginParams.PreConfigParam = preConfigParam;
                }
                else if (activationMethod == SettingsSource.Registry)
                {
                    //
                    // If we got here from an import, then pre-configure the MailServer library with
                    // the registry-specified server name and copy the registry settings to the new registry location.
                    //
                    preConfigParam = GetOldSetting(Type);
                    // For a registry import, the server name from the old location pre-configures
                    // the login. The old settings are then copied into this PIN's MailServer key,
                    // and the old entry is deleted whether or not the copy succeeded.
                    loginParams.PreConfig = true;
                    loginParams.PreConfigParam = preConfigParam;
                    if (!CopyOldSetting(_device.PIN, Type))
                    {
                        LogService.Logger.ErrorFormat("ApplyCommand: Copy the old settings to the new target device ({0}) registry setting failed.",
                            _device.PIN);
                    }
                    DeleteOldSetting();
                }

                // Settings that are not yet configured need the configuration UI before login. If
                // the user cancels, the session is torn down and Type becomes None, which also
                // resets Validated, Configured and LastConnectTime. The section is then committed
                // and the method returns false.
                if (!IsConfigured)
                {
                    LogService.Logger.DebugFormat("{0}: Unconfigured session; invoking UI", this);
                    LogService.Logger.DebugFormat("{0}: PreConfig is {1}, parameter is {2}", this,
                        loginParams.PreConfig ? "true" : "false",
                        String.IsNullOrEmpty(loginParams.PreConfigParam) ? "NULL" : loginParams.PreConfigParam);

                    // On success ConfigureSettings marks the settings configured and flags a
                    // change. The change flag is cleared again right after Login returns.
                    if (!ConfigureSettings(loginParams.hWnd, loginParams.PreConfig, loginParams.PreConfigParam))
                    {
                        LogService.Logger.InfoFormat("{0}: User cancelled settings configuration, reverting integration settings to None", this);
                        // User cancelled configuring settings; drop connection and revert integration type to "None"
                        TerminateSession();
                        this.Type = MailServerType.None;
                        CommitSettings();
                        return false;
                    }
                }

                LogService.Logger.DebugFormat("{0}: Logging into session", this);
                // Login may throw a MailServerException. In that case _configChanged is not
                // cleared here, and the catch block decides its value.
                _session.Login(loginParams);
                _configChanged = false;

                // A user who is not on a BES still counts as connected, but gets NotBESUser.
                // IsOnline is then false, so the policy, in-cradle and service injection steps
                // skip this session.
                if (!_session.IsBesUser())
                {
                    LogService.Logger.WarnFormat("{0}: User is not on a BES", this);
                    SessionStatus = IntegrationSessionStatus.NotBESUser;
                    connected = true;
                }
                else
                {
                    // VerifiedConnection is set before the device check and may be replaced below
                    // when there is a conflict and no prompt is allowed.
                    SessionStatus = IntegrationSessionStatus.VerifiedConnection;

                    IBesDevice device = _session.GetActiveDevice();
                    LogService.Logger.DebugFormat("{0}: Session login complete: BES active device is {1:X8} ({2})",
                        this, device.Pin, device.Radio);

                    // appliedDevice starts true, so when the devices match, this device is
                    // accepted without any prompt.
                    bool appliedDevice = true;

                    // A mismatch means the server reports a non-zero PIN that differs from this
                    // device's PIN.
                    if (IsActiveBesDeviceMismatched(device))
                    {
                        LogService.Logger.WarnFormat("{0}: BES active device mismatch: {1:X8} ({2})",
                            this, device.Pin, device.Radio);

                        // Does the device policy allow device switching on BES?
                        bool isResolvableConflict = IsBesActiveDeviceSwitchAllowed(_session.GetDesktopPolicyData());

                        // isResolvableConflict is true when the server's policy data allows the
                        // switch, and also when there is no policy manager or no policy data.
                        if (!isResolvableConflict)
                        {
                            LogService.Logger.WarnFormat("{0}: BES active device switch from existing device {1:X8} denied by IT Policy",
                                this, device.Pin);
                        }

                        // If we did not get here from an 'import settings', then prompt the user with a warning to allow a
                        // preexisting device from switching to the new device.

                        if (resolveDeviceConflict)
                        {
                            // The user is asked only while the settings are not yet validated.
                            // Settings that were already validated and now see another device are
                            // dropped without a prompt.
                            if (!IsValidated)
                            {
                                // The prompt runs through the application dispatcher. Invoke
                                // blocks until it returns, so appliedDevice is set before the
                                // check below.
                                Application.Current.Dispatcher.Invoke((Action)(() =>
                                {
                                    appliedDevice = AllowBesDeviceSwitch(Application.Current.MainWindow, device, isResolvableConflict);
                                    LogService.Logger.WarnFormat("{0}: User {1} BES active device switch from old device {2:X8}",
                                        this, appliedDevice ? "approved" : "disallowed", device.Pin);
                                }));
                            }
                            else
                            {
                                appliedDevice = false;
                            }
                        }
                        else
                        {
                            // With no prompt, the conflict is recorded in SessionStatus and
                            // appliedDevice stays true, so the session is kept. The
                            // ConflictResolvableDevicePolicyDenied case can later be promoted to
                            // VerifiedConnection by ConfirmDeviceSwitch.
                            SessionStatus = isResolvableConflict ?
                                IntegrationSessionStatus.ConflictResolvableDevicePolicyDenied :
                                IntegrationSessionStatus.ConflictNotResolvable;
                        }
                    }

                    // Dropping means TerminateSession, then Type None, which resets Configured,
                    // Validated and LastConnectTime, then a section commit. connected stays false.
                    if (!appliedDevice)
                    {
                        // User didn't confirm switch or device switch not allowed by policy; drop connection and BES settings
                        LogService.Logger.WarnFormat("{0}: Dropping BES integration settings", this);
                        TerminateSession();
                        Type = MailServerType.None;
                        CommitSettings();
                    }
                    else
                    {
                        // A pending ConflictResolvableDevicePolicyDenied leaves IsValidated false,
                        // so PerformActiveDeviceActions skips the policy and in-cradle work until
                        // ConfirmDeviceSwitch runs. Any other status here marks the settings
                        // validated.
                        if (SessionStatus != IntegrationSessionStatus.ConflictResolvableDevicePolicyDenied)
                        {
                            IsValidated = true;
                        }
                        else
                        {
                            IsValidated = false;
                        }
                        connected = true;

                        // Only the Validated setting is committed here, not the whole section.
                        _settingsValidated.Commit();
                    }
                }
            }
            catch (MailServerException mse)
            {
                LogService.Logger.InfoFormat("{0}: Session could not be established -- result {1}", this, mse.ErrorCode);

                // Using standard email, so pretty much any MS error means "continue processing without error"
                connected = true;

                // Example mappings: LoginFailedException marks the settings configured, flags a
                // change, sets Ready and returns true, so the caller carries on without BES.
                // LoginAbortedException sets Cancelled and returns false.
                // ProfileOperationFailedException also sets Cancelled but returns true.
                switch (mse.ErrorCode)
                {
                    case MailServerError.ProfileOperationFailedException:
                        SessionStatus = IntegrationSessionStatus.Cancelled;
                        break;

                    case MailServerError.LoginAbortedException:
                        // User cancelled the login prompt
                        connected = false;
                        SessionStatus = IntegrationSessionStatus.Cancelled;
                        break;

                    case MailServerError.LoginFailedException:
                        // Could not login to mail server -- this is expected when BES is not running
                        // So not an error - take user to the regular VVM setup.
                        IsConfigured = true;
                        // The change flag makes the next EstablishSession terminate and rebuild
                        // the session that just failed to log in, instead of reusing it.
                        _configChanged = true;
                        SessionStatus = IntegrationSessionStatus.Ready;
                        break;

                    case MailServerError.InvalidMailServerNameException:
                    case MailServerError.DominoServerInvalidException:
                        SessionStatus = IntegrationSessionStatus.ExceptionOccurred;
                        break;

                    case MailServerError.NoServiceBookRecordMatchFoundException:
                        SessionStatus = IntegrationSessionStatus.ExceptionMissingServiceRecord;
                        break;

                    case MailServerError.NoNetworkAccessException:
                        SessionStatus = IntegrationSessionStatus.ExceptionNoNetwork;
                        break;

                    case MailServerError.NoRemoteServerResponseException:
                        SessionStatus = IntegrationSessionStatus.ExceptionNoRemote;
                        break;

                    default:
                        SessionStatus = IntegrationSessionStatus.Error;
                        break;
                }
            }

            //
            // Perform necessary device actions such as refreshing our policy and resetting in-cradle flag
            // assuming we were validated with the server (not impersonation/conflict) and the device is connected.
            //
            if (performActiveDeviceActions)
            {
                // Runs after failures too. PerformActiveDeviceActions does nothing unless the
                // status is VerifiedConnection and the settings are validated.
                PerformActiveDeviceActions();
            }

            return connected;
        }

        /// <summary>
        /// The policy refresh comes first. The in-cradle flag is then set from the device's online
        /// state only if the refresh succeeded. Otherwise the status becomes ExceptionPolicy, which
        /// also makes IsOnline false.
        /// </summary>
        public void PerformActiveDeviceActions()
        {
            if (this.Type != MailServerType.None &&
                SessionStatus == IntegrationSessionStatus.VerifiedConnection && IsValidated)
            {
                if (UpdateDesktopITPolicy())
                {
                    SetDeviceInCradleFlag(_device.IsOnline);
                }
                else
                {
                    SessionStatus = IntegrationSessionStatus.ExceptionPolicy;
                }
            }
        }

        /// <summary>
        /// A server PIN of 0 and a matching PIN both count as no mismatch. Example: server PIN
        /// 0x1234 against local PIN 0x1234 gives false, and against 0x5678 gives true.
        /// </summary>
        public bool IsActiveBesDeviceMismatched(IBesDevice besDevice)
        {
            if (besDevice.Pin == 0)
            {
                // BES is not providing a device serial number (e.g., activated via domain account)
                return false;
            }
            else if (besDevice.Pin == _device.PIN)
            {
                // Active device on BES matches what we have
                return false;
            }

            return true;
        }

        /// <summary>
        /// The switch is allowed when there is no policy manager, no policy data, or no
        /// BESDeviceSwitchAllowed item in the policy set. Only an explicit false denies it.
        /// </summary>
        protected bool IsBesActiveDeviceSwitchAllowed(byte[] policyData)
        {            
            if (_policyManager == null || policyData == null)
            {
                return true;
            }
            
            IPolicySet policySet = _policyManager.GetPolicySet(policyData);

            bool? result = policySet.GetBoolValue(PolicyItem.Policy_BESDeviceSwitchAllowed);
            
            return (result.HasValue ? result.Value : true);
        }
        
        /// <summary>
        /// Shows a modal warning and returns true only when the switch is allowed and the user
        /// chooses Yes. When it is not allowed the box has only an OK button, and the result is
        /// false.
        /// </summary>
        protected bool AllowBesDeviceSwitch(Window window, IBesDevice device, bool isSwitchAllowed)
        {
            bool allowSwitch = false;
            string currentBesDeviceName = string.Empty;

            // Looks up the server's active device among known devices so its friendly name can be
            // added in parentheses. An unknown PIN leaves the name empty.
            IDeviceManager deviceMgr = DesktopApplication.Resolver.Resolve<IDeviceManager>();
            IDevice besDevice = deviceMgr.FindDevice(device.Pin);
            if (besDevice != null)
            {
                currentBesDeviceName = String.Format(" ({0})", besDevice.FriendlyName);
            }

            // Invoke blocks until the dialog closes, so allowSwitch holds the user's answer when
            // the method returns.
            window.Dispatcher.Invoke((Action)(() =>
                {
                    DesktopMessageBoxViewModel viewModel =
                        new DesktopMessageBoxViewModel(isSwitchAllowed ? MessageBoxButton.YesNo : MessageBoxButton.OK);

                    viewModel.Title = CalneVio.Common.Resources.Language.ProductName;
                    viewModel.MessageText = CalneVio.Services.BesIntegration.Resources.Language.DeviceSwitchHeader;

                    if (isSwitchAllowed)
                    {
                        // The format arguments are the server PIN, the name in parentheses (or
                        // empty), then this device's friendly name and PIN.
                        viewModel.ExplanationText = string.Format(CalneVio.Services.BesIntegration.Resources.Language.DeviceSwitchDescription,
                            device.Pin,
                            currentBesDeviceName, _device.FriendlyName, _device.PIN);
                    }
                    else
                    {
                        viewModel.ExplanationText = string.Format(CalneVio.Services.BesIntegration.Resources.Language.DeviceSwitchDeniedByPolicyDescription,
                            device.Pin, currentBesDeviceName);
                        // The denied text gets a blank line and then the admin advice line added
                        // to its end.
                        viewModel.ExplanationText += "\r\n\r\n";
                        viewModel.ExplanationText += CalneVio.Services.BesIntegration.Resources.Language.ContactYourAdminForAssistance;
                    }


                    viewModel.Image = "/CalneVio.Common;component/Resources/warning.png";

                    // Show dialog as a modal window after the parent window has finished loading.
                    DesktopDialogWindow messageBoxWindow = new DesktopDialogWindow(viewModel);
                    // Setting Owner ties the dialog to the given window, and ShowDialog blocks
                    // until the dialog closes.
                    messageBoxWindow.Owner = window;
                    messageBoxWindow.ShowDialog();

                    allowSwitch = (isSwitchAllowed && (viewModel.Result == MessageBoxResult.Yes));
                }));

            return allowSwitch;
        }

        /// <summary>
        /// Used as the {0} prefix in log lines, for example [Exchange - 0000ABCD]. It shows the raw
        /// stored type string, not the Type property.
        /// </summary>
        public override string ToString()
        {
            return String.Format("[{0} - {1:X8}]", _integrationType.GetValue("None"), _device.PIN);
        }

        /// <summary>
        /// The policy timer raises this on a thread-pool thread every 30 minutes.
        /// </summary>
        private void DesktopPolicyOnTimedEvent(object source, ElapsedEventArgs e)
        {
            UpdateDesktopITPolicy();
        }

        /// <summary>
        /// Fetches policy data from the session and passes it to the policy manager. It returns
        /// true only when both calls complete, and returns false without any call unless the
        /// connection is verified and a policy manager exists. The first call starts a repeating
        /// 1,800,000 ms (30 minute) timer that calls back here, and the timer starts even when the
        /// fetch failed.
        /// </summary>
        private bool UpdateDesktopITPolicy()
        {
            LogService.Logger.Info("UpdateDesktopITPolicy");
            bool success = false;
            if (SessionStatus == IntegrationSessionStatus.VerifiedConnection && _policyManager != null)
            {
                Byte[] desktopPolicyData = null;
                try
                {
                    desktopPolicyData = _session.GetDesktopPolicyData();
                    UpdateDesktopITPolicy(desktopPolicyData);
                    success = true;
                }
                catch (MailServerException mse)
                {
                    LogService.Logger.Error("GetDesktopPolicyData exception", mse);
                }
                if (_policyTimer == null)
                {
                    _policyTimer = new System.Timers.Timer(1800000.00);
                    _policyTimer.Elapsed += new ElapsedEventHandler(DesktopPolicyOnTimedEvent);
                    _policyTimer.Start();
                }
            }
            return success;
        }

        /// <summary>
        /// Null data is passed on unchanged, which is how EstablishSession reports a device whose
        /// integration is off. For other data the byte count is logged.
        /// </summary>
        private void UpdateDesktopITPolicy(Byte[] desktopPolicyData)
        {
            if (_policyManager != null)
            {
                LogService.Logger.InfoFormat("Desktop Policy Update: {0}",
                    desktopPolicyData == null ? "no policy" : String.Format("{0} bytes of policy data", desktopPolicyData.Length));

                _policyManager.SetPolicyData(_device, desktopPolicyData);
            }
        }

        /// <summary>
        /// Runs every 120,000 ms (2 minutes) while the flag timer exists. It sends the device's
        /// current online state again, and an offline device makes the timer stop.
        /// </summary>
        private void SetDeviceInCradleFlagOnTimedEvent(object source, ElapsedEventArgs e)
        {
            SetDeviceInCradleFlag(_device.IsOnline);
        }

        /// <summary>
        /// Sends the flag to the server only for a verified connection, then keeps a 2-minute
        /// refresh timer while the flag is true and stops it when the flag is false. Example:
        /// HandleDeviceOnline with an online device sends true and starts the timer. A later tick
        /// with the device offline sends false and disposes the timer.
        /// </summary>
        private void SetDeviceInCradleFlag(bool bInCradleFlag)
        {
            if (SessionStatus == IntegrationSessionStatus.VerifiedConnection)
            {
                LogService.Logger.InfoFormat("Set the Device InCradle flag: {0}", bInCradleFlag ? "true" : "false");

                try
                {
                    _session.SetDeviceInCradleFlag(bInCradleFlag);
                }
                catch (MailServerException mse)
                {
                    LogService.Logger.InfoFormat("{0}: SetDeviceInCradleFlag failed -- result {1}", this, mse.ErrorCode);
                }

                // The server call above runs outside the lock. Only the timer's creation and
                // disposal are done under the lock shared with TerminateSession.
                lock (_inCradleFlagTimerLock)
                {
                    if (bInCradleFlag)
                    {
                        if (_inCradleFlagTimer == null)
                        {
                            LogService.Logger.Info("Start the SetDeviceInCradleFlag timer.");
                            _inCradleFlagTimer = new System.Timers.Timer(120000.00);
                            _inCradleFlagTimer.Elapsed += new ElapsedEventHandler(SetDeviceInCradleFlagOnTimedEvent);
                            _inCradleFlagTimer.Start();
                        }
                    }
                    else
                    {
                        if (_inCradleFlagTimer != null)
                        {
                            LogService.Logger.DebugFormat("Stop the SetDeviceInCradleFlag timer because the InCradleFlage is false.");
                            _inCradleFlagTimer.Stop();
                            _inCradleFlagTimer.Dispose();
                            _inCradleFlagTimer = null;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Returns null when there is no session. Both callers treat null as no activation data.
        /// </summary>
        private IActivationData BeginActivationInternal(ActivationParameters actParams)
        {
            if (_session == null)
            {
                return null;
            }
            return _session.BeginActivation(actParams);
        }

        /// <summary>
        /// Marks and commits Validated only when injection succeeded, but completes the activation
        /// on the server either way. Calls with no session or null data are ignored.
        /// </summary>
        private void CompleteActivationInternal(IActivationData activationData, bool serviceInjectionSucceeded)
        {
            if (_session != null && activationData != null)
            {
                if (serviceInjectionSucceeded)
                {
                    this.IsValidated = true;
                    _settingsValidated.Commit();
                }
                _session.CompleteActivation(activationData, serviceInjectionSucceeded);
            }
        }

        /// <summary>
        /// Needs a successful device acquire, a type other than None and a verified connection, and
        /// returns false otherwise. It reads device capabilities and service books, decides whether
        /// a CICAL service is needed, begins activation on the server, writes policy and service
        /// book data to the device, then completes the activation. It returns true once activation
        /// completes, even if writing to the device failed.
        /// </summary>
        public bool InjectServiceBook(IDevice device, Object token, DeviceAcquireResult acquireResult,
            GetRandomDataDelegate randomDataDelegate)
        {
            if (acquireResult != DeviceAcquireResult.Success)
            {
                LogService.Logger.ErrorFormat("Device {0:X8} could not be acquired for service injection - {1}",
                    device.PIN, acquireResult);

                return false;
            }

            if (this.Type == MailServerType.None)
            {
                LogService.Logger.Debug("Integration type is None -- no services to inject");
                return false;
            }

            if (!this.IsOnline)
            {
                LogService.Logger.InfoFormat("Services not injected for {0:X8} as mail server session not online (session status {1})",
                    device.PIN, SessionStatus);

                return false;
            }

            LogService.Logger.InfoFormat("{0}: Beginning service injection", this);

            // CICAL is included unless the loop below finds a CICAL book on the device with the
            // server's user id and service UID.
            ActivationParameters actParams =
                    new ActivationParameters(device.PIN, device.Radio);
                actParams.IncludeCICAL = true;

            IActivationService actSvc = null;

            try
            {
                // A DeviceConnectionException while getting the activation service or capabilities
                // makes the method return false. The same exception while reading service books is
                // logged, and injection goes on with CICAL included.
                actSvc = device.GetActivationService(token);

                IDeviceCapabilities deviceCaps = actSvc.GetDeviceCapabilities();
                actParams.CapabilityData = deviceCaps.CapabilityData;

                if (actParams.CapabilityData != null)
                {
                    LogService.Logger.InfoFormat("Retrieved {0} bytes of capability data",
                        actParams.CapabilityData.Length);
                }
                else
                {
                    LogService.Logger.WarnFormat("No capability data available from device");
                }

                // A null server configuration skips the duplicate check, so CICAL stays included.
                IConfiguration serverConfig = _session.GetConfiguration();
                if (serverConfig != null)
                {
                    try
                    {
                        IDeviceServiceBooks deviceServiceBooks = actSvc.GetServiceBooks();

                        foreach (IDeviceServiceBook deb in deviceServiceBooks)
                        {
                            // Check for existing CICAL on device with the same
                            // user id and service id as our mailserver. If we
                            // do have a match, don't inject ANOTHER CICAL.
                            if (deb.Cid == "CICAL")
                            {
                                var debUserId = deb.UserId;
                                var serverUserId = serverConfig.UserId;

                                // A null user id never counts as a match, even when both user ids
                                // are null.
                                if (debUserId == serverUserId && debUserId != null &&
                                    deb.Uid == serverConfig.ServiceUID)
                                {
                                    // We have a match; skip injecting another CICAL
                                    actParams.IncludeCICAL = false;
                                    break;
                                }
                            }
                        }
                    }
                    catch (DeviceConnectionException e)
                    {
                        LogService.Logger.Error("Error loading device service books.", e);
                    }
                    catch (InvalidOperationException e)
                    {
                        LogService.Logger.Error("Error loading device service books.", e);
                    }
                }
                else
                {
                    LogService.Logger.ErrorFormat("Error loading mailserver configuration.");
                }
            }
            catch (DeviceConnectionException e)
            {
                LogService.Logger.Error("Unable to read device information required for activation", e);
                return false;
            }

            // Without a provider from the caller, the interactive entropy dialog supplies random
            // data. BeginActivation uses the non-interactive generator instead.
            actParams.RandomDataProvider = randomDataDelegate ??
                new GetRandomDataDelegate(BesIntegrationSettings.GetRandomDataInteractive);

            bool serviceActivationSucceeded = false;
            try
            {
                // A MailServerException from the session calls in this block is caught below and
                // leaves the result false.
                IActivationData activationData = BeginActivationInternal(actParams);
                if (activationData == null)
                {
                    LogService.Logger.Error("Services could not be injected: no activation data available");
                }
                else
                {
                    bool serviceInjectionSucceeded = false;
                    try
                    {
                        // Policy is written before the service book. If the policy write throws,
                        // the service book is not written, and the activation is completed as
                        // failed.
                        actSvc.InjectITPolicy(activationData.PolicyData);
                        actSvc.InjectServiceBook(activationData.ServiceBookData);
                        serviceInjectionSucceeded = true;
                    }
                    catch (DeviceConnectionException e)
                    {
                        LogService.Logger.Error("Services could not be injected", e);
                    }
                    CompleteActivationInternal(activationData, serviceInjectionSucceeded);

                    // We still completed the service activation, even if service injection failed
                    serviceActivationSucceeded = true;
                }
            }
            catch (MailServerException mse)
            {
                LogService.Logger.ErrorFormat("Service data could not be injected - MailServer error {0}", mse.ErrorCode);
            }

            LogService.Logger.InfoFormat("{0}: Service injection completed {1}",
                this, serviceActivationSucceeded ? "successfully" : "unsuccessfully");

            return serviceActivationSucceeded;
        }

        /// <summary>
        /// Attempts to activate the current device
        /// </summary>
        /// <remarks>Commits a request for the device</remarks>
        /// <param name="randomDataDelegate">Random data provider</param>
        /// <param name="completedDelegate">Alert that activation is completed</param>
        public void ActivateDevice(GetRandomDataDelegate randomDataDelegate, ActivationCompleted completedDelegate)
        {
            // result starts as DeviceBusy, so a missing delegate or type None ends in the false
            // report at the end. When a request is queued, the callback runs the activation
            // delegate on success or stores the failure code in the shared result. It then reports
            // true only if result is Success.
            DeviceAcquiredCompleteDelegate acquired = null;
            DeviceAcquireResult result = DeviceAcquireResult.DeviceBusy;
            if (_activateDeviceDelegate != null)
            {
                if (this.Type != MailServerType.None)
                {
                    LogService.Logger.Debug("Queuing request for device, in order to attempt service injection");
                    // Requests the device at high priority over Bluetooth, with this object as the
                    // requesting client. The same anonymous method is also kept in acquired.
                    result = _device.AcquireDeviceRequest(
                        this,
                        DevicePriority.High,
                        -1,
                        TransportType.Bluetooth,
                        acquired =
                        delegate(IDevice device, object token, DeviceAcquireResult deviceAcquireResult)
                        {
                            if (deviceAcquireResult == DeviceAcquireResult.Success)
                            {
                                _activateDeviceDelegate(device, token);
                            }
                            else
                            {
                                // no good just propagate the device result code
                                LogService.Logger.Debug("Queuing request for device failed.");
                                result = deviceAcquireResult;
                            }

                            if (completedDelegate != null)
                            {
                                completedDelegate((result != DeviceAcquireResult.Success) ? false : true);
                            }
                        });
                }
            }
            else
            {
                LogService.Logger.Debug("The activate device delegate is inavailable.");
            }

            // invoke false result if the delegate is given
            if (result != DeviceAcquireResult.Success && completedDelegate != null)
            {
                // Reached for a missing delegate, for type None, or when AcquireDeviceRequest did
                // not return Success.
                completedDelegate(false);
            }
        } 

        /// <summary>
        /// Accepts a pending switch. A ConflictResolvableDevicePolicyDenied status is promoted to
        /// VerifiedConnection and policy is refreshed. If that refresh fails, the status becomes
        /// ExceptionPolicy and Validated is left unchanged. In every other case Validated is set
        /// and committed, whatever the status.
        /// </summary>
        public void ConfirmDeviceSwitch()
        {
            if (SessionStatus == IntegrationSessionStatus.ConflictResolvableDevicePolicyDenied)      
            {
                SessionStatus = IntegrationSessionStatus.VerifiedConnection;
                if (!UpdateDesktopITPolicy())
                {
                    SessionStatus = IntegrationSessionStatus.ExceptionPolicy;
                    return;
                }
            }

            IsValidated = true;
            _settingsValidated.Commit(); 
        }

        /// <summary>
        /// Devices other than this one are ignored. This device's online state goes to
        /// SetDeviceInCradleFlag, which does nothing unless the connection is verified.
        /// </summary>
        public void HandleDeviceOnline(IDevice device)
        {
            if (device.Equals(_device))
            {
                if (device.IsOnline)
                {
                    SetDeviceInCradleFlag(true);
                }
                else
                {
                    SetDeviceInCradleFlag(false);
                }
            }
        }

        #region private

        /// <summary>
        /// GetRandomDataNonInteractive - a GetRandomDataDelegate method which does not 
        /// interact with the UI, for use during activations done in the background
        /// </summary>
        /// <param name="bytesRequired"></param>
        /// <returns></returns>
        private static byte[] GetRandomDataNonInteractive(uint bytesRequired)
        {
            // Fills 768 bytes (4 × 192) from the cryptographic random generator and hashes them
            // with SHA-512, giving 64 bytes. A request above 64 throws. Exactly 64 returns the
            // hash itself. Fewer returns the first bytes, for example 32 returns bytes 0 to 31 of
            // the hash.
            byte[] randomData = new byte[4 * 192];
            System.Security.Cryptography.RNGCryptoServiceProvider rng = new System.Security.Cryptography.RNGCryptoServiceProvider();
            rng.GetBytes(randomData);

            System.Security.Cryptography.SHA512Managed hash = new System.Security.Cryptography.SHA512Managed();
            byte[] hashBytes = hash.ComputeHash(randomData);

            if (hashBytes.Length < bytesRequired) {
                throw new ArgumentException(String.Format("Maximum supported argument is {0}", hashBytes.Length));
            }
            else if (hashBytes.Length == bytesRequired)
            {
                // best choice - no copy

                return hashBytes;
            }

            // use copy so that logic is not effected by reference to the managed datatype
            byte[] result = new byte[bytesRequired];
            System.Array.Copy(hashBytes, result, result.Length);
            return result;
        }

        /// <summary>
        /// Shows the entropy collection dialog modally through the application dispatcher and
        /// returns its bytes, or null if the user cancels. Invoke blocks the calling thread until
        /// the dialog closes.
        /// </summary>
        private static byte[] GetRandomDataInteractive(uint bytesRequired)
        {
            byte[] data = null;

            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                CollectEntropyViewModel ceViewModel = new CollectEntropyViewModel();
                CollectEntropyView ceView = new CollectEntropyView(ceViewModel);
                ceView.Owner = Application.Current.MainWindow;

                ceView.ShowDialog();

                if (ceViewModel.Result != MessageBoxResult.Cancel)
                {
                    data = ceViewModel.GetEntropyBytes(bytesRequired);
                }
            }));

            return data;
        }

        #endregion

        /// <summary>
        /// Determines whether the BES settings in the registry are configured.
        /// </summary>
        /// <returns>True if there are configured settings; false if there are none.</returns>
        public static bool IsSettingConfigured()
        {
            // Checks the registry through the registry manager. It takes no PIN, so it does not
            // look at any one device's section.
            return RegistryManager.IsMailSettingConfigured();
        }

        /// <summary>
        /// Only Exchange and Domino have old-location settings, so None returns false.
        /// </summary>
        public static bool CheckOldSetting(MailServerType type)
        {
            if (type == MailServerType.Exchange)
            {
                return RegistryManager.IsOldExchangeSettingPresent();
            }
            else if (type == MailServerType.Domino)
            {
                return RegistryManager.IsOldDominoSettingPresent();
            }
            return false;
        }

        /// <summary>
        /// Gives the old-location server name that EstablishSession uses as its pre-config value
        /// for a registry import. Type None returns null.
        /// </summary>
        public static string GetOldSetting(MailServerType type)
        {
            if (type == MailServerType.Exchange)
            {
                return RegistryManager.GetOldExchangeSetting();
            }
            else if (type == MailServerType.Domino)
            {
                return RegistryManager.GetOldDominoSetting();
            }
            return null;
        }

        /// <summary>
        /// Copies into the target PIN's MailServer key, the same path form as _regPath. Type None
        /// returns false without copying.
        /// </summary>
        public static bool CopyOldSetting(uint targetPin, MailServerType type)
        {
            string regPath = String.Concat(RegistryPaths.GetPinDataPath(targetPin),
                @"\", "MailServer");

            if (type == MailServerType.Exchange)
            {
                return RegistryManager.CopyOldExchangeSetting(regPath);
            }
            else if (type == MailServerType.Domino)
            {
                return RegistryManager.CopyOldDominoSetting(regPath);
            }
            return false;
        }

        /// <summary>
        /// Takes no type, so the same call is made whichever type was copied.
        /// </summary>
        public static void DeleteOldSetting()
        {
            RegistryManager.DeleteOldEnterpriseEmailSetting();
        }

        #region IBesIntegrationSettings Members

        /// <summary>
        /// Gets/sets the type of BES service are we using
        /// </summary>
        public MailServerType Type
        {
            get
            {
                // Any stored string other than "Exchange" or "Domino" reads as None.
                string regValue = _integrationType.GetValue("None");

                switch (regValue)
                {
                    case "Exchange":
                        return MailServerType.Exchange; 
                    case "Domino":
                        return MailServerType.Domino;
                    default:
                        return MailServerType.None;
                }
            }
            set
            {
                // Setting the current type does nothing. Any real change resets LastConnectTime to
                // MinValue (stored as 0), clears Validated and Configured, and flags a session
                // refresh. Nothing is committed here.
                if (value == this.Type)
                {
                    return;
                }

                string settingValue = "None";

                // Any enum value other than Exchange or Domino is stored as "None".
                switch (value)
                {
                    case MailServerType.Exchange:
                        settingValue = "Exchange";
                        break;

                    case MailServerType.Domino:
                        settingValue = "Domino";
                        break;
                }

                _integrationType.SetValue(settingValue);

                LastConnectTime = DateTime.MinValue;
                IsValidated = false;
                IsConfigured = false;
                _configChanged = true;
            }
        }

        /// <summary>
        /// Gets/sets the profile name of mail server session
        /// </summary>
        public string ProfileName
        {
            get
            {
                // Empty when there is no session or the settings are not configured. Otherwise the
                // session supplies the name.
                if (_session == null || !IsConfigured)
                {
                    return String.Empty;
                }
                return _session.GetProfileName();
            }
        }
        /// <summary>
        /// Was the Server connection Validated using the Server Login process
        /// </summary>
        public bool IsValidated
        {
            get
            {
                // The setter only changes the setting's value. A later commit of
                // _settingsValidated or of the section stores it.
                return _settingsValidated.GetValue(false);
            }
            set
            {
                _settingsValidated.SetValue(value);
            }
        }

        /// <summary>
        /// Returns whether we've configured this session already
        /// </summary>
        public bool IsConfigured
        {
            get
            {
                return _settingsConfigured.GetValue(false);
            }
            // Set only inside this class: by a successful ConfigureSettings, by the LoginFailed
            // mapping, and by the reset in the Type setter.
            private set
            {
                _settingsConfigured.SetValue(value);
            }
        }

        /// <summary>
        /// Is this session online (established and connected)?
        /// </summary>
        public bool IsOnline
        {
            get
            {
                // SessionStatus reads Disabled while Type is None, so type None is never online.
                return (SessionStatus == IntegrationSessionStatus.VerifiedConnection);
            }
        }

        /// <summary>
        /// Last time we were able to validate a connection to the mail server.
        /// </summary>
        public DateTime LastConnectTime
        {
            get
            {
                // ToBinary keeps the DateTime kind. The stored 0 reads back as DateTime.MinValue.
                return DateTime.FromBinary(_lastConnectTime.GetValue((long)0));
            }
            set
            {
                _lastConnectTime.SetValue(value.ToBinary());
            }
        }

        /// <summary>
        /// Pin of device using these settings
        /// </summary>
        public uint DevicePin
        {
            get
            {
                // Returns 0 when there is no device.
                if (_device != null)
                {
                    return _device.PIN;
                }
                return 0;
            }
        }

        /// <summary>
        /// Session status (whether comm is active between mail server and device)
        /// </summary>
        public IntegrationSessionStatus SessionStatus
        {
            get
            {
                // Type None hides the stored status. The stored value is kept and shows again once
                // a type is set, because the Type setter does not change it.
                if (this.Type == MailServerType.None)
                {
                    return IntegrationSessionStatus.Disabled;
                }
                return _sessionStatus;
            }
            private set
            {
                _sessionStatus = value;
            }
        }


        /// <summary>
        /// Program the MailServer login UI
        /// </summary>
        /// <param name="hWnd">Window handle to UI</param>
        /// <param name="preConfig">Do we want the MailServer library to do automatically takes place without requiring user input</param>
        /// <param name="preConfigParam">data to be pre-populated on configure UI</param>
        /// <returns></returns>
        public bool ConfigureSettings(IntPtr hWnd, bool preConfig, string preConfigParam)
        {
            // Needs a session. On success it sets Configured and flags a change without
            // committing. If it was called outside EstablishSession, the next EstablishSession
            // then rebuilds the session.
            if (_session == null)
            {
                return false;
            }

            LoginParameters loginParams = new LoginParameters(hWnd, preConfig, preConfigParam);

            bool success = _session.RunConfigurationUI(loginParams);
            if (success)
            {
                this.IsConfigured = true;
                _configChanged = true;
            }

            return success;
        }

        /// <summary>
        /// IsConfigureSettingsAvailable
        /// </summary>
        public bool IsConfigureSettingsAvailable
        {
            get
            {
                // The configuration UI needs only a session object, not a verified connection.
                return (_session != null);
            }
        }

        /// <summary>
        /// Drops the session and sets Type to None, which also resets the other settings. Nothing
        /// is committed here.
        /// </summary>
        public void ResetSettingsAndSessionToNone()
        {
            TerminateSession();
            this.Type = MailServerType.None;
        }

        /// <summary>
        /// Retrieves email settings
        /// </summary>
        /// <remarks>Must be connected to server to have effect</remarks>
        /// <returns></returns>
        public IBesEmailSettings LoadEmailSettings()
        {
            // Needs a session and a verified connection. A policy auto-signature overrides the
            // server's value and is saved to the server. Without one, a null signature gets the
            // default text and is saved. A MailServerException clears the cached configuration and
            // returns null, and a login failure also drops the status to Ready.
            if (_session == null || !IsOnline)
            {
                return null;
            }

            try
            {
                _configuration = _session.GetConfiguration();
                // Reset on each load so the flag reflects only the current policy.
                _configuration.HasAutoSignaturePolicy = false;

                IPolicySet policySet = _policyManager.GetPolicySet();
                if (policySet != null)
                {
                    string signature = policySet.GetValue(PolicyItem.Policy_AutoSignature);
                    if (signature != null)
                    {
                        _configuration.HasAutoSignaturePolicy = true;
                        _configuration.AutoSignature = signature;
                        _configuration.Save();
                        _session.SaveConfiguration(_configuration);
                    }
                }

                // A signature the user set is kept, and an empty one counts as set. Only a null
                // signature is replaced.
                if (!_configuration.HasAutoSignaturePolicy && _configuration.AutoSignature == null)
                {
                    _configuration.AutoSignature = CalneVio.Services.BesIntegration.Resources.Language.DefaultAutoSignature;
                    _configuration.Save();
                    _session.SaveConfiguration(_configuration);
                }
            }
            catch (MailServerException mse)
            {
                _configuration = null;
                LogService.Logger.InfoFormat("{0}: Unable to load email settings - {1}",
                    this, mse.ErrorCode);
                if (mse.ErrorCode == MailServerError.LoginFailedException)
                {
                    SessionStatus = IntegrationSessionStatus.Ready;
                }
            }

            if (_configuration == null)
            {
                return null;
            }

            // SaveEmailSettings later saves the cached _configuration kept here.
            return new BesEmailSettings(_configuration);
        }

        /// <summary>
        /// Saves email settings
        /// </summary>
        /// <remarks>Must be connected to server to have effect</remarks>
        /// <returns></returns>
        public void SaveEmailSettings()
        {
            // Works only after a successful LoadEmailSettings while the session still exists. The
            // policy auto-signature is applied again before saving, so a policy value wins over
            // any edit. A failure clears the cache, so further saves do nothing until the next
            // load.
            if (_configuration != null && _session != null)
            {
                try
                {
                    IPolicySet policySet = _policyManager.GetPolicySet();
                    if (policySet != null)
                    {
                        string signature = policySet.GetValue(PolicyItem.Policy_AutoSignature);
                        if (signature != null)
                        {
                            _configuration.HasAutoSignaturePolicy = true;
                            _configuration.AutoSignature = signature;
                            _configuration.Save();
                        }
                    }
                    _session.SaveConfiguration(_configuration);
                }
                catch (MailServerException mse)
                {
                    _configuration = null;
                    LogService.Logger.InfoFormat("{0}: Unable to save email settings - {1}",
                        this, mse.ErrorCode);
                    if (mse.ErrorCode == MailServerError.LoginFailedException)
                    {
                        SessionStatus = IntegrationSessionStatus.Ready;
                    }
                }
            }
        }

        /// <summary>
        /// Entry point for background activation. It builds the parameters from the caller's values
        /// and casts radioType to RadioType, which throws InvalidCastException for an object of
        /// another type. It uses the non-interactive random data generator and returns null when
        /// there is no session.
        /// </summary>
        public IActivationData BeginActivation(uint pin, object radioType, byte[] capabilityData, bool includeCical)
        {
            ActivationParameters actParams =
                        new ActivationParameters(pin, (RadioType)radioType);
            actParams.CapabilityData = capabilityData;
            actParams.IncludeCICAL = includeCical;
            actParams.RandomDataProvider = new GetRandomDataDelegate(GetRandomDataNonInteractive);

            return BeginActivationInternal(actParams);
        }

        public void CompleteActivation(IActivationData activationData, bool serviceInjectionSucceeded)
        {
            // Follows the same validation and server completion rules as the injection path.
            CompleteActivationInternal(activationData, serviceInjectionSucceeded);
        }

        public void Dispose()
        {
            // Disposal only ends the session. No settings are committed.
            TerminateSession();
        }

        public bool LoadOperationContextString(DeviceClientOperationContextString id, ref string v)
        {
            // No operation context strings are supplied. The ref argument is left as it is, and
            // the result is false.
            return false;
        }

        public string Name
        {
            // Fixed name reported to the device layer for this client, alongside the fixed
            // "Activation" status below.
            get { return "BES Integration"; }
        }

        string Device.IDeviceClient.Status
        {
            get { return "Activation"; }
        }

        #endregion
    }
}
