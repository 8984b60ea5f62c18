/*
 * Passes on another SelectionChangedEventArgs while letting its selected, deselected and updated
 * items reach a listener only when the IContentCompatibility says they are compatible. Each of the
 * three overrides hands the original sequence to EnumerateFilteredContents. That filter is lazy,
 * so IsCompatible runs each time a result is enumerated rather than once when the wrapper is
 * built.
 */
using System;
using System.Collections.Generic;
using Torrora.Common.Utilities;

namespace Torrora.Media.Sync.SyncProviders
{
    internal sealed class CompatibleSelectionChangedEventArgs : SelectionChangedEventArgs
    {
        private readonly SelectionChangedEventArgs _originalArgs;
        private readonly IContentCompatibility _compatibility;

        internal CompatibleSelectionChangedEventArgs(SelectionChangedEventArgs originalArgs,
            IContentCompatibility compatibility)
        {
            Validate.ParamNotNull(originalArgs, "originalArgs");
            Validate.ParamNotNull(compatibility, "compatibility");
            _originalArgs = originalArgs;
            _compatibility = compatibility;
        }

        /// <summary>
        /// Added and removed items are not overridden, so AddedItems and RemovedItems read this
        /// wrapper's own lists, not those of originalArgs.
        /// </summary>
        public override IEnumerable<T> SelectedItems<T>()
        {
            Validate.AssertIsTrue<InvalidOperationException>(_originalArgs != null);
            return EnumerateFilteredContents(_originalArgs.SelectedItems<T>());
        }

        public override IEnumerable<T> DeselectedItem<T>()
        {
            Validate.AssertIsTrue<InvalidOperationException>(_originalArgs != null);
            return EnumerateFilteredContents(_originalArgs.DeselectedItem<T>());
        }

        public override IEnumerable<T> UpdatedItems<T>()
        {
            Validate.AssertIsTrue<InvalidOperationException>(_originalArgs != null);
            return EnumerateFilteredContents(_originalArgs.UpdatedItems<T>());
        }

        /// <summary>
        /// Items keep the original order, and an empty original sequence gives an empty result.
        /// </summary>
        private IEnumerable<T> EnumerateFilteredContents<T>(IEnumerable<T> originalContents) where T : class, IMediaItem
        {
            foreach (T item in originalContents)
            {
                if (_compatibility.IsCompatible(item))
                {
                    yield return item;
                }
            }
        }
    }
}
