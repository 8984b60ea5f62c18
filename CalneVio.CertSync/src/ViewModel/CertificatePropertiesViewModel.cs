using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using CalneVio.Common;
using CalneVio.CertSync.Model;
using CalneVio.CertSync.View;
using CalneVio.CertSync.Resources;
using System.Windows;
using CalneVio.Common.View;
using CalneVio.Common.ViewModel;
using CalneVio.Common.Extensions;
using CalneVio.Common.Utils;

namespace CalneVio.CertSync.ViewModel
{
     #region CertificatePropertiesViewModel
     /// <summary>
     /// View model behind the certificate properties dialog. Label and security level edits are
     /// kept locally and only written to the certificate when OK is pressed.
     /// </summary>
     public class CertificatePropertiesViewModel : ViewModelBase
     {
        /// <summary>
        /// Access to the current selected certificate
        /// </summary>
        ICertificate _certificate = null;

        #region public Commads

        public ICommand OkButtonCommand { get; private set; }
        public ICommand CommonNameCommand { get; private set; }
        public ICommand ViewCertificateCommand { get; private set; }
        public ICommand UseCommonNameCommand { get; private set; }

        /// <summary>
        /// Command to add new email address
        /// </summary>
        public ICommand AddEmailCommand { get; private set; }

        /// <summary>
        /// Command to edit selected email address
        /// </summary>
        public ICommand EditEmailCommand { get; private set; }

        /// <summary>
        /// Command to delete selected email address
        /// </summary>
        public ICommand DeleteEmailCommand { get; private set; }

        /// <summary>
        /// Command to trim the edited email address
        /// </summary>
        public ICommand EditEmailAddressCommand { get; private set; }

        /// <summary>
        /// Command to validate the email address while it is typed
        /// </summary>
        public ICommand EmailTextChangedCommand { get; set; }
        
        #endregion

        /// <summary>
        /// These are public fields, not properties, so bindings go through EmailAddresses and
        /// EmailAddressesOther, which is why change notifications use those names.
        /// </summary>
        public ObservableCollection<string> AssociatedEmailAddresses;
        public ObservableCollection<string> OtherEmailAddresses;
        private string _certLabel = null;
        private string _certificatePrivateKeyUsage = null;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="certificate"></param>
        public CertificatePropertiesViewModel(ICertificate certificate)
        {
            _certificate = certificate;
            AssociatedEmailAddresses = new ObservableCollection<string>();
            OtherEmailAddresses = new ObservableCollection<string>();

            #region Commands

            // OkButton command
            this.OkButtonCommand = new CommandBase(arg =>
            {
                OnOkButtonCommand();
            });

            // UseCommonName command
            this.UseCommonNameCommand = new CommandBase(arg =>
            {
                OnUseCommonNameCommand();
            });

            // view certificate command
            this.ViewCertificateCommand = new CommandBase(arg =>
            {
                OnViewCertificateCommand();
            });

            //add email command
            this.AddEmailCommand = new CommandBase(arg =>
                                                    {
                                                        OnAddEmailCommand();
                                                    });

            //edit email command
            this.EditEmailCommand = new CommandBase(arg =>
                                                        {
                                                            OnEditEmailCommand();
                                                        }, arg => SelectedEmailAddress != null);

            //delete email command
            this.DeleteEmailCommand = new CommandBase(arg =>
                                        {
                                            OnDeleteEmailCommand();
                                        }, arg => SelectedEmailAddress != null);

            #endregion
             
            // Set before anything reads CertificatePrivateKeyUsage, whose getter may turn it off
            // when the certificate reports no level.
            EnableSecurityLevels = true; 
            
            // Runs after _certificate is assigned and both collections exist, because it clears
            // and refills them from the certificate.
            LoadEmailAddresses();

            //Checks if the valid email address is entered 
            //and enables/disables ok button accordingly
            this.EmailTextChangedCommand = new CommandBase(arg =>
            {
                string address = arg as string;
                if (address != null)
                {
                    // Trimmed before validating, so a valid address with surrounding spaces still
                    // enables OK.
                    address = address.Trim();
                    EmailAddressOKButtonEnabled = Utilities.IsValidEmailAddress(address);
                    OnPropertyChanged("EmailAddressOKButtonEnabled");
                }
            });

            //remove surrounding white spaces from the entered email address
            this.EditEmailAddressCommand = new CommandBase(arg =>
            {
                // Throws if NewEmailAddress is null; the add and edit handlers set it before the
                // dialog opens.
                NewEmailAddress = NewEmailAddress.Trim();
            }); 
        }


        /// <summary>
        /// Get all the associated and other email addresses
        /// </summary>
        private void LoadEmailAddresses()
        {
            AssociatedEmailAddresses.Clear();
            var items = _certificate.GetAssociatedEmailAddresses();
            foreach (var item in items)
            {
                AssociatedEmailAddresses.Add(item);
            }
            // Raised under the bound property name, because AssociatedEmailAddresses is a field
            // that WPF does not watch.
            OnPropertyChanged("EmailAddresses");

            OtherEmailAddresses.Clear();
            items = _certificate.GetOtherEmailAddresses();
            foreach (var item in items)
            {
                OtherEmailAddresses.Add(item);
            }
            OnPropertyChanged("EmailAddressesOther");
        }

        #region properties
        /// <summary>
        /// Associated email addresses
        /// </summary>
        public ObservableCollection<string> EmailAddresses
        {
            get { return AssociatedEmailAddresses; }
        }

        /// <summary>
        /// Other email addresses
        /// </summary>
        public ObservableCollection<string> EmailAddressesOther
        {
            get { return OtherEmailAddresses; }
        }

        /// <summary>
        /// Enable/Disable OK button for AddEmailAddress/EditEmailAddress window
        /// </summary>
        public bool EmailAddressOKButtonEnabled { get; set; }

        /// <summary>
        /// IssuedTo
        /// </summary>
        public string CertLabel
        {
            get
            {
                // An empty or null local value falls back to the certificate's label, so clearing
                // the field shows the stored label again instead of blank.
                if(string.IsNullOrEmpty(_certLabel))
                {
                    return _certificate.Label;
                }
                else
                {
                    return _certLabel;
                }
            }
            set
            {
                _certLabel = value;
                OnPropertyChanged("CertLabel");
            }
        }

        /// <summary>
        /// SecurityLevels
        /// </summary>
        public IEnumerable<string> SecurityLevels
        {
            get
            {
                yield return Language.SecurityLevelLow;
                yield return Language.SecurityLevelMedium;
                yield return Language.SecurityLevelHigh;
            }
        }

        /// <summary>
        /// CertificatePrivateKeyUsage
        /// </summary>
        public string CertificatePrivateKeyUsage
        {
            get
            {
                //If security is already set then return the stored value
                //instead of asking the ICertificate interface
                if (!string.IsNullOrEmpty(_certificatePrivateKeyUsage))
                {
                    return _certificatePrivateKeyUsage;
                }
                else
                {
                    string securityLevel = "";
                    // Only values above zero are treated as a real level. Zero or a negative value
                    // yields an empty string and disables the combobox.
                    int level = _certificate.GetSecurityLevel();
                    //If security level is not available, then the
                    //security level selection is disabled
                    if (level > 0)
                    {
                        // The label of the level is returned (the SecurityLevel<name> text), one of the
                        // SecurityLevels the combobox binds to. OnOkButtonCommand maps it back to its name.
                        securityLevel = Language.ResourceManager.GetString("SecurityLevel" + (SecurityLevel)level, Language.Culture);
                    }
                    else
                    {
                        // Changed inside a getter without a change notification, so the binding
                        // only sees it if it reads the property after this getter has run.
                        EnableSecurityLevels = false;
                    }

                    return securityLevel;
                }
            }
            set
            {
                _certificatePrivateKeyUsage = value;
                OnPropertyChanged("CertificatePrivateKeyUsage");
            }
        }

        /// <summary> 
        /// Enables or disables security levels combobox
        /// </summary>
        public bool EnableSecurityLevels { get; set; }

        /// <summary>
        /// Static, so every instance of this view model shares the address being typed.
        /// </summary>
        static string _newEmailAddress;

        /// <summary>
        /// Email available for other certificates. To be added
        /// or modified.
        /// </summary>
        public string NewEmailAddress
        {
            get
            {
                return _newEmailAddress;
            }
            set
            {
                _newEmailAddress = value;
                OnPropertyChanged("NewEmailAddress");
            }
        }

        /// <summary>
        /// Selected email address 
        /// </summary>
        public string SelectedEmailAddress { get; set; }

        #endregion

        #region Command handlers
        /// <summary>
        /// Add new email address for the current selected certificate
        /// </summary>
        private void OnAddEmailCommand()
        {
            // Cleared first so the dialog opens empty and does not show the text left from an
            // earlier add or edit.
            NewEmailAddress = "";

            EditCertificateEmail view = new View.EditCertificateEmail(this);
            object result = view.ShowModalWindow();

            // Returns before the dialog result is checked, so an empty entry is dropped whether OK
            // or Cancel was pressed.
            if (string.IsNullOrEmpty(NewEmailAddress))
            {
                //Do not let the user to save an email address for a CACert if
                //he/she didn't write anything.
                return;
            }

            //if user presses OK Button
            if (result != null && result is bool && ((bool)result))
            {
                //when saving the email make it lower so that on search it shows up
                NewEmailAddress = NewEmailAddress.ToLower();

                //check for duplicates
                if (OtherEmailAddresses.Contains(NewEmailAddress) || AssociatedEmailAddresses.Contains(NewEmailAddress) )
                {
                    ShowDuplicatePrompt();
                }
                else
                {
                    // The certificate is updated before the list, so the displayed list only grows
                    // after the add call returns without throwing.
                    _certificate.AddOtherEmailAddress(NewEmailAddress);
                    OtherEmailAddresses.Add(NewEmailAddress);
                    OnPropertyChanged("EmailAddressesOther");
                }
            }
        }

        /// <summary>
        /// Edit selected email address for the certificate
        /// </summary>
        private void OnEditEmailCommand()
        {
            EditCertificateEmail view = new View.EditCertificateEmail(this);
            // Seeds the shared edit text with the selection so the dialog opens showing the
            // current address.
            NewEmailAddress = SelectedEmailAddress;
            string InitialEmailAddress = NewEmailAddress;
            //Show the EditEmailAddress window
            object result = view.ShowModalWindow();

            if (string.IsNullOrEmpty(NewEmailAddress))
            {
                return;
            }
        
            //if user presses OK Button
            if (result != null && result is bool && ((bool)result))
            {
                //If the email is same as before, then
                //no need to call EditEmailAddresses
                if (InitialEmailAddress == NewEmailAddress)
                {
                    return;
                }

                //when saving the email make it lower so that on search it shows up
                NewEmailAddress = NewEmailAddress.ToLower();

                //check for duplicates
                if (OtherEmailAddresses.Contains(NewEmailAddress) || AssociatedEmailAddresses.Contains(NewEmailAddress))
                {
                    ShowDuplicatePrompt();
                }
                else
                {
                    // The old address is deleted before the new one is added. If the add fails,
                    // the certificate is left without either address.
                    _certificate.DeleteOtherEmailAddress(SelectedEmailAddress);
                    _certificate.AddOtherEmailAddress(NewEmailAddress);
                    // The item is replaced in place so its position in the list stays the same. If
                    // the address is not in the other list, the display is left unchanged.
                    int selectedIndex = OtherEmailAddresses.IndexOf(SelectedEmailAddress);
                    if (selectedIndex >= 0)
                    {
                        OtherEmailAddresses.RemoveAt(selectedIndex);
                        OtherEmailAddresses.Insert(selectedIndex, NewEmailAddress);
                    }
                    OnPropertyChanged("EmailAddressesOther");

                }
            }

        }

        /// <summary>
        /// Delete selected email address
        /// </summary>
        private void OnDeleteEmailCommand()
        {
            if (String.IsNullOrEmpty(SelectedEmailAddress))
            {
                return;
            }
            //Create the DesktopMessageBoxViewModel by passing the MessageBoxButton as argument
            DesktopMessageBoxViewModel desktopMessageBoxViewModel = new DesktopMessageBoxViewModel(MessageBoxButton.YesNo);
            DesktopDialogWindow desktopDialogWindow = new DesktopDialogWindow(desktopMessageBoxViewModel);
            //provide the explanation text
            desktopMessageBoxViewModel.MessageText = Language.ConfirmDelete;
            desktopMessageBoxViewModel.ExplanationText = Language.DeleteEmailWarning;
            //and image
            desktopMessageBoxViewModel.Image = "/CalneVio.CertSync;component/Resources/warning.png";

            // Both checks are needed: the window must close with true and the message box must
            // record Yes.
            if (desktopDialogWindow.ShowModalWindow() == true && desktopMessageBoxViewModel.Result == MessageBoxResult.Yes)
            {
                _certificate.DeleteOtherEmailAddress(SelectedEmailAddress);
                // Reloads both lists from the certificate instead of removing the item locally, so
                // the display matches what the certificate now holds.
                LoadEmailAddresses();
            }
        }

        private void OnUseCommonNameCommand()
        {
            CertLabel= _certificate.GetSubjectCommonName();
        }

        private void OnOkButtonCommand()
        {
            try
            {
                //Save the Security Level
                if (!string.IsNullOrEmpty(CertificatePrivateKeyUsage))
                {
                    // The value is a localized label from SecurityLevels: its SecurityLevel name is the one that shows as it.
                    int level = (int)Enum.Parse(typeof(SecurityLevel), Enum.GetNames(typeof(SecurityLevel)).First(name => Language.ResourceManager.GetString("SecurityLevel" + name, Language.Culture) == CertificatePrivateKeyUsage));
                    _certificate.SetSecurityLevel(level);
                }

                //Save the Issued To (Label)
                if (!string.IsNullOrEmpty(CertLabel))
                {
                    // CertLabel falls back to the certificate's own label, so an unchanged label
                    // is written back as it is.
                    _certificate.SetLabel(CertLabel);
                }
            }
            catch (Exception e)
            {
                LogService.Logger.Error("OnOkButtonCommand: Exception.", e);
            }
        }

        private void OnViewCertificateCommand()
        {
            IntPtr hWndParent = Utilities.GetHwndByWindowType(typeof(CertificateProperties));
            // The window handle is narrowed to 32 bits, because ShowCertDetails takes a uint.
            uint hwnd = (uint)hWndParent;

            CertSyncApplication.MainViewModel.ShowCertDetails(_certificate, hwnd);
        }

        #endregion

        //Show the error prompt if the email address is entered twice
        private void ShowDuplicatePrompt()
        {
            //Create the DesktopMessageBoxViewModel
            DesktopMessageBoxViewModel desktopMessageBoxViewModel = new DesktopMessageBoxViewModel();
            DesktopDialogWindow desktopDialogWindow = new DesktopDialogWindow(desktopMessageBoxViewModel);
            //provide the message text and explanation text
            desktopMessageBoxViewModel.MessageText = Language.DuplicateEmailTitle;
            desktopMessageBoxViewModel.ExplanationText = Language.DuplicateEmail;
            //and image
            desktopMessageBoxViewModel.Image = "/CalneVio.Common;component/Resources/error.png";
            //show the desktopMessageBox on top of the main window
            desktopDialogWindow.Owner = Application.Current.MainWindow;
            LogService.Logger.DebugFormat("Showing user the duplicate email address prompt.");
            desktopDialogWindow.ShowModalWindow();
        }
     }
     #endregion
}
