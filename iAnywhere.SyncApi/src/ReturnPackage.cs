namespace iAnywhere.SyncApi
{
    /// <summary>
    /// Base Class for return packages.  This class is used straight 
    /// internally and not as a base for anything else.
    /// </summary>
    internal class ReturnPackage
    {
        /// <summary>
        /// This holds a copy of the return value. Because SyncEventReturn is cast from the COM
        /// value elsewhere, changes here do not reach the caller's variable, even though it was
        /// passed by ref.
        /// </summary>
        private SyncEventReturn _returnValue;

        /// <summary>
        /// The ref modifier only reads the argument at construction time. Later updates go through
        /// ReturnValue, not the caller's variable.
        /// </summary>
        internal ReturnPackage(ref SyncEventReturn returnValue)
        {
            _returnValue = returnValue;
        }

        internal SyncEventReturn ReturnValue
        {
            set
            {
                _returnValue = value;
            }
            get
            {
                return _returnValue;
            }
        }
    }

    /// <summary>
    /// Return package for Assembly InteractiveSyncStartEvent
    /// calls.
    /// </summary>
    internal class FullSyncEventReturnPackage : ReturnPackage
    {
        private FullSyncOverwriteOption _overwriteOption;

        /// <summary>
        /// Both arguments are copied in when the object is built. The caller reads
        /// OverwriteSelection afterwards to learn the chosen option.
        /// </summary>
        internal FullSyncEventReturnPackage(ref SyncEventReturn returnValue, ref FullSyncOverwriteOption overwriteOption)
            : base(ref returnValue)
        {
            _overwriteOption = overwriteOption;
        }

        internal FullSyncOverwriteOption OverwriteSelection
        {
            set
            {
                _overwriteOption = value;
            }
            get
            {
                return _overwriteOption;
            }
        }
    }
}
