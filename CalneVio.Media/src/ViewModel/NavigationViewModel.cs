using Torrora.Media.Source;

using CalneVio.Common;
using CalneVio.Common.ViewModel;

using CalneVio.Media.Controllers;
using CalneVio.Media.View;

namespace CalneVio.Media.ViewModel
{
    /// <summary>
    /// Wraps a ContentNavigationViewModel for the source tree and owns the NavigationView that
    /// displays it; the view is created with this instance.
    /// </summary>
    public class NavigationViewModel : ViewModelBase
    {
        private ContentNavigationViewModel _navigationContent;
        public ContentNavigationViewModel NavigationContent
        {
            get { return _navigationContent; }
            set 
            { 
                _navigationContent = value;
                OnPropertyChanged("NavigationContent");
            }
        }

        private object _settingConent;
        public object SettingContent
        {
            get { return _settingConent; }
            set
            {
                _settingConent = value;
                OnPropertyChanged("SettingContent");
            }
        }

        /// <summary>
        /// Default constructor: NavigationViewModel
        /// </summary>
        public NavigationViewModel()
        {
            //Create a new navigation content ready for loading source tree.
            NavigationContent = new ContentNavigationViewModel();

            //Set the content for the DisplayPresenter for browsing media content
            ViewSource = new NavigationView(this);

            // Assigned through the field, so no SettingContent change notification is raised
            // during construction.
            _settingConent = null;
        }
    }
}
