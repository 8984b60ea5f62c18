using Torrora.Common.Utilities;
using Torrora.Common.Filesystem;

namespace Torrora.Media.Device
{
    /// <summary>
    /// Interface for components that can detect the equality of paths.
    /// </summary>
    public interface IFileIdentityDetector
    {
        /// <summary>
        /// Paths can differ in text and still be the same file, so compare through this rather than
        /// by string.
        /// </summary>
        bool AreTheSame(IFilePath actualPath, IFilePath desiredPath);
    }
}
