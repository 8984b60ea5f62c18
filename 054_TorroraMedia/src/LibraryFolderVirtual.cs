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

        public IEnumerable<IFilePath> VirtualChildren
        {
            get;
            private set;
        }
    }
}
