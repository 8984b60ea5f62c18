using System.Collections.Generic;
using System;
using Torrora.Media.Common;

namespace Torrora.Media
{
	/// <summary>
	/// The result of adding a folder to the library.
	/// </summary>
    public class FsdsAddFolderResult : EventArgs
    {
        #region Fields

        private readonly IFsdsList _addedList;
        private readonly AddFolderFailureReason _failureReason;
        private readonly ILibraryFolder _folder;
        /// <summary>
        /// Starts empty for both success and failure, so it is never null.
        /// </summary>
        private readonly List<IFsdsFileItem> _fileItems = new List<IFsdsFileItem>();

        #endregion

        #region Constructor
        
        /// <summary>
        /// Success.
        /// </summary>
        /// <param name="addedList"></param>
        public FsdsAddFolderResult(IFsdsList addedList)
        {
            // A success result has a list and no folder.
            _addedList = addedList;
            _failureReason = AddFolderFailureReason.Success;
        }

        /// <summary>
        /// Failure.
        /// </summary>
        /// <param name="failureReason"></param>
        /// <param name="folder"></param>
        public FsdsAddFolderResult(AddFolderFailureReason failureReason, ILibraryFolder folder)
        {
            // A failure result has the folder and no list.
            _failureReason = failureReason;
            _folder = folder;
            FolderPath = folder.OriginalPath;
            _addedList = null;
        }

        /// <summary>A failure result that names the folder by its path (the media sync engine's folder checks).</summary>
        public FsdsAddFolderResult(AddFolderFailureReason failureReason, string folderPath)
        {
            _failureReason = failureReason;
            FolderPath = folderPath;
        }

        #endregion

        public string FolderPath { get; private set; }

        public ILibraryFolder Folder
        {
            get
            {
                return _folder;
            }
        }

        public IFsdsList AddedList
        {
            get { return _addedList; }
        }

        public AddFolderFailureReason FailureReason
        {
            get { return _failureReason; }
        }

        public List<IFsdsFileItem> FileItems
        {
            get { return _fileItems; }
        }
    }
}
