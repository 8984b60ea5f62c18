using System;
using System.Collections.Generic;
using System.ComponentModel;

using CalneVio.BackupRestore.ViewModel;
using CalneVio.Services.Configuration;

namespace CalneVio.BackupRestore.Model
{
    /// <summary>
    /// Backup configuration - setting selected categories.
    /// </summary>
    public class BackupSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// The set starts out null and then acts as an in-memory cache. SetSelectedCategories
        /// resets it to null again.
        /// </summary>
        private readonly ConfigurationService _configurationService;
        private readonly ConfigurationSetting _settingBackupType;
        private readonly ConfigurationSetting _settingCategories;
        private readonly ConfigurationSetting _settingIncludeBinary;
        private HashSet<string> _selectedCategoriesSet;

        public bool IncludeBinary
        {
            // Returns false when nothing has been saved yet. The setter writes the configuration
            // to storage straight away and only then raises the change notification.
            get { return _settingIncludeBinary.GetValue(false); }
            set
            {
                _settingIncludeBinary.SetValue(value);
                _configurationService.SaveConfiguration();
                OnPropertyChanged("IncludeBinary");
            }
        }

        public BackupRestoreType BackupType
        {
            // Stored as an int, with 0 as the default, and cast to the enum here. Any int that was
            // saved comes back as is, even one the enum does not name.
            get { return (BackupRestoreType)_settingBackupType.GetValue(0); }
            set
            {
                _settingBackupType.SetValue((int)value);
                _configurationService.SaveConfiguration();
                OnPropertyChanged("BackupType");
            }
        }

        /// <summary>
        /// Ctor - initializes a new backup settings object.
        /// </summary>
        /// <param name="configurationService"></param>
        /// <param name="section"></param>
        public BackupSettings(ConfigurationService configurationService, ConfigurationSection section)
        {
            ConfigurationManager cm = configurationService.ConfigurationManager;
            _configurationService = configurationService;

            // load user-specific configuration
            _settingCategories = cm.LoadOrCreateConfigurationSetting(section, "Categories", string.Empty);
            _settingIncludeBinary = cm.LoadOrCreateConfigurationSetting(section, "IncludeBinary", false);
            // The backup type is stored under the key "Customize". If the key is renamed, values
            // that users already saved will no longer be found.
            _settingBackupType = cm.LoadOrCreateConfigurationSetting(section, "Customize", 0);
        }

        /// <summary>
        /// Sets selected categories based on the configuration settings.
        /// </summary>
        /// <returns></returns>
        public HashSet<string> GetSelectedCategoriesSet()
        {
            // When a set is already cached it is returned as is, so callers share that instance.
            if (_selectedCategoriesSet != null)
            {
                // already created in-memory cached copy
                return _selectedCategoriesSet;
            }

            // load it from the configuration
            HashSet<string> hash = new HashSet<string>();
            // The stored form is a list joined with ';'. For example "A;B" gives {"A","B"}, and
            // "A;;A" gives {"A",""} because duplicates collapse and empty entries are kept.
            string value = _settingCategories.GetValue<string>();
            if (!string.IsNullOrEmpty(value))
            {
                string[] values = value.Split(';');
                foreach (string t in values)
                {
                    hash.Add(t);
                }
            }
            else
            {
                // A null or empty stored value means this default selection of four categories.
                hash.Add(BackupCategoryInfo.AppData);
                hash.Add(BackupCategoryInfo.Settings);
                hash.Add(BackupCategoryInfo.EAppData);
                hash.Add(BackupCategoryInfo.ESettings);
            }
            return hash;
        }

        /// <summary>
        /// Sets selected categories through UI controller.
        /// </summary>
        /// <param name="categories"></param>
        public void SetSelectedCategories(List<string> categories)
        {
            // clear in-memory cached copy
            _selectedCategoriesSet = null;

            // re-save categories
            _settingCategories.SetValue(string.Join(";", categories));
        }
        #region UI Protocol Members

        /// <summary>
        /// Notifies the outside world of property changes and on occurance.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notify the outside world of a certain property changed.
        /// </summary>
        /// <param name="property"></param>
        private void OnPropertyChanged(string property)
        {
            // The event is null while there are no subscribers.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        /// <summary>
        /// The binding does not accept the expression of "<head><name><bool> and ..." as the argument to the binding converter;
        /// therefore, this wrapper function is a hack this limitation .
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        internal bool IsCategorySelected(string name)
        {
            return GetSelectedCategoriesSet().Contains(name);
        }

        /// <summary>
        /// The binding does not accept the expression of "<head><name><bool> and ..." as the argument to the binding converter;
        /// therefore, this wrapper function is a hack this limitation .
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        internal bool IsSubCategorySelected(string name)
        {
            // This is the same lookup as IsCategorySelected, because categories and subcategories
            // share one set.
            return GetSelectedCategoriesSet().Contains(name);
        }

        #endregion
    }
}
