/*
 * Keeps a two-way index between item ids and match signatures, so an item can be found by
 * signature and removed by id alone. Every method takes the same lock, so the two dictionaries
 * change together; UpdateItem calls RemoveItem and AddItem while already holding the lock, which a
 * C# lock allows on the same thread.
 */
using System.Collections.Generic;

namespace Torrora.Media
{
    public class MediaItemMatchIndexer<T> where T : IMediaItem, IMatchableMediaItem
    {
        private readonly object _matchingLock = new object();

        /// <summary>
        /// Id to signature map, needed so RemoveItem can find the signature entry when only the id
        /// is known.
        /// </summary>
        private readonly Dictionary<IMediaRef, IMatchSignature> _fileIdsToMatchIds = new Dictionary<IMediaRef, IMatchSignature>();
        private readonly Dictionary<IMatchSignature, T> _matchIdsToItems = new Dictionary<IMatchSignature, T>();

        public bool TryFindMatch(IMatchableMediaItem mediaItem, out T matchingItem)
        {
            lock (_matchingLock)
            {
                // Looks up by the given item's signature only; the item itself does not have to be
                // in the index.
                return _matchIdsToItems.TryGetValue(mediaItem.MatchSignature, out matchingItem);
            }
        }

        public void AddItem(T mediaItem)
        {
            lock (_matchingLock)
            {
                var matchSignature = mediaItem.MatchSignature;
                // Indexer assignment overwrites, so a second item with the same signature replaces
                // the first one in the signature map.
                _fileIdsToMatchIds[mediaItem.Id] = matchSignature;
                _matchIdsToItems[matchSignature] = mediaItem;
            }
        }

        public void RemoveItem(IMediaRef itemId)
        {
            lock (_matchingLock)
            {
                IMatchSignature matchSignature;
                // An unknown id is ignored and nothing changes.
                if (_fileIdsToMatchIds.TryGetValue(itemId, out matchSignature))
                {
                    _matchIdsToItems.Remove(matchSignature);
                    _fileIdsToMatchIds.Remove(itemId);
                }
            }
        }

        public void UpdateItem(T mediaItem)
        {
            lock (_matchingLock)
            {
                // Removing by id first drops the entry under the old signature, so a changed
                // signature leaves no stale lookup behind.
                RemoveItem(mediaItem.Id);
                AddItem(mediaItem);
            }
        }
    }
}
