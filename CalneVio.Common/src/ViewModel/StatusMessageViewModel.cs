/*
 * Holds the text and display options for a status message panel: a title, message, help link text
 * and help type, plus flags for a progress bar, a connect-device image, a centred heading style
 * and the help link. Every setter stores its value and raises a change notification, even when the
 * value is unchanged.
 */
using CalneVio.Common.Commands;

namespace CalneVio.Common.ViewModel
{
    public class StatusMessageViewModel : ViewModelBase
    {
        private string _title;
        private string _message;
        private string _helpLinkText;
        /// <summary>
        /// Starts at the enum's default value until a caller assigns one.
        /// </summary>
        private HelpType _helpType;

        /// <summary>
        /// All four flags start false, so each option is off until set.
        /// </summary>
        private bool _showProgressBar;
        private bool _showConnectDeviceImage;
        private bool _showCentredHeadingStyle;
        private bool _showHelpLink;

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                OnPropertyChanged("Title");
            }
        }

        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                OnPropertyChanged("Message");
            }
        }

        public string HelpLinkText
        {
            get
            {
                return _helpLinkText;
            }
            set
            {
                // Setting the text does not change ShowHelpLink; the two are set independently.
                _helpLinkText = value;
                OnPropertyChanged("HelpLinkText");
            }
        }

        public HelpType HelpType
        {
            get { return _helpType; }
            set
            {
                _helpType = value;
                OnPropertyChanged("HelpType");
            }
        }

        public bool ShowConnectDeviceImage
        {
            get { return _showConnectDeviceImage; }
            set
            {
                _showConnectDeviceImage = value;
                OnPropertyChanged("ShowConnectDeviceImage");
            }
        }

        public bool ShowProgressBar
        {
            get { return _showProgressBar; }
            set
            {
                _showProgressBar = value;
                OnPropertyChanged("ShowProgressBar");
            }
        }

        public bool ShowCentredHeadingStyle
        {
            get
            {
                return _showCentredHeadingStyle;
            }
            set
            {
                _showCentredHeadingStyle = value;
                OnPropertyChanged("ShowCentredHeadingStyle");
            }
        }

        public bool ShowHelpLink
        {
            get
            {
                return _showHelpLink;
            }
            set
            {
                _showHelpLink = value;
                OnPropertyChanged("ShowHelpLink");
            }
        }
    }
}
