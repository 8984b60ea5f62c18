/*
 * Bindable state for the top-left content area: an image, a page title, a device name and two
 * navigation content slots. Each setter stores its value and raises PropertyChanged
 * unconditionally. The constructor creates a TopLeftContentView given this instance and assigns it
 * as ViewSource.
 */
using System;
using CalneVio.Common.ViewModel;
using CalneVio.Media.View;

namespace CalneVio.Media.ViewModel
{
    public class TopLeftContentViewModel : ViewModelBase
    {
        private string _deviceName;
        private object _navigationContent;
        private object _mainNavigationContent;
        private string _pageTitle;
        private Uri _imageSource;

        public TopLeftContentViewModel()
        {
            // The view exists before any property is set, and every backing field starts out null.
            ViewSource = new TopLeftContentView(this);
        }

        public Uri ImageSource
        {
            get
            {
                return _imageSource;
            }

            set
            {
                _imageSource = value;
                OnPropertyChanged("ImageSource");
            }
        }

        public string PageTitle
        {
            get
            {
                return _pageTitle;
            }

            set
            {
                _pageTitle = value;
                OnPropertyChanged("PageTitle");
            }
        }

        public string DeviceName
        {
            get
            {
                return _deviceName;
            }

            set
            {
                _deviceName = value;
                OnPropertyChanged("DeviceName");
            }
        }

        /// <summary>
        /// Typed as object, so any content the view can present may be assigned. The same applies
        /// to MainNavigationContent.
        /// </summary>
        public object NavigationContent
        {
            get
            {
                return _navigationContent;
            }

            set
            {
                _navigationContent = value;
                OnPropertyChanged("NavigationContent");
            }
        }

        public object MainNavigationContent
        {
            get { return _mainNavigationContent; }

            set
            {
                _mainNavigationContent = value;
                OnPropertyChanged("MainNavigationContent");
            }
        }
    }
}
