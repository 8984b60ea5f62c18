using System;
using System.IO;
using System.Runtime.InteropServices;

using CalneVio.Services.Common;
using CalneVio.Services.QNXDevice.HttpControlChannel;
using CalneVio.Services.Device;

namespace CalneVio.Services.QNXDevice
{
    /// <summary>
    /// Progressive event for collecting the device logs which marshaled the progress
    /// of gathering logs and writing to the file
    /// </summary>
    public partial class DownloadLogsProgress : IProgressInformation, ITorroraTabletOutputStm
    {
        private UInt64 _totalBytes;
        private UInt64 _currentBytes;
        private string _description;
        private string _descriptionSubTask;
        private string _displayName;
        private IDeviceDownloadLogsEventHandler _eventHandler;

        /// <summary>
        /// totalBytes is only a starting value; Write adds every chunk size on top of it.
        /// </summary>
        public DownloadLogsProgress(UInt64 totalBytes, IDeviceDownloadLogsEventHandler eventHandler )
        {
            _totalBytes = totalBytes;
            _currentBytes = 0;
            _eventHandler = eventHandler;
            _description = string.Empty;
            _descriptionSubTask = string.Empty;
            _displayName = string.Empty;
        }

        #region ITorroraTabletOutputStm
        /// <summary>
        /// This method exists for compabitility with downloading debug information from Tablets.
        /// This method is no implemented, because it will never be called during log collection
        /// because the method we use is UInt64 Write (byte[] chunk, int chunkSize, UInt64 streamSize)
        /// </summary>
        /// <param name="s"></param>
        /// <param name="n"></param>
        /// <returns></returns>
        public virtual bool Write(Stream s, Int64 n)
        {
            // Always reports failure; log collection goes through the byte-array overload below.
            return false;
        }

        /// <summary>
        /// This method is called at the completion of each portion of contents transfer
        /// </summary>
        /// <param name="chunk"></param>
        /// <param name="chunkSize"></param>
        /// <param name="streamSize"></param>
        /// <returns></returns>
        public virtual bool Write(byte[] chunk, int chunkSize, [MarshalAs(UnmanagedType.I8)] Int64 streamSize)
        {
            // Each chunk raises both the total and the current count by chunkSize, so the two stay
            // equal apart from the starting total; streamSize is not read.
            UInt64 chunkToAdd = (UInt64)chunkSize;
            _totalBytes += chunkToAdd;
            _currentBytes += chunkToAdd;
            // return false if user cancels process
            return _eventHandler.DeviceLogsProgress(this);
        }
        #endregion

        #region IProgressInformation

        //	Description
        // 		This description is presented in the progress window. Use this to provide full 
        // 		descriptions--but there is no limit on length.
        public virtual string Description
        {
            get
            {
                return (_description);
            }
            set
            {
                _description = value;
            }
        }

        //	IsIncrementalProgressAvailable
        //		Return true if this event can do progress. Set to false if only a progress bar can be shown.
        public virtual bool IsIncrementalProgressAvailable
        {
            get
            {
                return true;
            }
        }

        //	DescriptionSubTask
        // 		This description is presented in the progress window in the sub-task region.
        // 		Recommend providing short "descriptive" or "state" information to provide che
        // 		the continuing context
        public virtual string DescriptionSubTask
        {
            get
            {
                // The setter discards its value and the getter always returns empty, so the field
                // set in the constructor is never read here.
                return (string.Empty);
            }
            set
            {
            }
        }

        //	Description.
        //		This value MUST be a real value or <  0.0F if this event is not capable of incremental progress.
        public virtual float ProgressSubTask
        {
            get
            {
                // Always 0, with IsIncrementalProgressSubTaskAvailable false to match.
                return 0;
            }
        }

        //	IsIncrementalSubTaskProgressAvailable
        //		Return true if this event can do progress on sub-sub-tasks.
        public virtual bool IsIncrementalProgressSubTaskAvailable
        {
            get
            {
                return false;
            }
        }
        #endregion
    }
}
