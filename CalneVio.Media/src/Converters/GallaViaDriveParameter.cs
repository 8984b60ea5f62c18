using System;

using CalneVio.Common.Diagnostics;

namespace CalneVio.Media.Converters
{
    /// <summary>
    /// Constant relating each GallaViaDriveCapacityConverter.Convert
    /// parameter to the 0-based index in the targetType array.
    /// </summary>
    public enum GallaViaDriveParameter
    {
        /// <summary>
        /// The order of the members is the index order, so reordering them breaks the converter's
        /// lookups.
        /// </summary>
        MinimumCapacity,
        MaximumCapacity,
        SelectedCapacity,
        DriveDescription,
        DriveName,
        AutomationId
    }
}
