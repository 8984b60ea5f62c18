using System;

namespace CalneVio.Services.FileSystem
{
    /// <summary>
    /// This exception indicates that an attempted operation on <c>IFileSystem</c> has not yet been implemented, and
    /// is directly tied to <c>DftpFileSystem</c>.
    /// </summary>
    public class DftpNotImplementedException : Exception
    {
        /// <summary>
        /// Create a new not-implemented exception with a default message for the user.
        /// </summary>
        public DftpNotImplementedException()
        : base("The attempted operation cannot be completed in DFTP mode.")
        { }
    }
}
