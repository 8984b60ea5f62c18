using System;
using System.Windows.Input;
using System.ComponentModel;


namespace CalneVio.CertSync
{
	public unsafe partial class ICertificate: INotifyPropertyChanged, IDisposable
	{
		
		#region Original C++ Class Destructor, called by Dispose method
		protected virtual void Dispose (bool Disposing)
		{
			if (Disposing){
				ICertificate_Dtor();
			}
       }

		private void ICertificate_Dtor()
		{
		}
		#endregion
		
		#region IDisposable implementation
		/// <summary>
  		/// Explicitly dispose of the object by calling the Dispose method before garbage collection
		/// </summary>
        public void Dispose ()
    	{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion
		//INotifyPropertyChanged members
        private unsafe Certificate* _certificate;
        /// <summary>
        /// Set by the IsChecked setter and inside its getter; a deletion mark wins over being on the device
        /// or marked for addition, and otherwise the last value is kept.
        /// </summary>
        private bool _isChecked = false;
        private bool _isSelectedForAddition;
        private string _associatedEmail;
        private string _LDAPSearchServerName;

        public virtual event PropertyChangedEventHandler PropertyChanged;
        // Every property in the Certificate managed class will be referenced from the wpf viewmodel,
        // there we have added code to check the status of the certificate and refresh the UI accordingly
        // whenever a property of cerificate class is requested by wpf application

        // Even filters are treated as tabs in WPF application, here we notify each tab about any change in 
        //the current state of the certificate.
        public int FilterTab = 0;
        // certificate is shown using custommessagebox
        public ICommand ShowCommand;

        /// <summary>
        /// Cached status behind CertificateValidity: -1 from the native constructor and 0 from the
        /// parameterless one until UpdateCertificateStatus runs. Reads return this cached value,
        /// not a live status.
        /// </summary>
        public int _getOverallStatus;

        public ICertificate() { }
		internal unsafe ICertificate (Certificate* certificate)
		{
			_certificate = certificate;
            _getOverallStatus = -1;
		}

        public void OnPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                // about to raise the property changed event..
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        /// <summary>
        /// Call after anything that can change the status; without it the view keeps showing the
        /// old CertificateValidity.
        /// </summary>
        public void UpdateCertificateStatus()
        {
            // refresh the state of certificate and notify.
            _getOverallStatus = GetOverallStatus();
            OnPropertyChanged("CertificateValidity");
        }
        /// <summary>
        /// IssuedTo, IssuedBy, Label and SourceDetails are computed on every read and raise no
        /// change notification, so bindings refresh only when re-read.
        /// </summary>
        public string IssuedTo
        {
            get
            {
                return GetSubjectDisplayName();
            }
        }

        public string IssuedBy
        {
            get
            {
                return GetIssuerDisplayName();
            }
        }

        public string Label
        {
            get
            {
                return GetLabel();
            }
        }

        public string SourceDetails
        {
            get
            {
                return GetSourceDetails();
            }
        }


        /// <summary>
        /// The empty string hides the bound image for certificates not on the device. The path is a
        /// resource in this assembly.
        /// </summary>
        public string CertificateImage
        {
            get
            {
                // once the certificate get on the device all the thereafter changes will happen on scripts,
                // (info of script mapped only from imported (via ICertSyncLib::Import() ) to match exactly)
                if (IsOnDevice() == true)
                {
                    return ("/CalneVio.CertSync;component/Resources/CertListImg.png");
                }
                else
                {
                    return "";
                }
            }
        }

        public bool IsChecked
        {
            get
            {
                if (IsOnDevice() || IsMarkedForAdditionToDevice())
                {
                    _isChecked = true;
                }
                // certificate is marked for deletion from device
                if (IsMarkedForDeletionFromDevice())
                {
                    _isChecked = false;
                }
                return _isChecked;
            }
            set
            {
                SetChecked(value);
            }
        }

        /// <summary>
        /// The setter raises the event even when the value is unchanged.
        /// </summary>
        public bool IsSelectedForAddition
        {
            get
            {
                return _isSelectedForAddition;
            }
            set
            {
                _isSelectedForAddition = value;
                OnPropertyChanged("IsSelectedForAddition");
            }
        }

        public bool IsEnabled
        {
            get
            {
                //Certificates which are not deletable but deletable are immutable
                // n order for us to understand why isEnabled as property needs to be defined,
                // lets say we need to disable a combobox, wpf application will make sure the combobox
                //cannot be edited, but that will not make the text and image of extended combobox greyed out.
                // To resolve this issue we need to make not only combobox enabled property to false but also 
                //checkbox, html, image all of that . For the same purpose we define this property and in the xaml for 
                //each combobox, image,checkbox etc we bind there enabled property to cerificate.isEnabled and return false
                //from here if we want to make that control disabled.
                if (IsUndeletable())
                {
                    return false;
                }
                return true;
            }
        }

        public int CertificateValidity
        {
            get
            {
                return _getOverallStatus;
            }
        }

        public bool ShowCertificate
        {
            get
            {
                return CanShowCertificate();
            }
        }

        public string FirstAssociatedEmail
        {
            get
            {
                // The result is discarded; the getter returns _associatedEmail as it stands after
                // this call.
                GetAssociatedEmailAddresses();
                return _associatedEmail;
            }
        }

        public string LDAPSearchServerName
        {
            get
            {
                return _LDAPSearchServerName;
            }

            set
            {
                _LDAPSearchServerName = value;
                OnPropertyChanged("LDAPSearchServerName");
            }
        }
    }
}
