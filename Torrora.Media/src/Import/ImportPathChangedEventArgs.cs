using System;

using Torrora.Common.Filesystem;

namespace Torrora.Media.Import
{
    /// <summary>
    /// Event information for changes to an import folder.
    /// </summary>
    public class ImportPathChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ImportPathChangedEventArgs" /> class.
        /// </summary>
        /// <param name="originalPath">The original path.</param>
        /// <param name="newPath">The new path.</param>
        /// <param name="mediaSource">The media source.</param>
        /// <param name="devicePin">The device pin.</param>
        public ImportPathChangedEventArgs(IFolderPath originalPath, IFolderPath newPath, MediaSource mediaSource, uint devicePin)
        {
            // OriginalPath is null the first time a path is set, since there was no earlier path.
            OriginalPath = originalPath;
            // NewPath may also be null, because the setter accepts a null value.
            NewPath = newPath;
            MediaSource = mediaSource;
            // The pin lets handlers tell which device's import folder changed when several devices
            // are connected.
            DevicePin = devicePin;
        }

        /// <summary>
        /// Gets or sets the original import path before being changed.
        /// </summary>
        public IFolderPath OriginalPath { get; set; }

        /// <summary>
        /// Gets or sets the new path after being changed.
        /// </summary>
        public IFolderPath NewPath { get; set; }

        /// <summary>
        /// Gets or sets the media source that owns this import path.
        /// </summary>
        public MediaSource MediaSource { get; set; }

        /// <summary>
        /// Gets or sets the device pin for the source device.
        /// </summary>
        public uint DevicePin { get; set; }
    }
}
