/*
 * Represents one music category entry in a menu: whether it is checked, whether its category is
 * supported, the command it runs and a column width. The width is stored in user-level
 * configuration under a setting name built from the category. It is read once in the constructor
 * and written back each time a new non-empty width is assigned. Unsupported categories get no
 * setting name and keep a null width.
 */
using System.Windows.Input;
using Torrora.Application.Utilities.Configuration;
using CalneVio.Common;
using CalneVio.Common.Configuration;
using CalneVio.Common.ViewModel;
using CalneVio.Media.Model;
using CalneVio.Services.Configuration;
using Torrora.Media;

namespace CalneVio.Media.ViewModel.Music
{
    /// <summary>
    /// ViewModel for one music category menuItem.
    /// </summary>
    public class MusicCategoryMenuItemViewModel : ViewModelBase
    {
        private bool _isChecked;
        private bool _isSupported;
        private ICommand _command;
        private string _columnWidth;

        public MusicCategoryMenuItemViewModel(CollectionType collectionType)
        {
            MusicType = collectionType;
            IsSupported = collectionType != CollectionType.NotSupported;

            // Only supported categories load a width; for NotSupported, WidthSettingName and
            // _columnWidth stay null.
            if (IsSupported)
            {
                // The key is the category's enum name followed by the shared suffix, so each
                // category keeps its own width.
                WidthSettingName = $"{MusicType}{MediaConfiguration.MusicCategoryWidth}";
                // "125*" is returned when the user has no stored value.
                _columnWidth = SimpleConfiguration.GetSetting(MediaSyncApplication.Resolver, MediaConfiguration.MediaSection,
                                                              ConfigurationLevel.User, WidthSettingName, "125*");
            }
        }

        /// <summary>
        /// Is the item checked?
        /// </summary>
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                if(_isChecked != value)
                {
                    _isChecked = value;
                    OnPropertyChanged("IsChecked");
                }
            }
        }

        /// <summary>
        /// Is radio button on the menu item supported?
        /// </summary>
        public bool IsSupported
        {
            get { return _isSupported; }
            set
            {
                if(_isSupported != value)
                {
                    _isSupported = value;
                    OnPropertyChanged("IsSupported");
                }
            }
        }

        /// <summary>
        /// Action to be performed when clicked
        /// </summary>
        public ICommand Command
        {
            get { return _command; }
            set
            {
                // Compares by reference, so only a different command instance raises a
                // notification.
                if(!ReferenceEquals(_command, value))
                {
                    _command = value;
                    OnPropertyChanged("Command");
                }
            }
        }

        public string ColumnWidth
        {
            get { return _columnWidth; }
            set
            {
                // Null or empty values are ignored, so they never replace the stored width. Each
                // accepted change is committed to configuration immediately after notification.
                if((_columnWidth != value) && !string.IsNullOrEmpty(value))
                {
                    _columnWidth = value;
                    OnPropertyChanged("ColumnWidth");
                    SimpleConfiguration.CommitSetting(MediaSyncApplication.Resolver, MediaConfiguration.MediaSection,
                                                      ConfigurationLevel.User, WidthSettingName, _columnWidth);
                }
            }
        }

        public CollectionType MusicType { get; private set; }

        private string WidthSettingName { get; set; }
    }
}
