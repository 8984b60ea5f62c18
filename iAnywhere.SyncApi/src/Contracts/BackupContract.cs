/*
 * Snapshots a live Contract's settings into the fields inherited from ContractData, then keeps the
 * contract's four mapping files as ".sav" copies in the user's Mapping folder. LoadLiveContract
 * later writes that snapshot back into a live contract with the same id and moves the ".sav" files
 * back over the active ones. LoadBackupContract has to run first, because id sets both the file
 * names and the id check on restore. Failures are caught and passed to SyncAPI.Error, and its
 * setter's result is returned. The file routines return 0 on success.
 */
using System;
using System.Collections.Generic;
using System.IO;
using iAnywhere.SyncApi;

namespace iAnywhere.SyncApi.Contracts
{
    /// <summary>
    /// Snapshot of one contract's settings. The ids, display names, validity, app type and writable
    /// flag come from get-only Contract properties, so LoadLiveContract records them but writes
    /// none of them back.
    /// </summary>
    internal class ContractData
    {
        /// <summary>
        /// Used for the mapping file names and for the id match that LoadLiveContract checks before
        /// restoring.
        /// </summary>
        public int id;
        internal bool selected;
        internal bool valid;
        internal int defaultTransSyncAppId_App1Id;
        internal int otherTransSyncAppId_App2Id;
        internal int defaultTransId_Trans1Id;
        internal int otherTransId_Trans2Id;
        internal string app1DisplayName;
        internal string app2DisplayName;
        internal SyncAppType _syncAppType;
        /// <summary>
        /// Captured for reference only: LoadLiveContract checks the live contract's own writable
        /// flag, not this one.
        /// </summary>
        internal bool _fullSyncPropertyWritable;
        internal bool _fullSync;
        internal SyncActionWhenSyncAppRecordDeleted syncActionWhenDefaultAppRecordDeleted;
        internal SyncActionWhenSyncAppRecordDeleted syncActionWhenOtherAppRecordDeleted;
        internal bool syncPhotos;
        internal int filterOnAppId;
        internal TwoWayConflictResolutionMethod twoWayConflictResolutionMethod;
        internal OneWaySyncDirection oneWaySyncDirection;
        /// <summary>
        /// May be null. LoadLiveContract treats null as "no filters" and clears the live contract's
        /// filter list.
        /// </summary>
        internal FilterList filterList;
    }

    internal class BackupContract : ContractData
    {    
        internal int Id
        {
            get
            {
                return id;
            }
        }

        internal int OtherTransId
        {
            get
            {
                return otherTransId_Trans2Id;
            }
        }


        /// <summary>
        /// Leaves every field at its default, so id is 0 until LoadBackupContract runs. Before
        /// that, the file routines would work on "Link_0.adt" and the like.
        /// </summary>
        internal BackupContract()
        {
        }

        /// <summary>
        /// A null contract is rejected and fields are left unchanged. Otherwise every field is
        /// copied, and only then are the mapping files backed up. An exception while copying fields
        /// returns before any file is touched.
        /// </summary>
        internal int LoadBackupContract(ref Contract liveContract)
        {
            // Validate params.
            if (liveContract == null)
            {
                // StackTrace(true) captures file and line data, and frame 0 is this method, so the
                // error points here.
                System.Diagnostics.StackTrace stackTrace = new System.Diagnostics.StackTrace(true);
                System.Diagnostics.StackFrame stackInfo = stackTrace.GetFrame(0);

                return SyncAPI.Error.SetAPIErrorWithLineNumber((int)SyncAPIErrorConstants.SyncAPIError_ContractLoadInvalidLiveContract, "Null is not a valid contract reference", stackInfo.GetFileName(), stackInfo.GetFileLineNumber(), iAnywhere.SyncApi.Error.Attributes.KnownErrorWithHardcodedText);
            }

            // Populate our fields from the contract.
            try
            {
                id = liveContract.ContractId;
                selected = liveContract.Selected;
                valid = liveContract.ValidForSync;
                defaultTransSyncAppId_App1Id = liveContract.DefaultSyncAppId;
                otherTransSyncAppId_App2Id = liveContract.OtherSyncAppId;
                defaultTransId_Trans1Id = liveContract.GetDefaultTransId();
                otherTransId_Trans2Id = liveContract.GetOtherTransId();
                app1DisplayName = liveContract.DefaultSyncAppDisplayName;
                app2DisplayName = liveContract.OtherSyncAppDisplayName;
                _syncAppType = liveContract.SyncAppType;
                _fullSync = liveContract.FullSync;
                _fullSyncPropertyWritable = liveContract.FullSyncPropertyWritable;
                syncActionWhenDefaultAppRecordDeleted = liveContract.SyncActionWhenDefaultSyncAppRecordDeleted;
                syncActionWhenOtherAppRecordDeleted = liveContract.SyncActionWhenOtherSyncAppRecordDeleted;
                syncPhotos = liveContract.PhotoSyncSelected;
                filterOnAppId = liveContract.FilterOnAppId;
                twoWayConflictResolutionMethod = liveContract.TwoWayConflictResolution;
                oneWaySyncDirection = liveContract.OneWaySyncDirection;
                // The filter list is fetched through the SyncObject singleton rather than from the
                // contract itself.
                filterList = SyncObject.Instance.GetFilterList(liveContract);
            }
            catch (Exception exceptionObject)
            {
                string originalMessage = "Exception caught loading backup contract: %1. Stack Trace: %2";
                List<String> messageParams = new List<String>();
                messageParams.Add(exceptionObject.Message);
                messageParams.Add(exceptionObject.StackTrace);

                System.Diagnostics.StackTrace stackTrace = new System.Diagnostics.StackTrace();
                System.Diagnostics.StackFrame stackInfo = stackTrace.GetFrame(0);
                int lineNumberd = stackInfo.GetFileLineNumber();
                string fileName = stackInfo.GetFileName();

                return SyncAPI.Error.SetAPIErrorWithParameters(ErrorID.ERR_BackupContractLoadingException, originalMessage, messageParams, fileName, lineNumberd, iAnywhere.SyncApi.Error.Attributes.KnownErrorWithHardcodedText);
            }

            // Copy our mapping files to a safe place for restoration.
            return BackupMappingFiles();
        }

        /// <summary>
        /// With id 7 this copies Link_7.adt, Link_7.adi, DefLink_7.adt and DefLink_7.adi to the
        /// same names plus ".sav". removeAfterCopy is false, so the active files stay in place for
        /// the engine.
        /// </summary>
        internal int BackupMappingFiles()
        {
            // Create the file name paths we need.
            string mapATFile = "Link_" + id.ToString() + ".adt";
            string mapAIFile = "Link_" + id.ToString() + ".adi";
            string defATFile = "DefLink_" + id.ToString() + ".adt";
            string defAIFile = "DefLink_" + id.ToString() + ".adi";

            string mapATFileToSave = mapATFile + ".sav";
            string mapAIFileToSave = mapAIFile + ".sav";
            string defATFileToSave = defATFile + ".sav";
            string defAIFileToSave = defAIFile + ".sav";

            // An exception in any copy skips the remaining copies. Copies already made are left as
            // they are.
            try
            {
                // Copy each of them.

                MappingFileCopy(mapATFile, mapATFileToSave, false);
                MappingFileCopy(mapAIFile, mapAIFileToSave, false);
                MappingFileCopy(defATFile, defATFileToSave, false);
                MappingFileCopy(defAIFile, defAIFileToSave, false);
            }
            catch (Exception exceptionObject)
            {
                string originalMessage = "Exception caught copying contract mapping files: %1. Stack Trace: %2";
                List<String> messageParams = new List<String>();
                messageParams.Add(exceptionObject.Message);
                messageParams.Add(exceptionObject.StackTrace);

                System.Diagnostics.StackTrace stackTrace = new System.Diagnostics.StackTrace();
                System.Diagnostics.StackFrame stackInfo = stackTrace.GetFrame(0);
                int lineNumberd = stackInfo.GetFileLineNumber();
                string fileName = stackInfo.GetFileName();

                return SyncAPI.Error.SetAPIErrorWithParameters((int)SyncAPIErrorConstants.SyncAPIError_ContractBackupFailed, originalMessage, messageParams, fileName, lineNumberd, iAnywhere.SyncApi.Error.Attributes.KnownErrorWithHardcodedText);
            }

            return 0;
        }


        /// <summary>
        /// Writes the snapshot into liveContract through its setters. These mark the contract
        /// modified in memory but do not reach the engine; this method never calls Contract.Save.
        /// After that, the mapping files are restored.
        /// </summary>
        internal int LoadLiveContract(ref Contract liveContract)
        {
            // Validate params.
            if (liveContract == null)
            {
                return SyncAPI.Error.SetAPIErrorWithDescription((int)SyncAPIErrorConstants.SyncAPIError_ContractRestoreInvalidLiveContract, "BackupContract.LoadLiveContract Null is not a valid contract reference");
            }

            // Populate the contract from our members.
            try
            {
                // ContractId reads the engine, so a snapshot taken from a different contract is
                // refused before anything is written.
                if (liveContract.ContractId != id)
                {
                    return SyncAPI.Error.SetAPIErrorWithDescription((int)SyncAPIErrorConstants.SyncAPIError_ContractRestoreEngineError, "BackupContract.LoadLiveContract contract id doesn't match");
                }

                liveContract.Selected = selected;
                // In ForcedFullSync mode, the FullSync setter throws on false, and true would
                // replace the forced mode. The saved value is therefore applied only when the live
                // contract allows it.
                if (liveContract.FullSyncPropertyWritable == true)
                {
                    liveContract.FullSync = _fullSync;
                }
                liveContract.SyncActionWhenDefaultSyncAppRecordDeleted = syncActionWhenDefaultAppRecordDeleted;
                liveContract.SyncActionWhenOtherSyncAppRecordDeleted = syncActionWhenOtherAppRecordDeleted;
                liveContract.PhotoSyncSelected = syncPhotos;
                // Unlike the other setters used here, FilterOnAppId does not mark the contract
                // modified.
                liveContract.FilterOnAppId = filterOnAppId;
                liveContract.TwoWayConflictResolution = twoWayConflictResolutionMethod;
                liveContract.OneWaySyncDirection = oneWaySyncDirection;
                if (filterList != null)
                {
                    // Saves the snapshot's own filter list object, which was taken from the same
                    // contract in LoadBackupContract.
                    filterList.Save();
                }
                else
                {
                    // With no saved list, the live contract's current filters are cleared so none
                    // of them survive the restore. A null result is tolerated.
                    FilterList tmpList = SyncObject.Instance.GetFilterList(liveContract);
                    if (tmpList != null) tmpList.ClearFilters();
                }


            }
            catch (Exception exceptionObject)
            {
                string originalMessage = "Exception caught loading restored contract: %1. Stack Trace: %2";
                List<String> messageParams = new List<String>();
                messageParams.Add(exceptionObject.Message);
                messageParams.Add(exceptionObject.StackTrace);

                System.Diagnostics.StackTrace stackTrace = new System.Diagnostics.StackTrace();
                System.Diagnostics.StackFrame stackInfo = stackTrace.GetFrame(0);
                int lineNumberd = stackInfo.GetFileLineNumber();
                string fileName = stackInfo.GetFileName();

                return SyncAPI.Error.SetAPIErrorWithParameters(ErrorID.ERR_RestoredContractLoadingException, originalMessage, messageParams, fileName, lineNumberd, iAnywhere.SyncApi.Error.Attributes.KnownErrorWithHardcodedText);

            }

            // Copy our mapping files back to the Mapping folder so the engine can use them when needed.
            return RestoreMappingFiles();
        }

        /// <summary>
        /// The error state is cleared first, so a stale error from an earlier call does not survive
        /// a successful restore. Each ".sav" file is copied back over its active name and then
        /// deleted, so a second restore finds nothing to restore.
        /// </summary>
        public int RestoreMappingFiles()
        {
            SyncAPI.Error.ClearError();

            // Create our mapping folder names and create a path from them.
            string userMappingFolder;
            // Built here, but MappingFileCopy builds the same folder path again on its own.
            userMappingFolder = SyncObject.Instance.GetUserDataPath() + "\\Mapping\\";

            // Create the file name paths we need.
            string mapATFile = "Link_" + id.ToString() + ".adt";
            string mapAIFile = "Link_" + id.ToString() + ".adi";
            string defATFile = "DefLink_" + id.ToString() + ".adt";
            string defAIFile = "DefLink_" + id.ToString() + ".adi";

            string mapATFileToSave = mapATFile + ".sav";
            string mapAIFileToSave = mapAIFile + ".sav";
            string defATFileToSave = defATFile + ".sav";
            string defAIFileToSave = defAIFile + ".sav";

            try
            {
                // Copy each of them.

                MappingFileCopy(mapATFileToSave, mapATFile, true);
                MappingFileCopy(mapAIFileToSave, mapAIFile, true);
                MappingFileCopy(defATFileToSave, defATFile, true);
                MappingFileCopy(defAIFileToSave, defAIFile, true);

            }
            catch (Exception exceptionObject)
            {
                string originalMessage = "Exception caught restoring contract: %1. Stack Trace: %2";
                List<String> messageParams = new List<String>();
                messageParams.Add(exceptionObject.Message);
                messageParams.Add(exceptionObject.StackTrace);

                System.Diagnostics.StackTrace stackTrace = new System.Diagnostics.StackTrace();
                System.Diagnostics.StackFrame stackInfo = stackTrace.GetFrame(0);
                int lineNumberd = stackInfo.GetFileLineNumber();
                string fileName = stackInfo.GetFileName();

                return SyncAPI.Error.SetAPIErrorWithParameters((int)SyncAPIErrorConstants.SyncAPIError_ContractRestoreMappingFilesFailed, originalMessage, messageParams, fileName, lineNumberd, iAnywhere.SyncApi.Error.Attributes.KnownErrorWithHardcodedText);
            }

            // 0 means all four copies ran without an exception. A missing source file still counts
            // as success.
            return 0;
        }

        /// <summary>
        /// Both names are relative to GetUserDataPath() plus "\Mapping\". It returns true whenever
        /// it returns at all, and IO failures surface as exceptions to the caller's catch.
        /// </summary>
        private bool MappingFileCopy(string sourceFile, string destinationFile, bool removeAfterCopy)
        {
            // Create our mapping folder names and create a path from them.

            string userMappingFolder;
            userMappingFolder = SyncObject.Instance.GetUserDataPath() + "\\Mapping\\";

            // The destination is removed first because File.Copy without overwrite throws when the
            // target exists. If the source is missing, the destination is still deleted and not
            // replaced.
            if (System.IO.File.Exists(userMappingFolder + destinationFile))
            {
                // Delete the current existing file
                System.IO.File.Delete(userMappingFolder + destinationFile);
            }

            if (System.IO.File.Exists(userMappingFolder + sourceFile))
            {
                // Copy the saved file to the active file name so ADL can use it.
                System.IO.File.Copy(userMappingFolder + sourceFile, userMappingFolder + destinationFile);
            }

            // Checked again because the copy above runs only when the source exists. With
            // removeAfterCopy false, the source is kept.
            if (removeAfterCopy && System.IO.File.Exists(userMappingFolder + sourceFile))
            {
                // Delete the saved file.
                System.IO.File.Delete(userMappingFolder + sourceFile);
            }

            return true;

        }
    }
}
