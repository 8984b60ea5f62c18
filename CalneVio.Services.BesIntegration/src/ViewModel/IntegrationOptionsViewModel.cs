using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using Microsoft.Practices.Unity;
using CalneVio.Common;
using CalneVio.Common.ViewModel;
using CalneVio.Services.BesIntegration.Model;
using CalneVio.Services.Interfaces.BesIntegration;

namespace CalneVio.Services.BesIntegration.ViewModel
{
    /// <summary>
    /// The device options page (OptionsPageTitle) of the current device: its mail system, the mail profile in use
    /// and the session status. The type is a setting of the configuration manager, kept or dropped with the options
    /// window's commit or rollback; changing the profile runs the mail library's configuration and logs in again.
    /// </summary>
    internal class IntegrationOptionsViewModel : ViewModelBase
    {
        private readonly BesIntegrationSettings _settings;

        public IntegrationOptionsViewModel(BesIntegrationManager manager, IUnityContainer container)
        {
            _settings = (BesIntegrationSettings)manager.GetIntegrationSettings();
            IntegrationTypes = new List<MailServerType> { MailServerType.None };
            IntegrationTypes.AddRange(manager.GetAvailableBesIntegrationTypes(false));
            ChangeProfileCommand = new CommandBase(obj => ChangeProfile(), obj => IntegrationType != MailServerType.None);
        }

        public List<MailServerType> IntegrationTypes { get; private set; }

        public MailServerType IntegrationType
        {
            get { return _settings.Type; }
            set
            {
                _settings.Type = value;
                OnPropertyChanged("IntegrationType");
                OnPropertyChanged("SessionStatus");
            }
        }

        public string ProfileName
        {
            get { return _settings.ProfileName; }
        }

        public IntegrationSessionStatus SessionStatus
        {
            get { return _settings.SessionStatus; }
        }

        public ICommand ChangeProfileCommand { get; private set; }

        private void ChangeProfile()
        {
            IntPtr hWnd = new WindowInteropHelper(Application.Current.MainWindow).Handle;
            if (_settings.IsConfigureSettingsAvailable)
            {
                _settings.ConfigureSettings(hWnd, false, null);
            }
            _settings.EstablishSession(hWnd, true, true);
            OnPropertyChanged("ProfileName");
            OnPropertyChanged("SessionStatus");
        }
    }
}
