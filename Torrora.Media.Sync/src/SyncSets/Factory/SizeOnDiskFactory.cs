using System.Collections.Generic;
using Torrora.Common.Filesystem;
using Torrora.Media.Sync.SyncProviders;
using Torrora.Media.Sync.SyncSets.Components;
using Torrora.Media.Sync.SyncSets.Components.Calculator;
using Torrora.Media.Sync.SyncSets.Components.Calculator.FileSize;

namespace Torrora.Media.Sync.SyncSets.Factory
{
    /// <summary>
    /// Factory class for creating sizeondisk calculator objects.
    /// </summary>
    public class SizeOnDiskFactory
    {
        /// <summary>
        /// Creates a size on disk calculator from the specified assigned paths and media file size calculator.
        /// </summary>
        /// <param name="assignedPaths">Paths to convert from source to destination.</param>
        /// <param name="calculator">A calculator that returns the file size of a media item.</param>
        /// <returns>Returns a new size on disk calculator object.</returns>
        public ISizeOnDiskCalculator Create(IDestinationAssignedPaths assignedPaths, IFileSizeCalculator calculator)
        {
            // These root folders become the only valid destinations for the filter, and the size
            // calculator needs them in its context.
            IList<IFolderPath> folders = assignedPaths.GetRootFolderPaths(false);

            // SizeInfoCache and Capability are left null, so the picture calculator cannot be used
            // with this context.
            ISyncSetContext context = new SyncSetContext
                                          {
                                              RootFolders = folders, 
                                              AssignedPaths = assignedPaths, 
                                              FileSizeCalculator = calculator
                                          };

            return new SizeOnDiskCalculator(context);
        }
    }
}
