/*
 * Releases the least recently touched thumbnails whenever more than 256 are tracked, checking
 * every 20 seconds. Callers register a release action per media ref and call TouchItem on each
 * use. The timer handler copies and orders the timestamps under the shared lock, then re-locks per
 * item to release it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using Torrora.Common.Utilities;
using Torrora.Media;

namespace CalneVio.Media.Controllers.FileSystem
{
	public class ThumbnailMemoryManager
		: DisposableBase
	{
		private readonly Timer _cleanupTimer;
		private IDictionary<IMediaRef, Action> _releaseActions = new Dictionary<IMediaRef, Action>();
		private IDictionary<IMediaRef, long> _touchedItems = new Dictionary<IMediaRef, long>();
		private object _touchedItemsLock = new object();

		public ThumbnailMemoryManager()
		{
			_cleanupTimer = new Timer();
			_cleanupTimer.Interval = 20000;
			_cleanupTimer.Elapsed += OnTimerElapsed;
			_cleanupTimer.Start();
		}

		private void OnTimerElapsed(object sender, ElapsedEventArgs e)
		{
			// Stopping the timer keeps cleanups from overlapping; the finally restarts it, even
			// after the early return.
			_cleanupTimer.Stop();
			try
			{
				int count;
				IDictionary<IMediaRef, long> touched;
				IOrderedEnumerable<KeyValuePair<IMediaRef, long>> itemsToFree;
				lock (_touchedItemsLock)
				{
					count = _touchedItems.Count;
					if (count <= 256)
					{
						return;
					}

					touched = new Dictionary<IMediaRef, long>(_touchedItems);
					itemsToFree = touched.OrderBy(i => i.Value);
				}

				int itemsToFreeCounter = 0;
				foreach (KeyValuePair<IMediaRef, long> itemToFree in itemsToFree)
				{
					// With count 300, positions 0 through 44 are processed: the 45 oldest entries.
					if (itemsToFreeCounter++ > count - 256)
					{
						break;
					}

					lock (_touchedItemsLock)
					{
						IMediaRef item = itemToFree.Key;
						long touchTime = itemToFree.Value;
						// An item touched again since the copy keeps its resource, but its entry
						// is still removed.
						if (_releaseActions.TryGetValue(item, out Action release) && _touchedItems[item] == touchTime)
						{
							release();
						}
						_touchedItems.Remove(item);
					}
				}
			}
			finally
			{
				_cleanupTimer.Start();
			}
		}

		public void RegisterReleaseAction(IMediaRef id, Action action)
		{
			lock (_touchedItemsLock)
			{
				_releaseActions[id] = action;
			}
		}

		public void TouchItem(IMediaRef id)
		{
			lock (_touchedItemsLock)
			{
				long now = DateTime.Now.Ticks;
				_touchedItems[id] = now;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				_cleanupTimer.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
