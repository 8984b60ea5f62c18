using System.Collections.Generic;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Media.Music;

namespace Torrora.Media.Sync.SyncSets.Components.Filter.Music
{
    /// <summary>
    /// A composite filter that filters out duplicate album art entries.
    /// </summary>
    public sealed class SyncSetAlbumArtFilter : ISyncSetFilter<IMusicTrack>
    {
        private ISyncSetFilter<IMusicTrack> _parentFilter;
        private IAlbumArtCandidates _candidates;

        /// <summary>
        /// Instantiates a new instance of the <see cref="SyncSetAlbumArtFilter"/> class
        /// </summary>
        /// <param name="parentFilter">The inner filter to delegate to.</param>
        /// <param name="candidates">A container that encapsulates the rules for evaluating tracks.</param>
        public SyncSetAlbumArtFilter(ISyncSetFilter<IMusicTrack> parentFilter, IAlbumArtCandidates candidates)
        {
            Validate.ParamNotNull(parentFilter, "parentFilter");
            Validate.ParamNotNull(candidates, "candidates");

            _parentFilter = parentFilter;
            _candidates = candidates;
        }

        /// <summary>
        /// Get's an enumerable collection of matches for a music track when
        /// adding the item.
        /// </summary>
        /// <param name="track">A track to match and filter.</param>
        /// <returns>An enumerable collection of music tracks.</returns>
        public IEnumerable<IMusicTrack> ApplyOnAddition(IMusicTrack track)
        {
            // Only the first track added for an album passes through. Later tracks on the same
            // album only raise its reference count.
            foreach (IMusicTrack filteredTrack in _parentFilter.ApplyOnAddition(track))
            {
                if (_candidates.TryAddAlbumForTrack(filteredTrack))
                {
                    yield return filteredTrack;
                }
            }
        }

        /// <summary>
        /// Get's an enumerable collection of matches for a music track when
        /// removing the item.
        /// </summary>
        /// <param name="track">A track to remove and filter.</param>
        /// <returns>An enumerable collection of music tracks.</returns>
        public IEnumerable<IMusicTrack> ApplyOnRemoval(IMusicTrack track)
        {
            foreach (IMusicTrack filteredTrack in _parentFilter.ApplyOnRemoval(track))
            {
                IMusicTrack referenceTrack;
                // Only the removal of the last reference yields anything, and what is yielded is
                // the track stored when the album was first added. That is the same key that was
                // added to the items set.
                if (_candidates.TryRemoveAlbumForTrack(filteredTrack, out referenceTrack))
                {
                    yield return referenceTrack;
                }
            }
        }

        /// <summary>
        /// Resets the filter to its original state clearing all collected data.
        /// </summary>
        public void Reset()
        {
            // The candidates are cleared before the parent filter is reset, so both start empty
            // together.
            _candidates.Clear();
            _parentFilter.Reset();
        }

        /// <summary>
        /// Clones the filter including all intermediate state.
        /// </summary>
        /// <returns>A deep copy/clone of the filter.</returns>
        public ISyncSetFilter<IMusicTrack> Clone()
        {
          // Both the parent filter and the candidate counts are cloned, so the copy can change
          // without affecting this filter.
          return new SyncSetAlbumArtFilter(this._parentFilter.Clone(), this._candidates.Clone());
        }

        /// <summary>
        /// Clones the filter without any intermediate state.
        /// </summary>
        /// <returns>A pristine filter like newly instantiated.</returns>
        public ISyncSetFilter<IMusicTrack> GetEmptyCopy()
        {
          return new SyncSetAlbumArtFilter(this._parentFilter.GetEmptyCopy(), this._candidates.GetEmptyCopy());
        }
    }
}
