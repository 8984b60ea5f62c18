using System;

namespace Torrora.Media.Device
{
    /// <summary>
    /// Event arguments carrying the information of a changed drive.
    /// </summary>
    public class DriveInfoChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DriveInfoChangedEventArgs"/> class.
        /// </summary>
        /// <param name="info">The info.</param>
        public DriveInfoChangedEventArgs(IDriveInfo info)
        {
            // The reference is kept as given; later changes to the drive show through this
            // argument.
            DriveInfo = info;
        }

        /// <summary>
        /// Gets a reference to the drive information object.
        /// </summary>
        /// <value>The drive info.</value>
        public IDriveInfo DriveInfo { get; private set; }
    }
}
