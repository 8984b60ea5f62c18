/*
 * Compares an old and a new list provider and reports the change as one event-args object. After
 * the null cases, it counts item ids per list with GetIndexedMediaItems and stores each id's count
 * difference on a single ListStructureChange.
 */
namespace Torrora.Media.Source {
	/// <summary>
	/// This class detects differences between 2 different lists.
	/// </summary>
	public class FsdsLibraryChangeDetector : ILibraryChangeDetector {
		/// <inheritdoc/>
		public Torrora.Media.Library.LibraryStructureChangeEventArgs Diff(IMediaItemProvider theOldList, IMediaItemProvider theNewList) {
			// Explicit casts: a provider that is not an IFsdsList throws InvalidCastException,
			// while null passes on to the checks below.
			var oldFileSystemBasedList = (IFsdsList) theOldList;
			var newFileSystemBasedList = (IFsdsList) theNewList;

			var result = new LibraryStructureChangeEventArgs();

			result.OldProvider = oldFileSystemBasedList;
			result.UpdatedProvider = newFileSystemBasedList;

			ListStructureChange change;

			if(newFileSystemBasedList == oldFileSystemBasedList) {
				change = new ListStructureChange();
				change.ListId = oldFileSystemBasedList.Id;
				change.ChangeType = ListChangeType.RemovedList;
				result.DetectedChanges.Add(change);
				return result;
			}

			if(null == oldFileSystemBasedList) {
				change = new ListStructureChange();
				change.ListId = newFileSystemBasedList.Id;
				change.ChangeType = ListChangeType.NewList;
				result.DetectedChanges.Add(change);
				return result;
			}

			if(null == newFileSystemBasedList) {
				change = new ListStructureChange();
				change.ListId = oldFileSystemBasedList.Id;
				change.ChangeType = ListChangeType.RenamedList;
				result.DetectedChanges.Add(change);
				result.UpdatedProvider = oldFileSystemBasedList;
				return result;
			}

			// Ordinal, so a difference in letter case alone counts as a rename.
			var nameChanged = string.CompareOrdinal(newFileSystemBasedList.Name, oldFileSystemBasedList.Name) != 0;

			change = new ListStructureChange();
			change.ListId = newFileSystemBasedList.Id;
			change.ChangeType = nameChanged ? ListChangeType.ReindexAndRenamedList : ListChangeType.ReindexedList;

			// Each map counts repeats of an id, so duplicates are compared by count, not just
			// presence.
			var indexedOldItems = GetIndexedMediaItems(oldFileSystemBasedList);
			var indexedNewItems = GetIndexedMediaItems(newFileSystemBasedList);

			// Example: old A,A,B and new A,C give A: 1-2=-1 and C: +1, then B, left in the old
			// map, gets -1.
			foreach(Common.IntegerMediaId nextKey in indexedNewItems.Keys) {
				var newCount = indexedNewItems[nextKey];
				var changed = indexedOldItems.ContainsKey(nextKey);
				var oldCount = changed ? indexedOldItems[nextKey] : 0;

				if(newCount != oldCount) {
					change.MediaItemsRefCountDiff[nextKey] = newCount - oldCount;
				}

				// Dropping matched ids leaves only ids missing from the new list for the next
				// loop.
				if(changed) {
					indexedOldItems.Remove(nextKey);
				}
			}

			foreach(Common.IntegerMediaId key in indexedOldItems.Keys) {
				change.MediaItemsRefCountDiff[key] = -1 * indexedOldItems[key];
			}

			// Only a non-empty diff is exposed here; the change joins DetectedChanges either way.
			if(change.MediaItemsRefCountDiff.Count > 0) {
				result.AllMediaItemsListChanges = change;
			}

			result.DetectedChanges.Add(change);

			return result;
		}

		private static System.Collections.Generic.Dictionary<IMediaRef, int> GetIndexedMediaItems(IFsdsList list) {
			var result = new System.Collections.Generic.Dictionary<IMediaRef, int>();

			foreach(IMediaItem next in list.Items) {
				if(!result.ContainsKey(next.Id)) {
					result[next.Id] = 1;
				} else {
					result[next.Id]++;
				}
			}

			return result;
		}
	}
}
