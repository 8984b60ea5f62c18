namespace Torrora.Common.Filesystem
{
    using System.IO;

    /// <summary>
    /// Represents an exception that is thrown when the file we are attempting
    /// to copy or move is currently locked by another process.
    /// </summary>
    /// <seealso cref="System.IO.IOException" />
    public class FileInUseException : IOException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FileInUseException" /> class.
        /// </summary>
        public FileInUseException(string message)
            : base(message)
        {
        }
    }
}
