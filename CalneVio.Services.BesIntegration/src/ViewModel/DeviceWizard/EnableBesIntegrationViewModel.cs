using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using CalneVio.Common;
using CalneVio.Common.View;
using CalneVio.Common.ViewModel;
using CalneVio.Services.BesIntegration.Model;
using CalneVio.Services.BesIntegration.Resources;
using CalneVio.Services.Device;
using CalneVio.Services.Interfaces;
using CalneVio.Services.Interfaces.BesIntegration;
using CalneVio.Services.Logging;
using System.Collections.Generic;

namespace CalneVio.Services.BesIntegration.ViewModel.DeviceWizard
{
    /// <summary>
    /// First integration page. It decides whether integration is possible and may auto-forward for
    /// a pre-configured mail type or a switch flow.
    /// </summary>
    internal class EnableBesIntegrationViewModel : NavigationViewModel
    {
        #region Private fields
        private BesIntegrationWizardData _context;
        private bool _preConfig = false;
        private INewDeviceWizardContext _newWizardContext;

        /// <summary>
        /// An IList of BES integration types supported by the device. If the list is empty
        /// BES integration is not supported for this device.
        /// </summary>
        IList<MailServerType> _integrationTypes;
        #endregion

        #region Construction

        public EnableBesIntegrationViewModel(WizardWindow wizardWindow)
            : base(wizardWindow)
        {
            LogService.Logger.Debug("Creating EnableBesIntegrationViewModel");

            // Setup the page's controls from the target device
            Title = Language.EnableBesIntegrationTitle;
            CreateCommands();

            // Update the Wizard controls
            IsValid = false;
            ForwardingAction = "SkipIntegration";

            _context = BesIntegrationWizardData.GetContext(WizardWindow);

            // to set current setting in decouple settings page.
            _context.Settings = _context.Manager.GetIntegrationSettings(_context.TargetDevice,false);
            _newWizardContext = wizardWindow.Context as INewDeviceWizardContext;

            // disable Cancel button if this is pre config.
            if (_newWizardContext != null && _newWizardContext.BESIntegrationPreConfig != (int)BesIntegrationPreConfig.None)
            {
                _preConfig = true;
                CanCancel = false;
            }

            // The device is checked only when the wizard context is INewDeviceWizardContext
            // with an IDevice.
            var device = _newWizardContext != null ? _newWizardContext.NewDevice as IDevice : null;
            // Without activation support IsValid stays false, so the wizard follows
            // ForwardingAction "SkipIntegration".
            if(device != null && !device.Capabilities.ServiceActivationSupported)
            {
                LogService.Logger.Debug("Activation service not supported by device; skipping BES integration");
                return;
            }

            _integrationTypes = _context.Manager.GetAvailableBesIntegrationTypes(_preConfig);
            if(_integrationTypes == null || _integrationTypes.Count == 0)
            {
                LogService.Logger.Debug("No viable integration types available; skipping BES integration");
                return;
            }

            // Reached only when the device supports activation and at least one mail type is
            // available.
            IsValid = true;
        }

        #endregion

        #region Public methods

        public override bool PreNavigate()
        {
            // Checks made in the constructor already failed, so the page keeps its skip
            // forwarding.
            if (!IsValid)
            {
                return IsValid;
            }

            if (_context.IsNewDeviceWizardFlow)
            {
                if ((_context.TargetDevice != null) && !(_context.TargetDevice.Capabilities.ServiceActivationSupported == true))
                {
                    LogService.Logger.Debug("Prenavigate: ServiceActivationSupported is no, skip the integration.");
                    IsValid = false;
                    ForwardingAction = "SkipIntegration";
                }
                else if (_integrationTypes == null || _integrationTypes.Count == 0)
                {
                    LogService.Logger.Debug("Prenavigate: no viable integration types available; skipping BES integration");
                    IsValid = false;
                    ForwardingAction = "SkipIntegration";
                }
                else if (_newWizardContext != null && _newWizardContext.BESIntegrationPreConfig != (int)BesIntegrationPreConfig.None)
                {
                    // The log text chooses by comparing with 0; the branches below compare with
                    // the enum values.
                    LogService.Logger.InfoFormat("Pre configure BESIntergration for {0} ({1}).", _newWizardContext.BESIntegrationPreConfig == 0 ? "Exchange" : "Domino", _newWizardContext.BESIntegrationPreConfig);

                    // Pre-configuration takes precedence, so stored old settings are deleted
                    // before a session is set up.
                    BesIntegrationSettings.DeleteOldSetting();
                    if (_context.Manager != null)
                    {
                        MailServerType mailServerType = MailServerType.None;
                        if (_newWizardContext.BESIntegrationPreConfig == (int)BesIntegrationPreConfig.Exchange)
                        {
                            if(_integrationTypes.Contains(MailServerType.Exchange))
                            {
                                LogService.Logger.Debug("Prenavigate: preconfig's mail system is available.");                              
                                mailServerType = MailServerType.Exchange;
                            }
                        }
                        else if (_newWizardContext.BESIntegrationPreConfig == (int)BesIntegrationPreConfig.Domino)
                        {
                            if (_integrationTypes.Contains(MailServerType.Domino))
                            {
                                LogService.Logger.Debug("Prenavigate: preconfig's mail system is available.");                              
                                mailServerType = MailServerType.Domino;
                            }
                        }
                        // The pre-configured type is not among the available types, so integration
                        // is skipped.
                        if (mailServerType != MailServerType.None)
                        {
                            _context.Settings.Type = mailServerType;

                            // ServiceManagement:CookieProvider
                            if (_context.Settings.EstablishSession(
                                        new WindowInteropHelper(WizardWindow).Handle,false, true, SettingsSource.From_Preconfiguration ))
                            {
                                switch (_context.Settings.SessionStatus)
                                {
                                    case IntegrationSessionStatus.AbleToActivate:
                                        // 101210.SA.221 Fix a bug to activate device when pre-config BIS.
                                        LogService.Logger.Debug("Prenavigate: Activate device.");
                                        // Each outcome sets IsValid false so this page is never
                                        // shown and the wizard jumps straight to ForwardingAction.
                                        IsValid = false;
                                        ForwardingAction = "Activate";
                                        break;
                                    case IntegrationSessionStatus.DeviceConflict:
                                        LogService.Logger.Debug("Prenavigate: Device conflict.");
                                        IsValid = false;
                                        ForwardingAction = "DeviceConflict";
                                        break;
                                    case IntegrationSessionStatus.Offline:
                                        LogService.Logger.Debug("Prenavigate: Email system is offline.");
                                        IsValid = false;
                                        ForwardingAction = "SkipIntegration";
                                        break;
                                    default:
                                        LogService.Logger.Debug("Prenavigate: IntegrationError.");
                                        IsValid = false;
                                        ForwardingAction = "IntegrationError";
                                        break;
                                }
                            }
                            else
                            {
                                LogService.Logger.Debug("Prenavigate: user cancels it.");
                                // User clicks OK or cancel
                                IsValid = false;
                                _context.Settings.ResetSettingsAndSessionToNone();
                                // 101222.SA.305 The Settings page is the confirmation of the BESIntegration
                                // page.
                                ForwardingAction = "SkipIntegration";
                            }
                        }
                        else
                        {
                            // no supported integration
                            IsValid = false;
                            ForwardingAction = "SkipIntegration";
                        }

                    }
                    else
                    {
                        LogService.Logger.Debug("Prenavigate: no IBESIntegrationManager, skip the integration.");
                        IsValid = false;
                        ForwardingAction = "SkipIntegration";
                    }
                }
                else
                {
                    // A normal new-device flow shows this page for the user to choose.
                    IsValid = true;
                }
            }
            else
            {
                // manage device wizard flow passes through this page only if in switch device flow, so skip to injection
                LogService.Logger.Debug("Prenavigate: in device switch flow; skipping to activation phase");
                // Outside the new-device flow this page is bypassed straight to activation.
                IsValid = false;
                ForwardingAction = "Activate";
            }
            return IsValid;
        }

        #endregion

        #region Command properties
        public ICommand EnableIntegrationCommand { get; private set; }
        public ICommand SkipIntegrationCommand { get; private set; }
        #endregion

        #region Helpers

        private void CreateCommands()
        {
            EnableIntegrationCommand = new CommandBase(
                obj =>
                {
                    // assume that we have at least one integration type
                    string action = "Next";

                    // Guards against the command running when no types are available.
                    if(_integrationTypes == null || _integrationTypes.Count == 0)
                    {
                        action = "SkipIntegration";
                    }
                    else
                    {
                        // 101218.SA.265 If there is a configured existence BIS, do not import the setting from
                        // sdconfig.ini
                        bool isExchageconfigered = false;
                        bool isDominoconfigered = false;

                        // this mean very likely there is an configured BIS in device, which 
                        // is supposed that we are not in determination 
                        if (BesIntegrationSettings.IsSettingConfigured())
                        {
                            // 101216.SA.210 delete the old settings.
                            // If there is configured BIS setting, we make sure the settings from sdconfig.ini 
                            // is imported once only. And sdconfig.ini should be deleted if device's BIS is 
                            // determined.
                            BesIntegrationSettings.DeleteOldSetting();    
                            // deteted it here instead of notification handler, so the message box will not popup 
                        }
                        else
                        {   
                            // check whether we can import old setting for Exchange or Domino.
                            if (_integrationTypes.Contains(MailServerType.Exchange) && BesIntegrationSettings.CheckOldSetting(MailServerType.Exchange))
                                isExchageconfigered = true;

                            if (_integrationTypes.Contains(MailServerType.Domino) && BesIntegrationSettings.CheckOldSetting(MailServerType.Domino))
                                isDominoconfigered = true;
                        }

                        // Importable old settings win over establishing a session directly.
                        if (isExchageconfigered || isDominoconfigered)
                        {
                            action = "GotoMigration";
                        }                        
                        else if(_integrationTypes.Count == 1)
                        {
                            // only one integration type supported by this device; try to establish a session
                            var settings = _context.Settings;

                            // You must have the device connected to activate. But, we will always need to be able
                            // to take the device offline at activate time so we turn off the device switch exception with 
                            // the "ConfirmDeviceSwitch" method. The settings object is effectively readonly at 
                            // this point so
                            settings.Type = MailServerType.None;   // force new settings instance

                            // ServiceManagement:Decouple Settings retrieval and pre-activate
                            settings.Type = _integrationTypes[0];

                            // ServiceManagement:CookieProvider
                            if (settings.EstablishSession(new WindowInteropHelper(WizardWindow).Handle, false, true))
                            {
                                switch (settings.SessionStatus)
                                {
                                    case IntegrationSessionStatus.AbleToActivate: 
                                        action = "Activate";
                                        break;
                                    case IntegrationSessionStatus.DeviceConflict:
                                        action = "DeviceConflict";
                                        break;
                                    default:
                                        action = "IntegrationError";
                                        break;
                                }
                            }
                            else
                            {
                                _context.Settings.ResetSettingsAndSessionToNone();
                                // A declined session leaves the user on this page with no
                                // navigation.
                                return;
                            }
                        }
                    }
                    WizardWindow.NavigateToAction(action);
                });

            SkipIntegrationCommand = new CommandBase(
                obj =>
                {
                    _context.Settings.ResetSettingsAndSessionToNone();
                    WizardWindow.NavigateToAction("SkipIntegration");
                }
            );
        }
        #endregion
    }
}
