/*
 * Wraps a failure to read drive space, carrying a status code and the underlying exception next to
 * the message given to the base Exception.
 */
using System;
using Torrora.Common.Utilities;
using Torrora.Common.Filesystem;

namespace Torrora.Media.Device
{
    /// <summary>
    /// Exception for when the DriveSpace object has problems communicating
    /// with Win32 APIs.
    /// </summary>
    public class DriveSpaceAccessException : Exception
    {
        private DriveSpaceStatusMessage _status;
        private Exception _ex;

        /// <summary>
        /// Only the message goes to the base constructor, so InnerException stays null and the
        /// cause is read through OriginalException.
        /// </summary>
        public DriveSpaceAccessException(DriveSpaceStatusMessage status, String message, Exception ex): base(message)
        {
            _status = status;
            _ex = ex;
        }

        public DriveSpaceStatusMessage Status
        {
            get
            {
                return _status;
            }
        }

        public Exception OriginalException
        {
            get
            {
                return _ex;
            }
        }
    }
}
