/*
 * Counts copied, deleted and imported entries for one media source, split into media items and
 * media providers. The counts start at zero and change only through the three increment methods,
 * which sort each entry by its type.
 */
using System;

// ReSharper disable once CheckNamespace
namespace Torrora.Media.CommandRunner
{
    public class SyncTotals
    {
        public SyncTotals()
        {
            CopiedItemCount = 0;
            CopiedItemProviderCount = 0;
            DeletedItemCount = 0;
            DeletedItemProviderCount = 0;
            ImportedItemCount = 0;
            ImportedItemProviderCount = 0;
        }

        #region Sync totals

        public int CopiedItemCount { get; private set; }

        public int CopiedItemProviderCount { get; private set; }

        public int DeletedItemCount { get; private set; }

        public int DeletedItemProviderCount { get; private set; }

        /// <summary>
        ///   This count refers to the number of media items imported into the common library from an iPod.
        /// </summary>
        public int ImportedItemCount { get; private set; }

        /// <summary>
        ///   This count refers to the number of media providers imported into the common library from an iPod.
        /// </summary>
        public int ImportedItemProviderCount { get; private set; }
        #endregion

        #region Methods

        /// <summary>
        /// The provider check comes first, so a type assignable to both IMediaProviderRef and
        /// IMediaItemRef counts as a provider only; a type assignable to neither, or a null type,
        /// changes no count.
        /// </summary>
        public void CopiedOne(Type itemType)
        {
            if (typeof (IMediaProviderRef).IsAssignableFrom(itemType))
            {
                CopiedItemProviderCount++;
            }
            else if (typeof (IMediaItemRef).IsAssignableFrom(itemType))
            {
                CopiedItemCount++;
            }
        }

        /// <summary>
        /// Same classification as CopiedOne, applied to deletions.
        /// </summary>
        public void DeletedOne(Type itemType)
        {
            if (typeof (IMediaProviderRef).IsAssignableFrom(itemType))
            {
                DeletedItemProviderCount++;
            }
            else if (typeof (IMediaItemRef).IsAssignableFrom(itemType))
            {
                DeletedItemCount++;
            }
        }

        /// <summary>
        /// Same classification as CopiedOne, applied to imports.
        /// </summary>
        public void ImportedOne(Type itemType)
        {
            if (typeof (IMediaProviderRef).IsAssignableFrom(itemType))
            {
                ImportedItemProviderCount++;
            }
            else if (typeof (IMediaItemRef).IsAssignableFrom(itemType))
            {
                ImportedItemCount++;
            }
        }

        /// <summary>
        /// Adds all six counters, items and providers alike; for example 3 copied items, 1 copied
        /// provider and 2 deleted items give 6.
        /// </summary>
        public int TotalSyncCount
        {
            get
            {
                return CopiedItemCount + CopiedItemProviderCount +
                       DeletedItemCount + DeletedItemProviderCount +
                       ImportedItemCount + ImportedItemProviderCount;
            }
        }

        #endregion

    }
}
