// Error code names the Sync API code uses and no file declares; each is joined to its number in ErrorID.
namespace iAnywhere.SyncApi
{
    /// <summary>Return value of the SyncObject methods that succeed.</summary>
    public static class SyncAPIErrors
    {
        public const int SUCCESS = ErrorID.Success;
    }

    /// <summary>Error codes of the profile, contract and sync-start checks.</summary>
    public enum SyncApiErrorCodes
    {
        InternalUnexpectedException = ErrorID.ERR_InternalError,
        ContractReceiverProfileRequirement = ErrorID.ERR_UnableToAddContract,
        ContractExists = ErrorID.ERR_UnableToAddContract,
        ContractNotFound = ErrorID.ERR_InvalidContract,
        BadArgumentContractNotFound = ErrorID.ERR_InvalidContractId,
        ErrorSyncAlreadyInProgress = ErrorID.ERR_SyncStartFailedAlreadyInProgress,
        RemoveContractFailed = ErrorID.ERR_RemoveContractFailed,
        BackupContractNotFound = ErrorID.ERR_RestoreContractBackupContractDoesNotExist,
        ContractCreationFailed = ErrorID.ERR_RestoreContractCouldNotCreateContract,
        RestoreContractFailed = ErrorID.ERR_RestoreContractCouldNotRestoreContract,
        RestoreContractLoadFailed = ErrorID.ERR_RestoredContractLoadingException,
    }

    /// <summary>Error codes of the contract load, save, backup and restore paths.</summary>
    public enum SyncAPIErrorConstants
    {
        SyncAPIError_ContractSaveGeneralError = ErrorID.ERR_SaveContractFailed,
        SyncAPIError_RestoreContractInitializeLocalStorageFailed = ErrorID.ERR_ContractInitializationException,
        SyncAPIError_ContractLoadInvalidLiveContract = ErrorID.ERR_LoadBackupContractPassedNullContract,
        SyncAPIError_ContractBackupFailed = ErrorID.ERR_BackupFileCopyException,
        SyncAPIError_ContractRestoreInvalidLiveContract = ErrorID.ERR_LoadLiveContractPassedNullContract,
        SyncAPIError_ContractRestoreEngineError = ErrorID.ERR_LoadLiveContractIdMissmatch,
        SyncAPIError_ContractRestoreMappingFilesFailed = ErrorID.ERR_RestoreFileCopyException,
        SyncAPIError_EngineConfigurationCorrupt = ErrorID.ERR_CorruptDB,
    }
}
