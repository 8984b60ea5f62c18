/*
 * This is an immutable set of three deletion flags, available only through the named presets
 * because the constructor is private. The public properties turn the stored negative flags into
 * positive questions.
 */
namespace Torrora.Common.Filesystem
{
    public sealed class FolderDeleteOptions
    {
        private readonly bool _emptyOnly;
        private readonly bool _forceDelete;
        private readonly bool _shallow;

        /// <summary>
        /// The arguments are in constructor order (shallow, emptyOnly, forceDelete), not field
        /// order. For example, ShallowFiles (true, false, true) means no recursion, non-empty
        /// folders allowed, and ForceDeletionAttributes set.
        /// </summary>
        public static readonly FolderDeleteOptions AllDeleteableFilesAndFolders = new FolderDeleteOptions(false, false, false);
        public static readonly FolderDeleteOptions AllEmptyDeletableFolders = new FolderDeleteOptions(false, true, false);
        public static readonly FolderDeleteOptions AllEmptyFolders = new FolderDeleteOptions(false, true, true);
        public static readonly FolderDeleteOptions AllFilesAndFolders = new FolderDeleteOptions(false, false, true);
        public static readonly FolderDeleteOptions OnlyIfEmpty = new FolderDeleteOptions(true, true, true);
        public static readonly FolderDeleteOptions OnlyIfEmptyAndDeletable = new FolderDeleteOptions(true, true, false);
        public static readonly FolderDeleteOptions ShallowDeletableFiles = new FolderDeleteOptions(true, false, false);
        public static readonly FolderDeleteOptions ShallowFiles = new FolderDeleteOptions(true, false, true);

        private FolderDeleteOptions(bool shallow, bool emptyOnly, bool forceDelete)
        {
            _shallow = shallow;
            _emptyOnly = emptyOnly;
            _forceDelete = forceDelete;
        }

        public bool RecurseSubDirectories
        {
            // RecurseSubDirectories is the inverse of shallow, so only the four presets built with
            // shallow false recurse.
            get { return !_shallow; }
        }

        public bool DeleteNonEmptyFolders
        {
            // DeleneNonEmptyFolders is the inverse of emptyOnly, so OnlyIfEmpty and the other
            // emptyOnly presets return false.
            get { return !_emptyOnly; }
        }

        public bool ForceDeletionAttributes
        {
            get { return _forceDelete; }
        }
    }
}
