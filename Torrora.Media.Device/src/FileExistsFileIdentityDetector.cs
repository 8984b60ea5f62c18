using Torrora.Common.Filesystem;

namespace Torrora.Media.Device
{
    /// <summary>
    /// Equivalent to the legacy convention of checking only the full path without any actual file contents.
    /// 
    /// This should be considered a stop gap race condition solution until legacy code is moved. 
    /// </summary>
    public class FileExistsFileIdentityDetector : IFileIdentityDetector
    {
        /// <summary>
        /// Any existing file at the desired path counts as the same file, and the actual path is
        /// ignored.
        /// </summary>
        public bool AreTheSame(IFilePath actualPath, IFilePath desiredPath)
        {
            return desiredPath.Exists;
        }
    }
}
