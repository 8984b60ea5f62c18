/*
 * A per-folder list of documents in a docs library; child lists are made for subfolders, and
 * clones go through the private constructor.
 */
using Torrora.Common.Filesystem;
using Torrora.Media.FileSystem;
using Torrora.Media.Docs;

namespace Torrora.Media.Source.Docs
{
    public class DocsList : Torrora.Media.FileSystem.FsdsList, IDocsList 
    {
        public new IFsdsLibrary Owner
        {
            get { return base.Owner; }
        }

        private DocsList(DocsLibrary owner, IFsdsList docsListToClone)
            : base(owner, docsListToClone, true)
        {
        }

        public DocsList(IFsdsLibrary owner, ILibraryFolder folderPath, ILibraryFolder rootFolderPath, DocsList docsList, bool isLoaded)
            : base(owner, folderPath, rootFolderPath, docsList, isLoaded)
        {
        }

        public override IFsdsList GetClone()
        {
            return new DocsList(new DocsLibrary(Owner), this);
        }

        public override IFsdsList GetClone(IFsdsLibrary owner)
        {
            // The cast requires a DocsLibrary; any other library type throws InvalidCastException.
            return new DocsList((DocsLibrary) owner, this);
        }

        protected override IFsdsList CreateChildList(IFolderPath folderPath)
        {
            // The child's folder takes this list's folder as parent, keeps the same root and is
            // not loaded yet.
            return new DocsList(Owner, new LibraryFolder(folderPath, false, FolderPath), RootFolderPath, this, false);
        }
    }
}
