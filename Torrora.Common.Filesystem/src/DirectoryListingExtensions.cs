/*
 * Merges two directory listings into a new one, keeping the first listing's entries in order and
 * appending only those files and folders of the second that the first lacks.
 */
namespace Torrora.Common.Filesystem
{
    using System.Linq;
    using System.Collections.Generic;

    public static class DirectoryListingExtensions
    {
        public static DirectoryListing Union(this DirectoryListing firstListing, DirectoryListing secondListing)
        {
            if(firstListing == null && secondListing != null)
            {
                return new DirectoryListing(secondListing);
            }

            var union = new DirectoryListing(firstListing);
            if(secondListing != null)
            {
                // Hash sets make each membership test constant time; duplicates within the second
                // listing itself are still appended, since only entries shared with the first are
                // filtered.
                var firstSetOfFiles   = new HashSet<string>(firstListing.Files);
                var firstSetOfFolders = new HashSet<string>(firstListing.Folders);

                ((List<string>)union.Files  ).AddRange(secondListing.Files  .Where(f => !firstSetOfFiles  .Contains(f)));
                ((List<string>)union.Folders).AddRange(secondListing.Folders.Where(f => !firstSetOfFolders.Contains(f)));
            }
            return union;
        }
    }
}
