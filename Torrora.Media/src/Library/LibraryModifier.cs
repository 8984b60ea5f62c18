/*
 * Base for inspections run over the leaf media items of an IMediaItemProvider. Subclasses add
 * Modifier delegates to _modifiers; each reports whether it changed an item, and the results are
 * OR-ed so every modifier runs on every item. PerformFirstInspection inspects a whole provider.
 * ApplyInspections handles a replacement provider: items whose Id the old provider can't resolve
 * are inspected for the first time, while items that existed before receive the old item's results
 * through the PropertyCopier delegates in _copiers.
 */
#region

using System.Collections.Generic;
using System.Threading;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;

#endregion

namespace Torrora.Media.Library
{
    public abstract class LibraryModifier : ILibraryModifier
    {
        /// <summary>
        /// Inspects one item, possibly changing it, and returns true only if it made a change.
        /// </summary>
        protected delegate bool Modifier(IDiscreteMediaItem item, IMediaItemProvider provider);

        /// <summary>
        /// Carries earlier inspection results from an item of the old provider to the matching item
        /// of the new one.
        /// </summary>
        protected delegate void PropertyCopier(IMediaItem source, IMediaItem destination, IMediaItemProvider provider);


        protected readonly IList<Modifier> _modifiers;
        protected IList<PropertyCopier> _copiers;

        protected LibraryModifier()
        {
            _modifiers = new List<Modifier>();
            // Starts with the status copier; the field is protected and not readonly, so derived
            // classes can append to or replace the list.
            _copiers = new List<PropertyCopier> { MediaItemStatusCopier};
        }

        public bool PerformFirstInspection(IMediaItemProvider provider, CancellationToken cancellationToken)
        {
            bool changesMade = false;
            foreach (IDiscreteMediaItem item in provider.GetLeafMediaItems())
            {

                // Cancellation returns false even if earlier items were already changed, so a true
                // result means the whole pass ran and changed something.
                if (cancellationToken.IsCancellationRequested)
                {
                    return false;
                }
                if (PerformFirstInspection(item, provider))
                {
                    changesMade = true;
                }
            }
            return changesMade;
        }

        private bool PerformFirstInspection(IDiscreteMediaItem item, IMediaItemProvider provider)
        {
            bool changesMade = false;

            foreach (Modifier modifier in _modifiers)
            {
                // No short-circuit: every modifier runs even after an earlier one reported a
                // change.
                if (modifier(item, provider))
                {
                    changesMade = true;
                }
            }

            return changesMade;
        }


        public bool ApplyInspections(IMediaItemProvider oldProvider, IMediaItemProvider newProvider)
        {
            bool changesMade = false;
            foreach (IDiscreteMediaItem item in newProvider.GetLeafMediaItems())
            {
                // Matching is by Id alone; a null result means the item is new to this library and
                // gets a first inspection instead of a copy.
                IMediaItem oldItem = oldProvider[item.Id];

                if (oldItem == null)
                {
                    // first inspection
                    if (PerformFirstInspection(item, newProvider))
                    {
                        changesMade = true;
                    }
                }
                else
                {
                    // propagate inspection results from old items to new instances
                    CopyInspections(oldItem, item, newProvider);
                }
            }

            return changesMade;
        }

        private void CopyInspections(IMediaItem source, IMediaItem destination, IMediaItemProvider library)
        {
            foreach (PropertyCopier copier in _copiers)
            {
                copier(source, destination, library);
            }
        }

        private void MediaItemStatusCopier(IMediaItem sourceMediaItem, IMediaItem destinationMediaItem,
            IMediaItemProvider itemProvider)
        {
            var sourceItemStatus = sourceMediaItem as IMediaItemStatus;
            var destinationItemStatus = destinationMediaItem as IMediaItemStatus;
            if (sourceItemStatus != null && destinationItemStatus != null)
            {
                // Copies every public property of IMediaItemStatus from source to destination; the
                // check below may then override two of them.
                ObjectUpdater.UpdatePublicProperties(typeof(IMediaItemStatus), destinationItemStatus, sourceItemStatus);

                // Example: a copied InCloud status on an item whose path type is not Kindle
                // becomes Unknown for both existence and destination, while an item on a Kindle
                // path keeps InCloud.
                if ((sourceItemStatus.LastKnownExistenceStatus == MediaItemStatusExistence.InCloud) &&
                    (destinationMediaItem.Location.FullPath.PathType != PathType.Kindle))
                {   //a cloud status copied over from the previous provider is reset to unknown,
                    //so that the existence is inspected again for the new provider
                    destinationItemStatus.LastKnownExistenceStatus = MediaItemStatusExistence.Unknown;
                    destinationItemStatus.LastKnownDestinationStatus = MediaItemStatusDestination.Unknown;
                }
            }
        }
    }
}
