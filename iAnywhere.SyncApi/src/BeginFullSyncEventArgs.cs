using System;
using System.Threading;

namespace iAnywhere.SyncApi
{
    /// <summary>
    /// Class that defines the attributes passed in the arguments to the
    /// start full sync event to the client (i.e. SyncMobi)
    /// </summary>
    public class BeginFullSyncEventArgs : EventArgs
    {
        private string _syncApplicationTypeName;
        private string _defaultTranslatorDisplayName;
        private string _otherTranslatorDisplayName;
        private int _srcRecCount;
        private int _dstRecCount;
        private int _profileId;
        private int _contractId;
        private ManualResetEvent _fullSyncCompleteEvent;
        private FullSyncEventReturnPackage _returnPackage;


        /// <summary>
        /// Record counts and names are fixed when the event is raised; only ReturnValue and
        /// OverwriteSelection flow back.
        /// </summary>
        internal BeginFullSyncEventArgs(string syncApplicationTypeName, string defaultTranslatorDisplayName, string otherTranslatorDisplayName,
                                        int srcRecCount, int dstRecCount, int profileId, int contractId, ManualResetEvent fullSyncCompleteEvent,
                                        ref FullSyncEventReturnPackage returnPackage)
        {
            _syncApplicationTypeName = syncApplicationTypeName;
            _defaultTranslatorDisplayName = defaultTranslatorDisplayName;
            _otherTranslatorDisplayName = otherTranslatorDisplayName;
            _srcRecCount = srcRecCount;
            _dstRecCount = dstRecCount;
            _profileId = profileId;
            _contractId = contractId;
            _fullSyncCompleteEvent = fullSyncCompleteEvent;
            _returnPackage = returnPackage;
        }

        /// <summary>
        /// Gets the user selected application type (PIM, NULL, Camera Raw, CMS etc.)
        /// </summary>
        public string SyncApplicationTypeName { get { return _syncApplicationTypeName; } }

        /// <summary>
        /// Gets the name of the translator that is selected to be the "default" translator for the full sync
        /// </summary>
        public string DefaultTranslatorDisplayName { get { return _defaultTranslatorDisplayName; } }

        /// <summary>
        /// Gets the name of the translator that is selected to be the "other" translator for the full sync
        /// </summary>
        public string OtherTranslatorDisplayName { get { return _otherTranslatorDisplayName; } }

        /// <summary>
        /// Gets the record count on the destination translator
        /// </summary>
        public int DstRecCount { get { return _dstRecCount; } }

        /// <summary>
        /// Gets the record count onthe source translator
        /// </summary>
        public int SrcRecCount { get { return _srcRecCount; } }

        /// <summary>
        /// Gets the id of the profile associated with the sync partners
        /// </summary>
        public int ProfileId { get { return _profileId; } }

        /// <summary>
        /// Gets the id of the contract associated with the sync partners
        /// </summary>
        public int ContractId { get { return _contractId; } }

        /// <summary>
        /// Gets the event that is signaled when the processing of Full Sync is complete
        /// </summary>
        public ManualResetEvent FullSyncCompleteEvent
        {
			// The client must signal this event after setting its return values, or the waiting
			// side does not continue.
			get { return _fullSyncCompleteEvent; }
        }

        /// <summary>
        /// Gets or sets the return value from the client (i.e. SyncMobi) to SyncAPI
        /// </summary>
        public SyncEventReturn ReturnValue
        {
            get { return _returnPackage.ReturnValue; }
            // Set ReturnValue and OverwriteSelection before signaling the completion event, since
            // the waiting side reads them only after the signal.
            set { _returnPackage.ReturnValue = value; }
        }

        /// <summary>
        /// Gets or sets the FullSyncOverwriteOption enum value from client.
        /// </summary>
        public FullSyncOverwriteOption OverwriteSelection
        {
            get { return _returnPackage.OverwriteSelection; }
            // Stored in the shared package, so the waiting side reads what the client wrote.
            set { _returnPackage.OverwriteSelection = value; }
        }
    }
}
