using System.Collections.Generic;
using Torrora.Common.Filesystem;
using Torrora.Media.Common;

namespace Torrora.Media
{
    /// <summary>
    /// A folder shown for a device, with explicit children; its list id comes from the pin and the
    /// path.
    /// </summary>
    public class LibraryFolderVirtual : LibraryFolder
    {
        public LibraryFolderVirtual(uint pin, IFolderPath folderPath,
            IEnumerable<IFilePath> virtualChildren)
            : base(folderPath, true, null, 
                IntegerFsdsListId.GetIntegerMediaVirtualFolderListId(pin, folderPath))
        {
            IsVirtual = true;
            // Copies the children so later changes to the caller's sequence don't affect the
            // folder.
            VirtualChildren = new List<IFilePath>(virtualChildren);
            // Set after the base constructor, which cleared the root flag.
            _isRootListFolder = true;
        }

        /// <summary>
        /// A virtual folder with no children, named by the list it stands for (the all-items list).
        /// It is not on disk: its path, the name under the drive root, only makes the list id.
        /// </summary>
        public LibraryFolderVirtual(uint pin, string name)
            : this(pin, new FolderPath(System.IO.Path.Combine(System.IO.Path.GetPathRoot(System.IO.Path.GetTempPath()), name)), new IFilePath[0])
        {
        }

        public IEnumerable<IFilePath> VirtualChildren
        {
            get;
            private set;
        }
    }
}
