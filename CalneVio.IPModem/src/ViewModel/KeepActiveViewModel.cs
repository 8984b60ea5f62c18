using CalneVio.Common.ViewModel;
using CalneVio.Services.Configuration;
using Microsoft.Practices.Unity;

namespace CalneVio.IPModem.ViewModel
{
    /// <summary>
    /// The "Keep connection active" choice: a kept-active connection stays up when the program exits. It is one of the
    /// user's IP modem settings, so the connection dialog's OK saves it and its cancel takes it back.
    /// </summary>
    public class KeepActiveViewModel : ViewModelBase
    {
        private readonly ConfigurationSetting _keepActiveSetting;

        public KeepActiveViewModel(IUnityContainer unityContainer)
        {
            ConfigurationManager configurationManager = unityContainer.Resolve<ConfigurationManager>();
            ConfigurationSection section = configurationManager.LoadOrCreateConfigurationSection(configurationManager.UserConfiguration, "IPModem");
            _keepActiveSetting = configurationManager.LoadOrCreateConfigurationSetting<bool>(section, "KeepActive", false);
        }

        public bool KeepActive
        {
            get { return _keepActiveSetting.GetValue<bool>(false); }
            set
            {
                _keepActiveSetting.SetValue<bool>(value);
                OnPropertyChanged("KeepActive");
            }
        }
    }
}
