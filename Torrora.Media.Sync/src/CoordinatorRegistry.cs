/*
 * Builds one FsdsServiceCoordinator for pictures and one for videos, each pairing the sync service
 * with the import service of that media kind taken from the ServiceRegistry. Each coordinator is
 * stored under both of its service types, so a lookup by either the sync or the import service
 * type returns the same shared instance.
 */
#region Namespaces

using System;
using System.Collections.Generic;

#endregion

namespace Torrora.Media.Sync
{
    /// <summary>
    /// This class registers all the coordinators
    /// </summary>
    internal class CoordinatorRegistry
    {
        private readonly IDictionary<Type, FsdsServiceCoordinator> _coordinators;
        private readonly ServiceRegistry _serviceRegistry;

        /// <summary>
        /// The constructor for this class.
        /// </summary>
        internal CoordinatorRegistry(ServiceRegistry serviceRegistry)
        {
            _serviceRegistry = serviceRegistry;               
            _coordinators = new Dictionary<Type, FsdsServiceCoordinator>();
            InitializeCoordinators();
        }

        /// <summary>
        /// Only the four service types registered in InitializeCoordinators resolve; any other T
        /// makes the dictionary throw KeyNotFoundException.
        /// </summary>
        internal FsdsServiceCoordinator GetServiceCoordnator<T>()
        {
            return _coordinators[typeof(T)];
        }

        private void InitializeCoordinators()
        {
            // Picture
            FsdsServiceCoordinator psiCoordinator = new FsdsServiceCoordinator(
                _serviceRegistry.GetService<PictureSyncService>(),
                _serviceRegistry.GetService<PictureImportService>());

            _coordinators.Add(typeof(PictureSyncService), psiCoordinator);
            _coordinators.Add(typeof(PictureImportService), psiCoordinator);

            // Video
            FsdsServiceCoordinator vsiCoordinator = new FsdsServiceCoordinator(
                _serviceRegistry.GetService<VideoSyncService>(),
                _serviceRegistry.GetService<VideoImportService>());

            _coordinators.Add(typeof(VideoSyncService), vsiCoordinator);
            _coordinators.Add(typeof(VideoImportService), vsiCoordinator);
        }
    }
}
