/*
 * Creates missing folders on demand and remembers the folders known to exist, so repeated requests
 * for the same path skip the filesystem check.
 */
namespace Torrora.Media.Transport.Commands
{
    #region usings

    using System;
    using System.Collections.Generic;
    using System.IO;
    using Torrora.Common.Filesystem;

    #endregion

    public class FolderExistenceCache
    {
        #region // ** fields **

        private readonly HashSet<IFolderPath> _existingFolderPaths = new HashSet<IFolderPath>();

        #endregion

        #region Public

        public void EnsureExists(IFolderPath folderPath)
        {
            if (_existingFolderPaths.Contains(folderPath))
            {
                return;
            }

            if (!folderPath.Exists)
            {
                IFolderPath parentFolder = folderPath.Parent;
                // A missing folder with no parent cannot be created, so the path is reported as
                // not found.
                if (parentFolder == null)
                {
                    throw new DirectoryNotFoundException(folderPath.ToString());
                }

                // Recursion creates missing ancestors first, from the top down, before this
                // folder.
                EnsureExists(parentFolder);
                folderPath.CreateDirectory();
            }
            _existingFolderPaths.Add(folderPath);
        }

        #endregion
    }
}
