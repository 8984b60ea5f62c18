using System.Collections.Generic;
using Torrora.Common.Utilities;
using Torrora.Common.Filesystem;

namespace Torrora.Media.Device
{
    /// <summary>
    /// Interface for components that generate paths depending on external factors.
    /// </summary>
    public interface IPathNamer
    {
        /// <summary>
        /// The result must not be any of unavailablePaths.
        /// </summary>
        IFullPath GenerateName(IFullPath desiredPath, IEnumerable<IFullPath> unavailablePaths);
        /// <summary>
        /// Lets a caller tell whether a path is a renamed form of the desired path.
        /// </summary>
        bool IsPathRenamedFrom(IFilePath actualPath, IFilePath desiredPath);
    }
}
