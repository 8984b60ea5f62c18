using System;
using System.Threading;
using System.Collections.Generic;

using NorriRix;


namespace iAnywhere.SyncApi
{
    /// <summary>
    /// Class that defines the attributes passed in the arguments to the
    /// start Delete Confirm event to the client (i.e. SyncMobi)
    /// </summary>
    public class BeginDeleteConfirmEventArgs : EventArgs
    {
        private ManualResetEvent _syncPreviewCompleteEvent;
        private SyncActions.SyncPreview _syncPreview;
        private ReturnPackage _returnPackage;

        /// <summary>
        /// The references are kept so values set through ReturnValue reach the package the caller
        /// is waiting on.
        /// </summary>
        internal BeginDeleteConfirmEventArgs(ManualResetEvent syncPreviewCompleteEvent,
            ref SyncActions.SyncPreview syncPreview, ref ReturnPackage returnPackage)
        {
            _syncPreviewCompleteEvent = syncPreviewCompleteEvent;
            _syncPreview = syncPreview;
            _returnPackage = returnPackage;
        }


        /// <summary>
        /// Flag that tells the client (i.e. SyncMobi) whether or not to notify 
        /// the user that conflicts have occurred
        /// </summary>
        public bool NotifyUser
        {
            get { return _syncPreview.NotifyUser; }
        }


        /// <summary>
        /// Gets the SyncPreview that contains the Sync Preview information
        /// </summary>
        public IList<iAnywhere.SyncApi.SyncActions.SyncPreviewContract> SyncPreviewContracts
        {
            get { return _syncPreview.Contracts; }
        }


        /// <summary>
        /// Gets event that gets signaled when Processing of Synchronize Preview is complete
        /// </summary>
        public ManualResetEvent SyncPreviewCompleteEvent
		{
            // The client must signal this event when finished with the preview, or the waiting
            // side does not continue.
            get { return _syncPreviewCompleteEvent; }
		}

        /// <summary>
        /// Gets or Sets the return value from the client (i.e. SyncMobi) to SyncAPI
        /// </summary>
        public SyncEventReturn ReturnValue
        {
            get { return _returnPackage.ReturnValue;}
            // Writes go straight into the shared return package read by the waiting side.
            set { _returnPackage.ReturnValue = value; }
        }
    }
}
