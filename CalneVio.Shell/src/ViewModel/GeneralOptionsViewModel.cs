using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Microsoft.Practices.Composite.Events;
using Torrora.Common.Utilities;
using CalneVio.Common;
using CalneVio.Common.Events;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Configuration;
using CalneVio.Services.Device;
using CalneVio.Services.NativeMethods;
using CalneVio.Common.Extensions;
using CalneVio.Common.ProductConstants;
using CalneVio.Common.RelayClient.Services;
using CalneVio.Device.Applications;
using CalneVio.Common.Utils;
using Utilities=CalneVio.Common.Utils.Utilities;

namespace CalneVio.Shell.ViewModel
{
    /// <summary>
    /// GeneralOption ViewModel class in My GallaVia tab
    /// </summary>
    public class GeneralOptionsViewModel : ViewModelBase
    {
        #region Private members

		private ConfigurationSection _deviceSection;
        private ConfigurationSection _deviceMediaSection;

        private ConfigurationSetting _syncAllDeviceDataAndSettings;

        private bool _emailInvalid = false;
        private bool _deviceNameInvalid = false;

        private bool _emailNoticeSubscribedAvailable = false;
        private bool _emailNoticeSubscribed = false;
        private bool _emailNoticeSubscribing = false;
        private bool _emailNoticeKeepSubscribe = false;
        private bool _emailNoticeNewEmailAddress = false;
        private IDevice _device;

		#endregion

        #region Constructor

        /// <summary>
        /// The constructor initializes all members and check or uncheck some checkboxes based on device state
        /// </summary>
        /// <param name="device">GallaVia device</param>
        /// <param name="viewModel">the owning view model</param>
        public GeneralOptionsViewModel(IDevice device, MyGallaViaViewModel viewModel)
        {
            // Throws on a null device before any member is used.
            Validate.ParamNotNull(device, "device");

            _device = device;
            DeviceName = _device.FriendlyName;

            // Removed in UnsubscribeFromEvents, which runs after a configuration event or on
            // dispose.
            _device.PropertyChanged += OnDevicePropertyChanged;

            // Save the view model
            GallaViaViewModel = viewModel;

            // The subscription options show only when the service supports them and the device
            // reports a known state; a null state hides them.
            if (device.Capabilities.ServiceIsEmailSubscriptionSupported && device.DeviceUpdateEmailSubscribed != null)
            {
                EmailNoticeSubscribedAvailable = true;
                EmailNoticeSubscribed = device.DeviceUpdateEmailSubscribed.Value;
                EmailNoticeKeepSubscribe = true;
            }
            else
            {
                EmailNoticeSubscribedAvailable = false;
            }

            // Register for the ConfigurationEvent that is used to tell us when to save the settings
            IEventAggregator eventAggregator = App.Resolver.Resolve<IEventAggregator>();
            ConfigurationEvent configEvent = eventAggregator.GetEvent<ConfigurationEvent>();
            configEvent.Subscribe(HandleConfigurationChanged);

            LoadOrCreateDeviceSection();

            // Event handler for DeviceNameTextBox LostFocus event.
            // Show and set valid flag if it is the empty string
            TextChangedCommand = new CommandBase(arg =>
            {
                string txt = arg as string;

                // A null argument counts as valid; only an empty or whitespace-only string, such
                // as "   ", marks the name invalid.
                if (txt != null && string.IsNullOrEmpty(txt.Trim()))
                {
                    ShowDeviceNameError = Visibility.Visible;
                    DeviceNameInvalid = true;
                }
                else
                {
                    ShowDeviceNameError = Visibility.Hidden;
                    DeviceNameInvalid = false;
                }

                OnPropertyChanged("ShowDeviceNameError");
            }
            );

            DateTimeViewModel = new SyncDateTimeViewModel(device);

            ShowEmailFormatError = Visibility.Collapsed;
        }

		#endregion

        #region Public Properties

        public SyncDateTimeViewModel DateTimeViewModel { get; set; }
        public MyGallaViaViewModel GallaViaViewModel { get; set; }

        /// <summary>
        /// This instance's name, which Saving writes to its device.
        /// </summary>
        private string _DeviceName;

        /// <summary>
        /// GallaVia device friendly name
        /// </summary>
        public string DeviceName
        {
            get { return _DeviceName; }
            set { _DeviceName = value; }
        }

        /// <summary>
        /// Flag indicates whether to sync all device data and settings
        /// </summary>
        public bool SyncAllDeviceDataAndSettings
        {
            get { return _syncAllDeviceDataAndSettings.GetValue(false); }
            set { _syncAllDeviceDataAndSettings.SetValue(value); }
        }

        public bool EmailInvalid
        {
            get { return _emailInvalid; }
            set
            {
                _emailInvalid = value;
                // Invalid combines both checks: it is true while either the e-mail or the device
                // name fails.
                Invalid = _emailInvalid || _deviceNameInvalid;
            }
        }

        public bool DeviceNameInvalid
        {
            get { return _deviceNameInvalid; }
            set
            {
                _deviceNameInvalid = value;
                Invalid = _emailInvalid || _deviceNameInvalid;
            }
        }

        public bool EmailNoticeSubscribedAvailable
        {
            get { return _emailNoticeSubscribedAvailable; }
            set
            {
                _emailNoticeSubscribedAvailable = value;
                OnPropertyChanged("ShowEmailNotice");
            }
        }

        public Visibility ShowEmailNotice
        {
            get { return EmailNoticeSubscribedAvailable ? Visibility.Visible : Visibility.Hidden; }
        }

        public bool EmailNoticeSubscribed
        {
            get { return _emailNoticeSubscribed; }
            set
            {
                _emailNoticeSubscribed = value;

                // Notify the UI of any conditionally changed items
                OnPropertyChanged("EmailNoticeSubscribed");
                OnPropertyChanged("ShowSubscribing");
                OnPropertyChanged("ShowKeepSubscribe");
                OnPropertyChanged("IsEmailTextEnabled");
            }
        }

        public bool EmailNoticeSubscribing
        {
            get { return _emailNoticeSubscribing; }
            set
            {
                _emailNoticeSubscribing = value;

                // Validation applies to the subscribing checkbox only while not subscribed; once
                // subscribed, the keep and new-address options decide.
                if (!EmailNoticeSubscribed)
                {
                    // Validate our email address
                    if (_emailNoticeSubscribing)
                    {
                        ValidateEmailAddress(EmailNoticeEmailAddress);
                    }
                    else
                    {
                        EmailInvalid = false;
                    }
                }

                // Notify the UI of any conditionally changed items
                OnPropertyChanged("EmailNoticeSubscribing");
                OnPropertyChanged("IsEmailTextEnabled");
            }
        }

        public bool EmailNoticeKeepSubscribe
        {
            get { return _emailNoticeKeepSubscribe; }
            set
            {
                _emailNoticeKeepSubscribe = value;

                if (EmailNoticeSubscribed)
                {
                    // Validate our email address, if necessary
                    if (_emailNoticeKeepSubscribe && EmailNoticeNewEmailAddress)
                    {
                        ValidateEmailAddress(EmailNoticeEmailAddress);
                    }
                    else
                    {
                        EmailInvalid = false;
                    }
                }

                // Notify the UI of any conditionally changed items
                OnPropertyChanged("EmailNoticeKeepSubscribe");
                OnPropertyChanged("IsEmailTextEnabled");
            }
        }

        public bool EmailNoticeNewEmailAddress
        {
            get { return _emailNoticeNewEmailAddress; }
            set
            {
                _emailNoticeNewEmailAddress = value;

                if (EmailNoticeSubscribed)
                {
                    // Validate our email address
                    if (EmailNoticeKeepSubscribe && _emailNoticeNewEmailAddress)
                    {
                        ValidateEmailAddress(EmailNoticeEmailAddress);
                    }
                    else
                    {
                        EmailInvalid = false;
                    }
                }

                // Notify the UI of any conditionally changed items
                OnPropertyChanged("EmailNoticeNewEmailAddress");
                OnPropertyChanged("IsEmailTextEnabled");
            }
        }

        public string EmailNoticeEmailAddress { get; set; }

        public Visibility ShowSubscribing
        {
            get { return EmailNoticeSubscribed ? Visibility.Collapsed : Visibility.Visible; }
        }

        public Visibility ShowKeepSubscribe
        {
            get { return EmailNoticeSubscribed ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>
        /// Returns true if the button name text field boxes are supposed to be enabled
        /// </summary>
        public bool IsEmailTextEnabled
        {
            // This getter also sets and announces ShowEmailFormatError, so the error area shows
            // only while the text box is enabled.
            get
            {
                bool enabled = true;

                if (EmailNoticeSubscribed)
                {
                    // When subscribed, the text box is enabled only when the user both keeps the
                    // subscription and enters a new address.
                    if (!EmailNoticeKeepSubscribe || !EmailNoticeNewEmailAddress)
                        enabled = false;
                }
                else
                {
                    if (!EmailNoticeSubscribing)
                        enabled = false;
                }

                if (enabled)
                {
                    ShowEmailFormatError = Visibility.Visible;
                }
                else
                {
                    ShowEmailFormatError = Visibility.Hidden;
                }

                OnPropertyChanged("ShowEmailFormatError");

                return enabled;
            }
        }

        /// <summary>
        /// Show the device name empty error message
        /// </summary>
        public Visibility ShowDeviceNameError { get; set; }

        /// <summary>
        /// Show email address format error message
        /// </summary>
        public Visibility ShowEmailFormatError { get; set; }

        /// <summary>
        /// Called when the text box value changes
        /// </summary>
        public ICommand TextChangedCommand { get; set; }

        #endregion

        #region Non-public properties

        /// <summary>
        /// Returns the PIN of the device
        /// </summary>
        private uint DevicePin
        {
            get
            {
                return _device.PIN;
            }
        }

        /// <summary>
        /// Returns the configuration manager
        /// </summary>
        private ConfigurationManager ConfigurationManager
        {
            get { return App.Resolver.Resolve<ConfigurationManager>(); }
        }
        #endregion

        #region Virtual methods

        /// <summary>
        /// Called when the object is being disposed of
        /// </summary>
        /// <param name="isDisposing">True if managed objects should be disposed</param>
        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                UnsubscribeFromEvents();
            }

            base.Dispose(isDisposing);
        }

        #endregion

        #region Non-public methods

        /// <summary>
        /// Callback function that is fired when the device propertie state is changed.
        /// </summary>
        /// <param name="sender">the object that fired the event</param>
        /// <param name="args">property changed event args</param>
        private void OnDevicePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Reloads the subscription state when the device reports a change to the property with
            // this exact name.
            if (args.PropertyName == "DeviceUpdateEmailSubscribed")
            {
                // The device's email subscription has changed (probably from us)
                UpdateDeviceUpdateNotifySubscription();
            }
        }

        /// <summary>
        /// Unsubscribe from ConfigurationEvent
        /// </summary>
        private void UnsubscribeFromEvents()
        {
            IEventAggregator eventAggregator = App.Resolver.Resolve<IEventAggregator>();
            ConfigurationEvent configEvent = eventAggregator.GetEvent<ConfigurationEvent>();
            configEvent.Unsubscribe(HandleConfigurationChanged);

            _device.PropertyChanged -= OnDevicePropertyChanged;
        }

        /// <summary>
        /// Reloads the email subscription state from the device and notifies the UI
        /// </summary>
        private void UpdateDeviceUpdateNotifySubscription()
        {
            // Reset valid flags
            EmailInvalid = false;

            // Reload our defaults
            if (_device.Capabilities.ServiceIsEmailSubscriptionSupported && _device.DeviceUpdateEmailSubscribed != null)
            {
                EmailNoticeSubscribedAvailable = true;
                // Read only when the nullable value is known, so .Value cannot throw here.
                EmailNoticeSubscribed = _device.DeviceUpdateEmailSubscribed.Value;
                EmailNoticeKeepSubscribe = true;
            }
            else
            {
                EmailNoticeSubscribedAvailable = false;
            }

            // Notify the UI
            OnPropertyChanged("EmailNoticeSubscribedAvailable");
            OnPropertyChanged("EmailNoticeSubscribed");
        }

        /// <summary>
        /// Called when the Device Software tab is changed
        /// </summary>
        private void HandleConfigurationChanged(ConfigurationActionEventArgs args)
        {
            bool saveChanges = false;
            switch (args.Action)
            {
                // Only Saving pushes changes; Closing discards them, and both end with
                // unsubscribing.
                case ConfigurationAction.Saving:
                    // Save the changes
                    _device.FriendlyName = DeviceName;
                    saveChanges = true;
                    break;
                case ConfigurationAction.Closing:
                    break;
            }

            // Save any changes
            if (saveChanges)
            {
                // When already subscribed and keeping the subscription with an empty address,
                // nothing is sent. When not keeping it, a null address is sent.
                if (EmailNoticeSubscribed)
                {
                    // Already subscribed
                    if (EmailNoticeKeepSubscribe)
                    {
                        // Keep your current E-Mail address
                        if (EmailNoticeNewEmailAddress && !string.IsNullOrEmpty(EmailNoticeEmailAddress))
                        {
                            GallaViaViewModel.UpdateDeviceUpdateNotifySubscription(_device, EmailNoticeSubscribed, EmailNoticeEmailAddress);
                        }
                    }
                    else
                    {
                        GallaViaViewModel.UpdateDeviceUpdateNotifySubscription(_device, EmailNoticeSubscribed, null);
                    }
                }
                else
                {
                    // Not subscribed
                    if (EmailNoticeSubscribing)
                    {
                        // Subscribe for the first time
                        if (!string.IsNullOrEmpty(EmailNoticeEmailAddress))
                        {
                            // Passes the current EmailNoticeSubscribed value, which is false on
                            // this branch.
                            GallaViaViewModel.UpdateDeviceUpdateNotifySubscription(_device, EmailNoticeSubscribed, EmailNoticeEmailAddress);
                        }
                    }
                }
            }

            // Runs on every configuration action, so this instance handles only the first event it
            // receives.
            UnsubscribeFromEvents();
        }

        /// <summary>
        /// Get/create the device configuration section
        /// </summary>
        private void LoadOrCreateDeviceSection()
        {
            string pin = DevicePin.ToString();

            // Settings are kept per device, in a section named by the device PIN in decimal, such
            // as "12345".
            _deviceSection = ConfigurationManager.LoadOrCreateConfigurationSection(ConfigurationManager.DeviceConfiguration, pin);

            _deviceMediaSection = ConfigurationManager.LoadOrCreateConfigurationSection(_deviceSection, "Media");

            _syncAllDeviceDataAndSettings = ConfigurationManager.LoadOrCreateConfigurationSetting<bool>(_deviceSection,
                                                       "SyncAllDeviceDataAndSettings", false);
        }

        /// <summary>
        /// Validation for email address
        /// </summary>
        /// <param name="emailAddress"></param>
        public void ValidateEmailAddress(string emailAddress)
        {
            if (string.IsNullOrEmpty(emailAddress))
            {
                EmailInvalid = true;
                ShowEmailFormatError = Visibility.Visible;
            }
            else if (Utilities.IsValidEmailAddress(emailAddress))
            {
                EmailInvalid = false;
                ShowEmailFormatError = Visibility.Collapsed;
            }
            else
            {
                EmailInvalid = true;
                ShowEmailFormatError = Visibility.Visible;
            }

            OnPropertyChanged("ShowEmailFormatError");
        }

        #endregion
    }
}
