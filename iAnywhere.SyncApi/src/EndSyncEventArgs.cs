using System;

namespace iAnywhere.SyncApi
{
    /// <summary>
    /// Provides for an ending notification detail as part of the SyncCompleted output event.
    /// </summary>
    public class EndSyncEventArgs : EventArgs
    {
        /// <summary>
        /// Provides for the result of starting synchronization
        /// </summary>
        private int _syncResult = 0;

        /// <summary>
        /// Provides for the result description of syncionzation
        /// </summary>
        private string _syncResultDescription;

        /// <summary>
        /// Provides for the error description of starting syncionzation
        /// </summary>
        private string _syncResultErrorDescription;

        /// <summary>
        /// This is the constructor
        /// </summary>
        /// <param name="syncResult">
        /// Result of synchcronization
        /// </param>
        /// <param name="errorDescription">
        /// Synchronization error description
        /// </param>
        internal EndSyncEventArgs(int syncResult, string errorDescription)
            : base()
        {
            // Only the numeric code decides the description; errorDescription is stored unchanged
            // and may be null.
            _syncResult = syncResult;
            _syncResultErrorDescription = errorDescription;
            // Zero means success; 14000 is treated as a user cancel; every other code, negative
            // ones included, is reported as an error.
            if (syncResult == 0)
            {
                // These descriptions are fixed English text and are not taken from the string
                // resources.
                _syncResultDescription = "Sync completed.";
            }
            else if (14000 == syncResult)
            {
                _syncResultDescription = "Sync cancelled by user.";
            }
            else
            {
                _syncResultDescription = "Sync terminated due to errors.";
            }
        }
        #region Property Methods

        /// <summary>
        /// Provides for the synchronization result code
        /// </summary>
        public int SyncResult
        {
            get
            {
                return _syncResult;
            }
        }

        /// <summary>
        /// Provides a short description of the synchronization result.
        /// </summary>
        public string SyncResultDescription
        {
            get
            {
                return _syncResultDescription;
            }
        }

        /// <summary>
        /// Syncronization error description
        /// </summary>
        public string SyncResultErrorDescription
        {
            get
            {
                return _syncResultErrorDescription;
            }
        }
        #endregion
    }
}
