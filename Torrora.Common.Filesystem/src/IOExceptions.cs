/*
 * IOException types for a drive or file system that is not ready; the parameterless
 * DriveNotReadyException supplies a default message.
 */
using System.IO;


namespace Torrora.Common.Filesystem
{
    public class DriveNotReadyException : IOException
    {
        #region Constructor

        public DriveNotReadyException()
            : base("Drive was not ready.")
        {
        }

        public DriveNotReadyException(string reason)
            : base(reason)
        {
        }
        
        #endregion Constructor
    }


    public class FileSystemNotReadyException : DriveNotReadyException
    {
        public FileSystemNotReadyException(string reason)
            : base(reason)
        {
        }
    }
}
