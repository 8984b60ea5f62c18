namespace Torrora.Common.Filesystem
{
    using System.IO;

    /// <summary>
    /// The exception that is thrown when a path has an unknown character.
    /// </summary>
    /// <seealso cref="System.IO.IOException" />
    public class InvalidCharacterInPathException : IOException
    {
        /// <summary>
        /// Only a parameterless constructor exists, so the exception carries the default
        /// IOException message and no path.
        /// </summary>
        public InvalidCharacterInPathException()
        {
        }
    }
}
