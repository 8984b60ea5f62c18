namespace Torrora.Media.Sync
{
	#region Usings

	using System;
	using System.Collections.Generic;
	using System.Threading;

	using Torrora.Application.Logging;
	using Torrora.Application.Utilities;
	using Torrora.Common.Utilities.Events;
	using Torrora.Media.CommandRunner;
	using CalneVio.Services.Tasks;
	using CalneVio.Services.Tasks.Exceptions;

	#endregion

	/// <summary>
	/// Runs staged multi-type syncs in phases: prepare all in parallel, then remove and transfer
	/// one at a time when space allows, then finalize all in parallel.
	/// </summary>
	public class SyncAllTaskProvider : ISyncResultProvider
	{
		private readonly object _preparedTasksLock = new object();
		/// <summary>
		/// Five megabytes (5 * 1024 * 1024 = 5,242,880 bytes) must remain free after all size
		/// deltas for removes and transfers to run.
		/// </summary>
		private const int AvailableSpaceBuffer = 1024*1024*5;
		private IList<MultiSyncTaskGroup> _multiSyncTaskGroups;
		private int _tasksComplete;
		private long _availableSpace;

		#region ISyncResultProvider Members

		public event EventHandler<MultiSyncStartedEventArgs> SyncStarted;
		public event EventHandler<SyncResult> SyncCompleted;

		public Task GetTask(string name, IList<MultiSyncTaskGroup> stagedSyncs, long availableSpace)
		{
			_multiSyncTaskGroups = stagedSyncs;
			_availableSpace = availableSpace;

			Task task = new Task(name, LogManager.Logger);

			task.AddOperation(new Operation(Sync));

			return task;
		}

		#endregion

		private void Sync()
		{
			// In the case where we run out of space, in our media sync action, we need to put out an AutoSyncResult.  AutoSync result contains
			// a list of SyncResults (from the Finalize step of each media type).  In the GetCombinedResult method below, we add the finalize
			// step, and call ProcessSyncResultTotals, which adds the tallies of Successful Transfers, Failed Transfers, and Skipped Transfers, to the tally
			// in the AutoSyncResult.  However, when we didn't have enough space, we just make an empty Sync Result, which has a SyncResultStatus of
			// NoSuchFile, which throws an indexoutofrange exception in ProcessSyncResultTotals, because it doesn't have any source files.
		    bool isEnoughSpaceToSync = true;
			
			// Prepare all tasks to execute as much work that can be done in parallel up front.
			IList<MultiSyncTask> preparedTasks = new List<MultiSyncTask>(GetPrepareTasks());

			// Determine processing requirements.
			Eventer.Raise(this, SyncStarted, new MultiSyncStartedEventArgs(0));

			// Compute space requirements.
			// Start this task before we process any transfers so that nothing is done incorrectly, especially in
			// a low disk space situation.
			this.ProcessAllTogether(preparedTasks);

			// Determine the actual total amount of work to do.
			// The user can now cancel the sync knowing progress bar will not hang.
			Eventer.Raise(this, SyncStarted, new MultiSyncStartedEventArgs(this.GetMaxProgressValue()));

			// Process the remaining commands in the correct order.

			// If we do not have enough space to sync, we need to skip deletes and transfers, and allow finalize tasks
			// to execute, since they do not write to the gallavia.
			if (IsSufficientSpaceOnDrive())
			{
				// Every remove runs before any transfer, so freed space is available to the
				// transfers.
				this.ProcessOneAtATime(this.GetRemoveTasks());
				this.ProcessOneAtATime(this.GetTransferTasks());
			}
		    else
		    {
		        isEnoughSpaceToSync = false;
		    }

            // Finalize always runs, even when space is short, because it does not write to the
            // device.
            this.ProcessAllTogether(this.GetFinalizeTasks());

			// Report the final result of the processing back to the task.
			SyncResult result = GetCombinedResult(isEnoughSpaceToSync);
			
			Eventer.Raise(this, SyncCompleted, result);

			// Statuses other than Passed or Partial, including insufficient space, fail the task
			// after SyncCompleted has been raised.
			if (result.Status != SyncResultStatus.Passed && result.Status != SyncResultStatus.Partial)
			{
				throw new TaskFailedException(string.Format("Sync failed with status: {0}", result.Status), null);
			}
		}

		/// <summary>
		/// When space is short, an empty SyncResult is returned so that ProcessSyncResultTotals
		/// never sees a result with no source files.
		/// </summary>
		private SyncResult GetCombinedResult(bool isEnoughSpaceToSync)
		{
			if (!isEnoughSpaceToSync)
			{
				return new SyncResult() { Status = SyncResultStatus.SyncFinishedInsufficientSpace };
			}

			AutoSyncResult combinedResult = new AutoSyncResult();
			
			foreach (MultiSyncTaskGroup group in this._multiSyncTaskGroups)
			{
				combinedResult.ProcessSyncResultTotals(group.Finalize.Result);
			}
			return combinedResult.CustomSyncResult;
		}
		/// <summary>
		/// Subtracts each group's size deltas from the free space. For example, 100 MB free and 90
		/// MB needed leaves 10 MB, which is more than the 5 MB buffer, so the sync proceeds.
		/// </summary>
		private bool IsSufficientSpaceOnDrive()
		{
			long availableSpace = this._availableSpace;

			foreach (MultiSyncTaskGroup group in this._multiSyncTaskGroups)
			{
				availableSpace -= group.Prepare.SizeDelta;
				availableSpace -= group.Remove.SizeDelta;
				availableSpace -= group.Transfer.SizeDelta;
				availableSpace -= group.Finalize.SizeDelta;
			}
			
			return availableSpace > AvailableSpaceBuffer;
		}

		private int GetMaxProgressValue()
		{
			int maxValue = 0;

			foreach (MultiSyncTaskGroup group in this._multiSyncTaskGroups)
			{
				maxValue += group.ProgressTallyForGroup;
			}

			return maxValue;
		}

		private IEnumerable<MultiSyncTask> GetPrepareTasks()
		{
			foreach (MultiSyncTaskGroup taskGroup in this._multiSyncTaskGroups)
			{
				yield return taskGroup.Prepare;
			}
		}

		private IEnumerable<MultiSyncTask> GetRemoveTasks()
		{
			foreach (MultiSyncTaskGroup taskGroup in this._multiSyncTaskGroups)
			{
				yield return taskGroup.Remove;
			}
		}

		private IEnumerable<MultiSyncTask> GetTransferTasks()
		{
			foreach (MultiSyncTaskGroup taskGroup in this._multiSyncTaskGroups)
			{
				yield return taskGroup.Transfer;
			}
		}

		private IEnumerable<MultiSyncTask> GetFinalizeTasks()
		{
			foreach (MultiSyncTaskGroup taskGroup in this._multiSyncTaskGroups)
			{
				yield return taskGroup.Finalize;
			}
		}

		/// <summary>
		/// Blocks until the completion count reaches the number of groups. A task whose
		/// dependencies are unmet is counted immediately so the wait still ends. This relies on one
		/// task per group.
		/// </summary>
		private void ProcessAllTogether(IEnumerable<MultiSyncTask> tasks)
		{
			EventWaitHandle ewh = new EventWaitHandle(false, EventResetMode.ManualReset);

			// The counter is reset per phase and shared by the callbacks, so phases must not
			// overlap.
			this._tasksComplete = 0;
			Operation op = new Operation(() => this.ReleaseIfAllTasksComplete(ewh));

			// Execute the remaining tasks
			foreach (MultiSyncTask task in tasks)
			{
				if (task.AreDependanciesMet())
				{
					task.WhenEnded(op);

					task.RunOnThreadPool();
				}
				else
				{
					ReleaseIfAllTasksComplete(ewh);
				}
			}

			ewh.WaitOne();
		}

		private void ProcessOneAtATime(IEnumerable<MultiSyncTask> tasks)
		{
			// Execute the remaining tasks one at a time.
			foreach (MultiSyncTask task in tasks)
			{
				if (task.AreDependanciesMet())
				{
					task.Run();
				}
			}
		}

		private void ReleaseIfAllTasksComplete(EventWaitHandle ewh)
		{
			lock(this._preparedTasksLock)
			{
				++this._tasksComplete;

				if (this._tasksComplete == this._multiSyncTaskGroups.Count)
				{
					ewh.Set();
				}
			}
		}
		
		
	}
}
