using System;

namespace Torrora.Common.Filesystem
{
    /// <summary>
    /// The default path format converter to use when two differing path formats are using in the same
    /// function.  This class has no side effects.
    /// </summary>
    class DefaultPathFormatConverter : IPathFormatConverter
    {
        /// <summary>
        /// Convert the path from one format to another.  Simply returns input in this case 
        /// as no conversion is required
        /// </summary>
        /// <param name="path">
        /// The path in input native format
        /// </param>
        /// <returns>
        /// The path in output native format
        /// </returns>
        public string ConvertTo(string path)
        {
            // Identity mapping, so ConvertBack(ConvertTo(p)) == p for any input, null included.
            return path;
        }

        /// <summary>
        /// Convert the path from one format to another.  Simply returns input in this case 
        /// as no conversion is required
        /// </summary>
        /// <param name="path">
        /// The path in input native format
        /// </param>
        /// <returns>
        /// The path in output native format
        /// </returns>
        public string ConvertBack(string path)
        {
            return path;
        }
    }
}
