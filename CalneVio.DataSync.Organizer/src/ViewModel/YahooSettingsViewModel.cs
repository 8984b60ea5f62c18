/*
 * Account settings page for a Yahoo-backed category. The user name and password bind straight to
 * the translator's settings data, which Initialize fetches from the configuration being edited.
 * Until that data is found, the properties read as empty strings and ignore writes. Apply marks
 * the password to be saved and saves the settings; Cancel does nothing.
 */
using CalneVio.Common;
using CalneVio.DataSync.PiSynchFacade;

namespace CalneVio.DataSync.Organizer.ViewModel
{
    /// <summary>Account settings page for Yahoo (as the Google page): Apply stores the password.</summary>
    internal class YahooSettingsViewModel : TranslatorSettingViewModel
    {
        private YahooSettingsData _settingsData;

        /// <summary>
        /// Reads and writes go through VerifyInitialized, so before Initialize they neither touch
        /// _settingsData nor raise PropertyChanged.
        /// </summary>
        public string Password
        {
            get { return VerifyInitialized() ? _settingsData.Password : string.Empty; }
            set
            {
                if (VerifyInitialized())
                {
                    _settingsData.Password = value;
                    OnPropertyChanged("Password");
                }
            }
        }

        public string UserName
        {
            get { return VerifyInitialized() ? _settingsData.UserName : string.Empty; }
            set
            {
                if (VerifyInitialized())
                {
                    _settingsData.UserName = value;
                    OnPropertyChanged("UserName");
                }
            }
        }

        internal YahooSettingsViewModel(Endpoint endpoint, PiCategory category)
        {
            _endpoint = endpoint;
            _component = category;
            // The page starts valid and without translator interaction; its settings arrive later,
            // through Initialize.
            IsValid = true;
            IsTranslatorInteraction = false;
        }

        public override void Initialize(IAdvancedSynchConfiguration configBase)
        {
            base.Initialize(configBase);

            // The configuration must belong to the category and endpoint this page was built for;
            // otherwise Initialize throws, after the base initialization has already run.
            if (_component != configBase.Component ||
                _endpoint != configBase.TargetEndpoint)
            {
                throw new System.InvalidOperationException("Wrong config/endpoint being associated with SettingViewModel");
            }

            _settingsData = configBase.GetTranslatorSettingsData() as YahooSettingsData;
            // A settings object of another type also gives null here and leaves the page
            // uninitialized.
            IsInitialized = (null != _settingsData);

            ApplyCommand = new CommandBase(arg =>
            {
                _settingsData.SavePassword = true;
                _settingsData.SaveYahoo();
            });
            CancelCommand = new CommandBase(arg => { });
        }
    }
}
