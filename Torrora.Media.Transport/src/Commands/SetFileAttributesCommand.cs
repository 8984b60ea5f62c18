/*
 * Adds the given file attributes to one file or folder and reports the outcome as a status. A
 * missing path or an IO failure returns a status instead of throwing. The full path comes from
 * either a file location or a FolderLocation; any other kind of location is reported as a missing
 * file.
 */
using System;
using System.IO;
using Torrora.Common.Filesystem.StreamBuilders;

namespace Torrora.Media.Transport.Commands
{
    public class SetFileAttributesCommand : DataCommand
    {
        private readonly ILocation _location;
        private readonly FileAttributes _fileAttributes;

        /// <summary>
        /// No media item reference goes to the base. The cast picks the base constructor overload
        /// that takes an IMediaRef.
        /// </summary>
        public SetFileAttributesCommand(ILocation location, FileAttributes fileAttributes,
                                        DataTransportConnectionManager connectionManager)
            : base((IMediaRef)null, connectionManager)
        {
            _location = location;
            _fileAttributes = fileAttributes;
        }

        /// <summary>
        /// Gets the location to set file attributes to.
        /// </summary>
        public override ILocation LocationA
        {
            get { return _location; }
        }

        /// <summary>
        /// No destination location of interest for a Set File Attributes Command.
        /// </summary>
        public override ILocation LocationB
        {
            get
            {
                throw new NotSupportedException("There is no LocationB for the SetFileAttributes Command.");
            }
        }

        /// <summary>
        /// Execute the Set File Attributes Command.
        /// </summary>
        /// <returns>The status of the execute.</returns>
        public override DataTransportStatus Execute()
        {
            DataTransportStatus dataTransportStatus = new DataTransportStatus(DataTransportStatus.StatusMessage.Ok);

            Torrora.Common.Filesystem.IFullPath fullPath = null;
            // File locations are tried first. A location that is neither a file location nor a
            // FolderLocation leaves fullPath null.
            IFileLocation fileLocation = LocationA as IFileLocation;
            if (fileLocation != null)
            {
                fullPath = fileLocation.FilePath;
            }
            else
            { 
                FolderLocation folderLocation = LocationA as FolderLocation;
                if (folderLocation != null)
                {
                    fullPath = folderLocation.Location;
                }
            }

            if (fullPath != null)
            {
                try
                {
                    fullPath.AddPathAttributes(_fileAttributes);
                }
                catch (IOException)
                {
                    // Only an IOException becomes SystemIoError; any other exception from the
                    // attribute call reaches the caller.
                    dataTransportStatus = new DataTransportStatus(DataTransportStatus.StatusMessage.SystemIoError);
                }
            }
            else
            {
                // An unrecognised kind of location gets FileMissingWarning, the same status as a
                // missing file.
                dataTransportStatus = new DataTransportStatus(DataTransportStatus.StatusMessage.FileMissingWarning);
            }

            return dataTransportStatus;
        }
    }
}
