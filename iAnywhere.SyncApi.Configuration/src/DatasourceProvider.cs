using System.ComponentModel;

namespace iAnywhere.SyncApi.Configuration
{
    /// <summary>
    /// Base class for data to support datasource preferences views
    /// This is a component in the PreferenceGroupComponent hierarchy and handles the data requirements
    /// of datasource preferences
    /// </summary>
    public abstract class DatasourceProvider : System.ComponentModel.IDataErrorInfo, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// The three ids are fixed at construction and only readable afterwards, so a provider
        /// serves a single profile, contract and data source.
        /// </summary>
        private int _profileId = 0;
        private int _contractId = 0;
        private int _appId = 0;

        /// <summary>
        /// Get ProfileId.
        /// </summary>
        public int ProfileId { get { return _profileId; } }

        /// <summary>
        /// Get ContractId.
        /// </summary>
        public int ContractId { get { return _contractId; } }

        /// <summary>
        /// Get AppId.
        /// </summary>
        public int AppId { get { return _appId; } }

        /// <summary>
        /// Constructor.
        /// </summary>
        public DatasourceProvider(int profileId, int contractId, int appId)
        {
            // The ids are stored unchecked, so zero or any other value passed in is what the
            // properties return.
            _profileId = profileId;
            _contractId = contractId;
            _appId = appId;
        }

        /// <summary>
        /// The contract provider of the older provider shape, set by the derived provider.
        /// </summary>
        protected ContractProvider _contract;

        /// <summary>
        /// Get the contract provider set by the derived provider.
        /// </summary>
        public ContractProvider ContractProvider { get { return _contract; } }

        #region IDataErrorInfo Members

        /// <summary>
        /// Returns the full errors for a property.
        /// </summary>
        public string Error
        {
            // Always empty, so object-level validation never reports a failure; errors surface
            // only through the per-property indexer.
            get { return string.Empty; }
        }

        /// <summary>
        /// Returns a textual description of the error in case of failure. 
        /// </summary>
        public string this[string columnName]
        {
            // Currently we just return the Native Error Description
            get { return SyncAPI.Error.Description; }
        }

        #endregion
        #region INotifyPropertyChanged Members

        /// <summary>
        /// PropertyChanged Notification member to support WPF binding.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Used to notify WPF that a data property has changed.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            // Checking for null avoids raising the event before any binding has subscribed.
            // Reading the field twice means a handler removed on another thread between the check
            // and the call could leave it null.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
