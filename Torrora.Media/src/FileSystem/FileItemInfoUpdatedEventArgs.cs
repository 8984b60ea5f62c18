using System;

namespace Torrora.Media.FileSystem
{
    /// <summary>
    /// A class containing info about a <see cref="IFileItem"/> and 
    /// its containing <see cref="IFsdsList"/>'s updated information from 
    /// a background thread.
    /// </summary>
    public class FileItemInfoUpdatedEventArgs : EventArgs
    {
        /// <summary>
        /// The list argument is stored as List, whatever kind of list it is.
        /// </summary>
        public FileItemInfoUpdatedEventArgs(IFsdsFileItem fileItem, IFsdsList videoList,
            FileInfoStatus fileInfoStatus)
        {
            FileItem = fileItem;
            List = videoList;
            FileInfoStatus = fileInfoStatus;
        }

        /// <summary>
        /// Gets the updated <see cref="IFileItem"/>.
        /// </summary>
        public IFsdsFileItem FileItem
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the updated <see cref="IFsdsList"/>.
        /// </summary>
        public IFsdsList List
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets an object containing the status of the <see cref="IFileItem"/>'s updated info.
        /// </summary>
        public FileInfoStatus FileInfoStatus
        {
            get;
            private set;
        }
    }
}
