/*
 * Brings the shared folders registered for one remote file access category into line with a given
 * set of folder paths. The work runs on a background task, so the call returns before any change
 * is made. Failures are written to the log rather than reported to the caller.
 */
namespace Torrora.Media.FileSystem
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using Torrora.Application.Logging;
    using Torrora.Application.Utilities.Constants;
    using Torrora.Common.Filesystem;
    using CalneVio.Services.Interfaces;
    
    public class RemoteConfigurationUpdater
    {
        private readonly IRemoteFileAccessConfiguration _remoteFileAccessConfiguration;

        private readonly RemoteFileAccessCategory _fileAccessCategory;

        public RemoteConfigurationUpdater(IRemoteFileAccessConfiguration remoteFileAccessConfiguration, RemoteFileAccessCategory fileAccessCategory)
        {
            _remoteFileAccessConfiguration = remoteFileAccessConfiguration;
            _fileAccessCategory = fileAccessCategory;
        }

        public void RefreshRemoteFileAccessFolders(IEnumerable<IFolderPath> folderPaths)
        {
            // The caller gets no handle to the task; folderPaths is enumerated on the task thread
            // after this method returns, so changes made to it in the meantime are seen by the
            // task.
            Task.Factory.StartNew(
                () =>
                    {
                        try
                        {
                            var existingAccessibleFolders = this._remoteFileAccessConfiguration.GetSharedFolders(
                                this._fileAccessCategory) ?? new List<IFolderPath>();
                            // A null result from GetSharedFolders counts as no shared folders.
                            // Paths in the input that are not yet shared are added, and shared
                            // paths missing from the input are removed: for example, input {A, B}
                            // with shared {B, C} adds A and removes C.
                            var foldersToAdd = folderPaths.Except(existingAccessibleFolders).ToList();
                            var foldersToRemove = existingAccessibleFolders.Except(folderPaths).ToList();
                            foreach (var folderToAdd in foldersToAdd)
                            {
                                _remoteFileAccessConfiguration.AddSharedFolder(this._fileAccessCategory, folderToAdd);
                            }

                            foreach (var folderToRemove in foldersToRemove)
                            {
                                _remoteFileAccessConfiguration.RemoveSharedFolder(this._fileAccessCategory, folderToRemove);
                            }

                            // Reached only if every add and remove succeeded; an exception skips
                            // it and goes to the log.
                            _remoteFileAccessConfiguration.ApplyChanges();
                        }
                        catch (Exception ex)
                        {
                            LogManager.FENRETOLogger.WriteExceptionToLog(ex, LogConstants.LOG_ID_UBER_DEBUG);
                        }
                    });
        }
    }
}
