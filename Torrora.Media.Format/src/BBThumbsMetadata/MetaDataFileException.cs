using System;

namespace Torrora.Media.Format.BBThumbsMetadata
{
    /// <summary>
    /// Exception that indicates an error occurred dealing with the BBThumbs.dat metadata file
    /// </summary>
    public class MetaDataFileException : Exception
    {
        /// <summary>
        /// Standard exception constructor
        /// </summary>
        /// <param name="message">Exception message</param>
        public MetaDataFileException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Standard exception constructor
        /// </summary>
        /// <param name="message">Exception message</param>
        /// <param name="innerException">Containing exception</param>
        public MetaDataFileException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// Thrown for culture names that cannot be reduced to the four-letter form the file needs.
    /// </summary>
    internal class MetaDataLocaleException : MetaDataFileException
    {
        internal MetaDataLocaleException(string localeName) : base(
            string.Format("Unexpected locale string returned: {0}.  {1}{2}", localeName, "We don't know how to deal with locales that are not ",
                          "expressed in 5 character strings like en-US")) { }
    }

}
