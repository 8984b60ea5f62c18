/*
 * Splits source file items into those the desktop content reports as present and those it does
 * not, using the same test for both, so each item falls into exactly one result.
 */
using System.Collections.Generic;
using System.Linq;

namespace Torrora.Media.Sync.SyncProviders.Desktop.Source
{
    internal class DesktopMediaContentHelper
    {
        internal static IEnumerable<IFsdsFileItem> FindUnmanagedItems(DesktopMediaContent content, IEnumerable<IFsdsFileItem> sourceItems)
        {
            // A null content or item sequence gives an empty list rather than throwing.
            if (content == null || sourceItems == null)
            {
                return new List<IFsdsFileItem>();
            }

            // Where is lazy, so presence is checked when the caller enumerates, not here.
            return sourceItems.Where(item => !content.IsMediaItemPresent(item.Id, true));
        }

        internal static IEnumerable<IFsdsFileItem> FindManagedItems(DesktopMediaContent content, IEnumerable<IFsdsFileItem> sourceItems)
        {
            if (content == null || sourceItems == null)
            {
                return new List<IFsdsFileItem>();
            }

            return sourceItems.Where(item => content.IsMediaItemPresent(item.Id, true));
        }
    }
}
