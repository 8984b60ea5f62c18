using System.Linq.Expressions;
using Torrora.Common.Utilities;

namespace Torrora.Media.Device
{
    /// <summary>
    /// Extension methods for IGallaViaDriveInfo
    /// </summary>
    public static class GallaViaDriveInfoExtensions
    {
        /// <summary>
        /// These fixed strings are returned as they stand; nothing here looks them up in localized
        /// resources.
        /// </summary>
        private const string Internal = "Internal";
        private const string MediaCard = "MediaCard";

        /// <summary>
        /// Gets the <see cref="IDriveInfo"/> drive description.
        /// </summary>
        /// <param name="info">This IGallaViaDriveInfo.</param>
        /// <returns>String containing the localized drive description.</returns>
        public static string GetDriveDescription(this IGallaViaDriveInfo info)
        {
            // Any drive that is not internal is reported as a media card.
            return info.Internal ? Internal : MediaCard;
        }
    }
}
