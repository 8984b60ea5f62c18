/*
 * Picks a random subset of candidate media items until a capacity manager says the device is full,
 * and returns them keyed by id. DetermineAutofillCandidateList builds the pool first, either from
 * compatible library items that are not selected or from compatible selected items, depending on
 * the capacity manager's AutofillSelectionType. AutofillSelection then draws from that pool with a
 * partial in-place shuffle. The chooser may veto draws, and the capacity manager decides when to
 * stop and whether each item fits.
 */
using System;
using System.Collections.Generic;
using Torrora.Common.Utilities;
using Torrora.Media.Common;
using Torrora.Media.Sync.SyncProviders;

namespace Torrora.Media.Sync.SyncControllers
{
    internal static class AutofillSelectionStrategy
    {
        #region methods

        internal static IDictionary<IntegerMediaId, TItem> AutofillSelection<TItem>(
            IAutofillChooser<TItem> chooser,
            IAutofillCapacityManager<TItem> capacityManager,
            IContentCompatibility compatibility,
            IList<TItem> selectedItems,
            IMediaLibrary mediaLibrary) where TItem : class, IMediaItem
        {
            Validate.ParamNotNull(selectedItems, "selectedItems");
            Validate.ParamNotNull(mediaLibrary, "mediaLibrary");
            Validate.ParamNotNull(chooser, "chooser");
            Validate.ParamNotNull(compatibility, "compatibility");

            // The candidate list is a new List built here, so the swaps below reorder only this
            // copy and never the caller's selectedItems.
            var candidateList = DetermineAutofillCandidateList(mediaLibrary, selectedItems, compatibility,
                capacityManager.AutofillSelectionType);
            // The chooser is initialized with the whole pool before any draw, because IsAcceptable
            // is asked about individual items from it.
            chooser.Initialize(candidateList);

            IDictionary<IntegerMediaId, TItem> autofillSelection = new Dictionary<IntegerMediaId, TItem>();

            var randomGenerator = new Random();
            var leftBoundary = 0;
            // Candidates at indexes [0, leftBoundary) are already taken; draws come only from
            // [leftBoundary, rightBoundary).
            var rightBoundary = candidateList.Count;

            while (leftBoundary < rightBoundary)
            {
                int attemptCount = 0;
                int chosenItemIndex;
                TItem chosenItem;
                //select randomly from between [leftBoundary, rightBoundary)
                do
                {
                    chosenItemIndex = randomGenerator.Next(leftBoundary, rightBoundary);
                    chosenItem = candidateList[chosenItemIndex];
                    ++attemptCount;
                } while (!chooser.IsAcceptable(chosenItem) && attemptCount <= 5);

                // Swapping the drawn item into leftBoundary keeps taken items in the prefix.
                // Example: with 4 candidates, drawing index 2 swaps it to index 0; if it fits,
                // leftBoundary becomes 1 and the next draw is from [1, 4).
                candidateList[chosenItemIndex] = candidateList[leftBoundary];
                candidateList[leftBoundary] = chosenItem;

                bool mediaFits;
                // Reaching capacity ends the whole selection at once, even if other candidates
                // could still fit.
                if (capacityManager.IsCapacityReached(chosenItem, out mediaFits))
                {
                    break;
                }
                // An item that does not fit is not consumed; it stays inside the draw range, and
                // the loop draws again.
                if (mediaFits)
                {
                    // Dictionary.Add throws if two candidates share an id, for example when the
                    // same item appears twice in selectedItems.
                    autofillSelection.Add((IntegerMediaId)chosenItem.Id, chosenItem);
                    ++leftBoundary;
                }
            }

            return autofillSelection;
        }

        private static List<T> DetermineAutofillCandidateList<T>(IMediaLibrary mediaLibrary, IList<T> selectedItems,
            IContentCompatibility compatibility, AutofillSelectionType selectionType) where T : class, IMediaItem
        {
            var candidateList = new List<T>();
            if (selectionType == AutofillSelectionType.AutofillNonSelectedItems)
            {
                // add to the candidate list only those items that are compatible and not already selected
                foreach (var item in mediaLibrary.GetMediaItems<T>())
                {
                    // Contains on an IList is a linear scan, so building this pool costs library
                    // size times selection size.
                    if (compatibility.IsCompatible(item) && !selectedItems.Contains(item))
                    {
                        candidateList.Add(item);
                    }
                }
            }
            else
            {
                // autofill selected items so add to the candidate list all selected items that are compatible
                foreach (var item in selectedItems)
                {
                    if (compatibility.IsCompatible(item))
                    {
                        candidateList.Add(item);
                    }
                }
            }
            return candidateList;
        }

        #endregion
    }//end of class
}//end of namespace
