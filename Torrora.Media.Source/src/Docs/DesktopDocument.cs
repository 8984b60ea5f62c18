/*
 * A file-system library item that is also an IDocument, created only inside this assembly; all
 * construction work is passed to the base file item.
 */
using Torrora.Common.Filesystem;
using Torrora.Media.Docs;
using Torrora.Media.FileSystem;

namespace Torrora.Media.Source.Docs
{
    public class DesktopDocument : Torrora.Media.FileSystem.FsdsFileItem, IDocument
    {
        public long Filesize { get; private set; }

        internal DesktopDocument(IMediaItemProvider owner, IFilePath filePath, ILibraryFolder parentFolder, IntegerFsdsFileItemId id)
            : base(owner, filePath, parentFolder, id)
        {
        }
    }
}
