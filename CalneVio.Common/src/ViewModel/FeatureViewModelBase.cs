/*
 * Holds the bindable state of a device feature's content: whether the feature is supported,
 * whether a device is connected, a status message and text, an error flag and a refresh command.
 * Each property stores its value and then notifies bindings through OnPropertyChanged. The class
 * adds these to the activation, status bar and device ordinal state it inherits from
 * ApplicationContentViewModel.
 */
using System.Collections;
using System.Windows.Input;

namespace CalneVio.Common.ViewModel
{
    /// <summary>
    /// Content of a device feature; FeatureControllerBase mirrors the device connection state into it.
    /// </summary>
    public abstract class FeatureViewModelBase : ApplicationContentViewModel
    {
        /// <summary>
        /// These are the backing fields for the properties below. Each setter stores the new value
        /// and then raises PropertyChanged with the property's name. It does so even when the value
        /// is unchanged, so bound controls re-read it on every set.
        /// </summary>
        private bool _isFeatureSupported;
        private bool _isDeviceConnected;
        private object _statusMessage;
        private string _statusText;
        private bool _isErrorCondition;
        private ICommand _refreshServiceCommand;

        public bool IsFeatureSupported
        {
            get { return _isFeatureSupported; }
            set
            {
                _isFeatureSupported = value;
                OnPropertyChanged("IsFeatureSupported");
            }
        }

        public bool IsDeviceConnected
        {
            get { return _isDeviceConnected; }
            set
            {
                _isDeviceConnected = value;
                OnPropertyChanged("IsDeviceConnected");
            }
        }

        /// <summary>The message shown over the content (e.g. a StatusMessageViewModel); null hides it.</summary>
        public object StatusMessage
        {
            get { return _statusMessage; }
            set
            {
                _statusMessage = value;
                OnPropertyChanged("StatusMessage");
            }
        }

        public string StatusText
        {
            get { return _statusText; }
            set
            {
                _statusText = value;
                OnPropertyChanged("StatusText");
            }
        }

        public bool IsErrorCondition
        {
            get { return _isErrorCondition; }
            set
            {
                _isErrorCondition = value;
                OnPropertyChanged("IsErrorCondition");
            }
        }

        public ICommand RefreshServiceCommand
        {
            get { return _refreshServiceCommand; }
            set
            {
                _refreshServiceCommand = value;
                OnPropertyChanged("RefreshServiceCommand");
            }
        }

        /// <summary>The status bar items shown while a device is connected.</summary>
        public virtual IEnumerable GetStatusPaneContent()
        {
            // The base supplies no items; a feature that has status bar items overrides this
            // method to return them.
            return null;
        }
    }
}
