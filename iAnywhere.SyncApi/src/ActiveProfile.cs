/*
 * Keeps one shared copy of the engine's current profile: its id, name and contract count, a list
 * of Contract wrappers, and a separate list of backup copies of contracts. RefreshProfileObject
 * rebuilds this copy from SyncObject.Instance._currentEngineProfile. AddContract and
 * RemoveContract call it so the count and list follow the engine. BackupContract snapshots a live
 * contract into the backup list, and RestoreContract loads that snapshot back, first removing and
 * re-adding the live contract when its translator ids differ. Failures are recorded in
 * SyncAPI.Error and their code is returned as an int, with 0 meaning success.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

using NorriRix;

using Contract = iAnywhere.SyncApi.Contracts.Contract;
using BackupContract = iAnywhere.SyncApi.Contracts.BackupContract;

namespace iAnywhere.SyncApi
{
    // This class provides "read only" access to the current profile and the translators associated
    // with that profile via a list of contracts.   In the event of a failure creating this list, write
    // an error to the error log and clear the list.
    public sealed class ActiveProfile : INotifyPropertyChanged
    {
        /// <summary>
        /// Single shared instance reached through ActiveProfileInstance; the private constructor
        /// stops other code from creating more.
        /// </summary>
        private static readonly ActiveProfile _activeProfileSingletonInstance = new ActiveProfile();
        /// <summary>
        /// Static lock guarding the simple property fields and the backup count; it is also held
        /// while PropertyChanged handlers run, and since C# locks are reentrant a handler on the
        /// same thread can read these properties again.
        /// </summary>
        private static readonly Object _lock = new Object();

        // Currently, these values are the properties of the ActiveProfile class and change when
        // a successful RefreshProfileObject is ran after other SyncApi function calls. (e.g. AddContract(...), RemoveContract(int), ...)
        private int _id = 0;
        /// <summary>
        /// Profile id as last copied by RefreshProfileObject; 0 before the first refresh or after a
        /// failed one.
        /// </summary>
        public int Id
        {
            get
            {
                int id;
                lock (_lock)
                {
                    id = this._id;
                }
                return id;
            }
            // Raises PropertyChanged on every assignment, even when the value is unchanged, while
            // holding _lock.
            private set
            {
                lock (_lock)
                {
                    this._id = value;
                    this.OnPropertyChanged("Id");
                }
            }
        }

        // BackupContractCount does not need to be readwriteable. The number of backup contracts is always determined by the _backupContractList list (taking no special action)
        public int BackupContractCount
        {
            get
            {
                lock (_lock)
                {
                    return _backupContractList.Count;
                }
            }
        }

        private int _contractCount = 0;
        /// <summary>
        /// Number of contracts the engine profile reported at the last refresh;
        /// RefreshProfileObject and RemoveContract use the backing field as their loop bound over
        /// _contractList.
        /// </summary>
        public int ContractCount
        {
            get
            {
                int contractIndex;
                lock (_lock)
                {
                    contractIndex = this._contractCount;
                }
                return contractIndex;
            }
            private set
            {
                lock (_lock)
                {
                    this._contractCount = value;
                    this.OnPropertyChanged("ContractCount");
                }
            }
        }

        private string _name = "";
        /// <summary>
        /// Empty until a refresh copies the engine profile's name; AddContract refuses to add
        /// contracts while it is empty.
        /// </summary>
        public string Name
        {
            get
            {
                string profileName;
                lock (_lock)
                {
                    profileName = this._name;
                }
                return profileName;
            }
            private set
            {
                lock (_lock)
                {
                    this._name = value;
                    this.OnPropertyChanged("Name");
                }
            }
        }

        public static ActiveProfile ActiveProfileInstance
        {
            get
            {
                return _activeProfileSingletonInstance;
            }
        }

        /// <summary>
        /// Wrappers for the live contracts, rebuilt in engine order by RefreshProfileObject; each
        /// wrapper is disposed before it is dropped from the list, and access to the list is not
        /// guarded by _lock.
        /// </summary>
        private readonly List<Contract> _contractList = new List<Contract>();

        /// <summary>
        /// Snapshots made by BackupContract, at most one per contract id, removed again by a
        /// successful RestoreContract.
        /// </summary>
        private readonly List<BackupContract> _backupContractList = new List<BackupContract>();

		private ActiveProfile()
		{
		}

        /// <summary>
        /// Adds a contract for the given translator and application type through the engine, then
        /// refreshes so ContractCount and the list match the engine. Returns 0 on success,
        /// otherwise the code set in SyncAPI.Error.
        /// </summary>
        public int AddContract(Translator otherTrans, SyncAppType syncAppType)
        {
            // A profile whose name is empty gets ContractReceiverProfileRequirement, and nothing
            // is sent to the engine.
            if (SyncAPI.ActiveProfile.Name.Length == 0)
            {
                string errorMessage = "ActiveProfile::AddContract: Error - A profile with a unique name must be created before contracts may be added.";

                SyncObject.Instance.SyncLog.LogMessage((int)SyncLogLevel.Release, errorMessage);

                return SyncAPI.Error.SetAPIErrorWithDescription((int)SyncApiErrorCodes.ContractReceiverProfileRequirement, errorMessage);
            }

            // Only one contract per SyncAppType is allowed in a profile, so a second contract of
            // the same type returns ContractExists.
            if (SyncAPI.ActiveProfile.HasSyncAppType(syncAppType))
            {
                string errorMessage = "ActiveProfile::AddContract: Error - A contract with this type already exists in this profile.";

                SyncObject.Instance.SyncLog.LogMessage((int)SyncLogLevel.Release, errorMessage);
                SyncObject.Instance.SyncLog.LogMessage((int)SyncLogLevel.Release, "Profile::AddContract: Error - Please choose another type or remove the existing one.");

                return SyncAPI.Error.SetAPIErrorWithDescription((int)SyncApiErrorCodes.ContractExists, errorMessage);
            }

            IRContract3 currentEngineContract = SyncObject.Instance.AddContract(otherTrans, syncAppType);
            if (currentEngineContract == null)
            {
                SyncObject.Instance.SyncLog.LogMessage((int)SyncLogLevel.Release, "ActiveProfile::AddContract: Error - AddContract call failed.");

                // This error code is set from inside the AddContract call.
                return SyncAPI.Error.Code;
            }

            // The wrapper added here is disposed and replaced when the refresh below rebuilds the
            // whole list from the engine.
            _contractList.Add(new Contract(currentEngineContract));

            // Refresh the profile object, so that the contract count and list is synchronized
            SyncAPI.ActiveProfile.RefreshProfileObject();
            return 0;
        }

        // If this contract ID is in the back up contract list, update it. Otherwise create a new entry.
        public int BackupContract(int contractId)
        {
			// Clearing first means a 0 return reflects only this call. The old snapshot for this
			// id is removed before the live contract is looked up, so an unknown id also leaves no
			// backup for it.
			SyncAPI.Error.ClearError();

            // Remove any copies of this contract, if any are present
            int ind = this.FindBackupContractIdInList(contractId);
            if (ind >= 0)
            {
                this._backupContractList.RemoveAt(ind);
            }

            // Extract backup contract, and append it to the published list
			BackupContract backupContract = new BackupContract();
            Contract liveContract = this.GetContractById(contractId);
            if (liveContract == null)
            {
                return SyncAPI.Error.SetAPIErrorWithDescription((int)SyncApiErrorCodes.BadArgumentContractNotFound, "Specified contract does not exist");
            }

            // LoadBackupContract copies the live contract into the snapshot. Only a 0 result adds
            // the snapshot to the list; any other code is returned and no backup remains for the
            // id.
            int retVal = backupContract.LoadBackupContract(ref liveContract);
            if (0 == retVal)
            {
                this._backupContractList.Add(backupContract);
            }

            return retVal;
        }

		//!< this hides the synchronization details from external code (i.e C# code handles it)
		internal void RefreshProfileObject()
		{
			// set the simple properties
			this.Id = SyncObject.Instance._currentEngineProfile.Id;
			this.ContractCount = SyncObject.Instance._currentEngineProfile.Contracts.Count;
			this.Name = SyncObject.Instance._currentEngineProfile.Name;

			// Old wrappers are disposed before the clear, then one Contract is made for each
			// engine index from 0 to _contractCount - 1. For example, an engine count of 3 yields
			// wrappers for engine contracts 0, 1 and 2.
			try
			{
				// insert a new list, and then set the contract objects
				for (int index = 0; index < this._contractList.Count; index++)
				{
					this._contractList[index].Dispose();
				}
				this._contractList.Clear();
				for (int index = 0; index < this._contractCount; index++)
				{
					this._contractList.Add(new Contract(SyncObject.Instance._currentEngineProfile.Contracts[index]));
				}
			}
			catch
			{
				// clear out all the value stats and the contract list (defer to the profile manager to check if _name is set to "")
				this.Id = 0;
				// Any exception resets the copy to an empty profile (id 0, count 0, empty name, no
				// contracts) and records InternalUnexpectedException instead of throwing.
				this.ContractCount = 0;
				this.Name = "";
				for (int index = 0; index < this._contractList.Count; index++)
				{
					this._contractList[index].Dispose();
				}
				this._contractList.Clear();

				// log an error as well
				string errorMessage = "ActiveProfile.GetActiveProfileObject:Exception caught initializing contract";
				SyncObject.Instance.SyncLog.LogMessage((int)SyncLogLevel.Release, errorMessage);
				SyncAPI.Error.SetAPIErrorWithDescription((int)SyncApiErrorCodes.InternalUnexpectedException, errorMessage);
			}
		}

        /// <summary>
        /// Returns the id of the backup at that position, or 0 when the index is outside 0 to
        /// BackupContractCount - 1.
        /// </summary>
        public int GetBackupContractId(int index)
        {
            if ((0 <= index) && (index <this._backupContractList.Count))
            {
                return this._backupContractList[index].Id;
            }
            else
            {
                return 0;
            }
        }

		/// <summary>
		/// An out-of-range index logs, sets ContractNotFound and returns null.
		/// </summary>
		public Contract GetContract(int contractIndex)
		{
			if (contractIndex >= 0 && contractIndex < this._contractList.Count)
			{
				return this._contractList[contractIndex];
			}

			string errorMessage = "ActiveProfile.GetContract:Exception caught initializing contract";
			SyncObject.Instance.SyncLog.LogMessage((int)SyncLogLevel.Release, errorMessage);
			SyncAPI.Error.SetAPIErrorWithDescription((int)SyncApiErrorCodes.ContractNotFound, errorMessage);
			return null;
		}

		/// <summary>
		/// Linear search returning the first wrapper whose ContractId matches, or null with no
		/// error set when none matches.
		/// </summary>
		public Contract GetContractById(int contractId)
		{
			Contract item = null;
			for (int index = 0; index < this._contractList.Count; index++)
			{
				if (contractId == this._contractList[index].ContractId)
				{
					item = this.GetContract(index);
					break;
				}
			}
			return item;
		}

        /// <summary>
        /// Returns the first contract whose SyncAppType matches, or null.
        /// </summary>
        public Contract GetContract(SyncAppType syncAppType)
        {
            Contract item = null;
            for (int index = 0; index < this._contractList.Count; index++)
            {
                if (syncAppType == this._contractList[index].SyncAppType)
                {
                    item = this.GetContract(index);
                    break;
                }
            }
            return item;
        }

        /// <summary>
        /// Returns the matching contract's id, with 0 meaning no contract of that type.
        /// </summary>
        public int GetContractId(SyncAppType syncAppType)
        {
            int id = 0;
            for (int index = 0; index < this._contractList.Count; index++)
            {
                Contracts.Contract item = this._contractList[index];
                if (syncAppType == item.SyncAppType)
                {
                    id = item.ContractId;
                    break;
                }
            }
            return id;
        }

        /// <summary>
        /// Used by AddContract to enforce one contract per application type.
        /// </summary>
        private bool HasSyncAppType(SyncAppType syncAppType)
        {
            bool hasContract = false;
            for (int index = 0; index < this._contractList.Count; index++)
            {
                Contracts.Contract item = this._contractList[index];
                if (syncAppType == item.SyncAppType)
                {
                    hasContract = true;
                    break;
                }
            }
            return hasContract;
        }

        /// <summary>
        /// Clears the error and returns SyncObject's result for renaming the current profile.
        /// </summary>
        public int RenameProfile(string profileName)
        {
			SyncAPI.Error.ClearError();
            return SyncObject.Instance.RenameCurrentProfile(profileName);
        }

		/// <summary>
		/// Removes the contract from both the wrapper list and the engine profile, saves the
		/// profile and refreshes. An id that matches nothing returns 0 and sets no error.
		/// </summary>
		public int RemoveContract(int contractId)
		{
			SyncAPI.Error.ClearError();

			for (int ctInd = 0; ctInd < this._contractCount; ctInd++)
			{
				if (contractId == this._contractList[ctInd].ContractId)
				{
					// Update the Collection and save the changes to file
					try
					{
						// The wrapper is disposed before RemoveAt, while the list still holds it;
						// after the engine removal and Save, the refresh rebuilds the list from
						// the engine.
						this._contractList[ctInd].Dispose();
						this._contractList.RemoveAt(ctInd);
						SyncObject.Instance._currentEngineProfile.Contracts.Remove(contractId);
						SyncObject.Instance._currentEngineProfile.Save();

						// Refresh the current profile object following this 
						SyncAPI.ActiveProfile.RefreshProfileObject();
					}
					catch (Exception x)
					{
						// Some internal error has occurred
						const string formatString = "Exception caught removing contract: %1. Stack Trace: %2";
						List<string> stringList = new List<string>();
						stringList.Add(x.Message);
						stringList.Add(x.StackTrace);

						// Frame 0 of a new StackTrace is this method itself, so the file and line
						// passed on point here; without debug symbols they come back as null and
						// 0.
						StackTrace st = new StackTrace();
						StackFrame sf = st.GetFrame(0);	// This is this line of code!
						int lineNumber = sf.GetFileLineNumber();
						string fileName = sf.GetFileName();

						// The format's %1 and %2 are filled from stringList in order: the
						// exception message, then its stack trace.
						return SyncAPI.Error.SetAPIErrorWithParameters((int)SyncApiErrorCodes.RemoveContractFailed, formatString, stringList, fileName, lineNumber, Error.Attributes.KnownErrorWithHardcodedText);
					}

					break;	// This iterator should no longer be used, since it has a different number of indexes
				}
			}

			return 0;
		}

        // This published API restores the default translator/Applications to all profiles.
        public int ResetToDefaults()
        {
            // Only COMException is caught, and its message goes to SetAPIErrorWithXmlString; any
            // other exception reaches the caller.
            try
            {
                SyncObject.Instance._currentEngineProfile.ResetContracts();
            }
            catch (System.Runtime.InteropServices.COMException x)
            {
                return SyncAPI.Error.SetAPIErrorWithXmlString(x.Message);
            }
            return 0;
        }
        /// <summary>
        /// Restores the backup into the live contract with the same id and returns 0, then drops
        /// the backup entry. Returns BackupContractNotFound when no backup exists for the id.
        /// </summary>
        public int RestoreContract(int contractId)
        {
            try
            {
                SyncAPI.Error.ClearError();
                int backupContractIndex = this.FindBackupContractIdInList(contractId);
                if (-1 == backupContractIndex)
                {
                    return SyncAPI.Error.SetAPIErrorWithDescription((int)SyncApiErrorCodes.BackupContractNotFound, "Failed to find a backup contract in backup contract list");
                }

                Contract liveContract = this.GetContractById(contractId);
                if (liveContract != null)
                {
                    // Example: backup translators (1, 2) against live translators (1, 5) differ,
                    // so the live contract is removed and looked up again. That lookup yields null
                    // and leads into the add branch below.
                    if (liveContract.GetDefaultTransId() != this._backupContractList[backupContractIndex].defaultTransId_Trans1Id ||
                        liveContract.GetOtherTransId() != this._backupContractList[backupContractIndex].otherTransId_Trans2Id)
                    {
                        // The backup and current contract have different transIds, the current contract must be completely removed
                        // before the backup can be restored.
                        SyncAPI.ActiveProfile.RemoveContract(contractId);
                        liveContract = this.GetContractById(contractId);
                    }
                }

                // Re-creates a live contract from the backup's other translator and application
                // type, then looks it up by the original id. If the new contract has a different
                // id, the lookup fails with RestoreContractLoadFailed.
                if (null == liveContract)
                {
                    // Need to create a new contract to restore into
                    int otherTransId = this._backupContractList[backupContractIndex].OtherTransId;
                    SyncAppType syncAppType = this._backupContractList[backupContractIndex]._syncAppType;
                    if (0 != SyncAPI.ActiveProfile.AddContract(SyncObject.Instance.GetTranslator(otherTransId), syncAppType))
                    {
                        return SyncAPI.Error.SetAPIErrorWithDescription((int)SyncApiErrorCodes.ContractCreationFailed, "Failed to add new live contract when attempting to restore contract from backup.");
                    }
                    liveContract = this.GetContractById(contractId);
                    if (liveContract == null)
                    {
                        return SyncAPI.Error.SetAPIErrorWithDescription((int)SyncApiErrorCodes.RestoreContractLoadFailed, "Just created an empty contract but couldn't load it.");
                    }
                }
                // A nonzero load result returns early and leaves the backup in the list.
                int result = this._backupContractList[backupContractIndex].LoadLiveContract(ref liveContract);
                if (result != 0)
                {
                    return result;
                }
                // The restored contract is saved before its backup entry is removed.
                liveContract.Save();

                this._backupContractList.RemoveAt(backupContractIndex);
            }
            catch (Exception exception)
            {
                // Some internal error has occurred
                const string errorStringFormat = "Exception caught restoring contract: %1. Stack Trace: %2";
                const int errorId = (int)SyncApiErrorCodes.RestoreContractFailed;
                List<string> stringList = new List<string>();
                stringList.Add(exception.Message);
                stringList.Add(exception.StackTrace);

                StackTrace st = new StackTrace();
                StackFrame sf = st.GetFrame(0);
                int lineNumber = sf.GetFileLineNumber();
                string fileName = sf.GetFileName();

                return SyncAPI.Error.SetAPIErrorWithParameters(errorId, errorStringFormat, stringList, fileName, lineNumber, Error.Attributes.KnownErrorWithHardcodedText);
            }

            return 0;
        }

        /// <summary>
        /// Returns the index of the first backup with this id, or -1.
        /// </summary>
        private int FindBackupContractIdInList(int contractId)
        {
            int  result = -1;
            for (int index=0 ; index < this._backupContractList.Count ; index++)
            {
                if (contractId == this._backupContractList[index].Id)
                {
                    result = index;
                    break;
                }
            }
            return result;
        }


		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// The delegate is copied to a local before the null check and the call, and handlers run
		/// while _lock is held.
		/// </summary>
		public void OnPropertyChanged(string propertyName)
		{
			lock (_lock)
			{
				var onPropertyChanged = this.PropertyChanged;
				if (onPropertyChanged != null)
				{
					onPropertyChanged(this, new PropertyChangedEventArgs(propertyName));
				}
			}
		}

		#endregion
	}
}
