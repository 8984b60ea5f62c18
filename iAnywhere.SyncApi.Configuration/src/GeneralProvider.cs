using System.ComponentModel;

namespace iAnywhere.SyncApi.Configuration
{
    /// <summary>
    /// Base class for data to support general preferences views
    /// This is a component in the PreferenceGroupComponent hierarchy and handles the data requirements
    /// of general preferences
    /// </summary>
    public abstract class GeneralProvider : System.ComponentModel.IDataErrorInfo, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public GeneralProvider()
        {
        }

        #region IDataErrorInfo Members

        /// <summary>
        /// Returns the full errors for a property.
        /// </summary>
        public string Error
        {
            // Always empty, so only the per-property indexer can report an error to the binding
            // layer.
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
            // The null check skips raising the event when nothing is bound. The field is read
            // twice, so this relies on subscriptions not changing on another thread in between.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
