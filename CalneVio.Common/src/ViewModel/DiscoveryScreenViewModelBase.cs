/*
 * Base view model for a feature's discovery screen whose visibility is stored as a per-user
 * boolean setting. The constructor pulls the configuration services and the main window view model
 * from the Unity container and opens or creates the named section in the user configuration.
 * Initialize then loads the setting and calls the virtual hook for extra content. Initialize must
 * run before ShowDiscoveryScreen is assigned, because its setter writes through
 * ConfigurationSetting, which only InitializeShowDiscoveryScreen assigns. The session methods
 * change the visible state in memory without touching the stored setting.
 */
using System.Windows.Input;
using Microsoft.Practices.Unity;
using CalneVio.Common.Controllers;
using CalneVio.Services.Configuration;

namespace CalneVio.Common.ViewModel
{
    public abstract class DiscoveryScreenViewModelBase : ApplicationContentViewModel
    {
        private bool _showDiscoveryScreen;
        private bool _isDoNotShowAgainDisabled;
        private bool _isWaitingForFeature;
        private string _featureHeader;
        private string _featureDescription;
        private string _featureHeaderImageUri;
        private object _additionalContent;

        protected DiscoveryScreenViewModelBase(IUnityContainer unityContainer, FeatureViewModelBase featureViewModel,
            string configurationSectionName, string settingName)
        {
            this.UnityContainer = unityContainer;
            this.ConfigurationManager = unityContainer.Resolve<ConfigurationManager>();
            this.ConfigurationService = unityContainer.Resolve<ConfigurationService>();
            this.MainWindowViewModel = unityContainer.Resolve<MainWindowViewModel>();
            this.FeatureViewModel = featureViewModel;
            this.SettingName = settingName;
            this.ConfigurationSection = this.ConfigurationManager.LoadOrCreateConfigurationSection(
                this.ConfigurationManager.UserConfiguration, configurationSectionName);

            // Starts true, and this class never changes it afterwards.
            _isDoNotShowAgainDisabled = true;
        }

        public bool ShowDiscoveryScreen
        {
            get
            {
                return _showDiscoveryScreen;
            }

            set
            {
                // Each assignment is persisted at once: the value goes to the setting, the
                // configuration manager commits and the service saves, all before bindings are
                // notified.
                _showDiscoveryScreen = value;
                this.SetShowDiscoveryScreen(_showDiscoveryScreen);
                this.OnPropertyChanged("ShowDiscoveryScreen");
            }
        }

        public bool IsDoNotShowAgainDisabled
        {
            get
            {
                return _isDoNotShowAgainDisabled;
            }
            set 
            { 
                _isDoNotShowAgainDisabled = value;
                OnPropertyChanged("IsDoNotShowAgainDisabled");
            }
        }

        public bool IsWaitingForFeature
        {
            get
            {
                return _isWaitingForFeature;
            }
            set
            {
                this._isWaitingForFeature = value;
                this.OnPropertyChanged("IsWaitingForFeature");
            }
        }

        public string FeatureHeader
        {
            get
            {
                return _featureHeader;
            }
            set
            {
                _featureHeader = value;
                this.OnPropertyChanged("FeatureHeader");
            }
        }

        public string FeatureDescription
        {
            get
            {
                return _featureDescription;
            }
            set
            {
                _featureDescription = value;
                this.OnPropertyChanged("FeatureDescription");
            }
        }

        public string FeatureHeaderImageUri
        {
            get
            {
                return _featureHeaderImageUri;
            }
            set
            {
                // Strings compare by value here, so assigning the same URI again raises no change
                // notification.
                if (_featureHeaderImageUri != value)
                {
                    _featureHeaderImageUri = value;
                    OnPropertyChanged("FeatureHeaderImageUri");
                }
            }
        }

        public object AdditionalContent
        {
            get
            {
                return _additionalContent;
            }
            set
            {
                // Objects compare by reference here, so only a different instance raises a
                // notification.
                if (_additionalContent != value)
                {
                    _additionalContent = value;
                    OnPropertyChanged("AdditionalContent");
                }
            }
        }

        /// <summary>
        /// Loads the stored visibility first and then lets subclasses build their extra content, so
        /// InitializeAdditionalContent can already read ShowDiscoveryScreen.
        /// </summary>
        public void Initialize()
        {
            this.InitializeShowDiscoveryScreen();
            this.InitializeAdditionalContent();
        }

        protected virtual void InitializeAdditionalContent()
        {
        }

        protected virtual void InitializeShowDiscoveryScreen()
        {
            // Creates the setting with true if it is absent, so a new user sees the screen.
            // Assigning through the property below also writes the loaded value straight back and
            // saves it.
            this.ConfigurationSetting = this.ConfigurationManager.LoadOrCreateConfigurationSetting<bool>(
                this.ConfigurationSection, this.SettingName, true);
            bool showDiscoveryScreen = ConfigurationSetting.GetValue<bool>(true);
            this.ShowDiscoveryScreen = showDiscoveryScreen;
        }

        protected virtual void SetShowDiscoveryScreen(bool showDiscoveryScreen)
        {
            // Writes, commits and saves in that order on every assignment, including the one made
            // during initialization.
            this.ConfigurationSetting.SetValue<bool>(showDiscoveryScreen);
            this.ConfigurationManager.Commit();
            this.ConfigurationService.SaveConfiguration();
        }

        protected IUnityContainer UnityContainer { get; private set; }

        protected ConfigurationManager ConfigurationManager { get; private set; }

        protected ConfigurationService ConfigurationService { get; private set; }

        protected ConfigurationSection ConfigurationSection { get; private set; }

        /// <summary>
        /// Null until InitializeShowDiscoveryScreen runs; subclasses may replace it, and the
        /// ShowDiscoveryScreen setter writes to whichever setting it holds.
        /// </summary>
        protected ConfigurationSetting ConfigurationSetting { get; set; }

        protected string SettingName { get; private set; }

        public MainWindowViewModel MainWindowViewModel { get; private set; }

        public FeatureViewModelBase FeatureViewModel { get; private set; }

        public DiscoveryScreenController Controller { get; protected set; }

        public ICommand ShowFeatureCommand { get; set; }

        /// <summary>
        /// Writes only the backing field, so the stored setting keeps its value and bindings are
        /// not told of the change.
        /// </summary>
        public void SuppressDiscoveryScreenForCurrentSession()
        {
            _showDiscoveryScreen = false;
        }

        /// <summary>
        /// Forces true for this session; like the suppress method, it bypasses persistence and
        /// notification.
        /// </summary>
        public void ForceDiscoveryScreenForCurrentSession()
        {
            _showDiscoveryScreen = true;
        }
    }
}
