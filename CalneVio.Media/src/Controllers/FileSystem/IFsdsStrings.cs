/*
 * A read-only text contract for the file-item screens. Every member is a get-only string, covering
 * item nouns, item counts, sync and import messages, folder warnings and empty-state text. Callers
 * only read these values, so the implementation decides the wording and language, and swapping the
 * implementation changes the text without touching the callers.
 */
namespace CalneVio.Media.Controllers.FileSystem
{
    public interface IFsdsStrings
    {
        string FileItem { get; }
        string FileItems { get; }
        string FileItemsNameForResource { get; }
        string FileItemsLowerCase { get; }
        string AllFileItems { get; }
        string SelectedFileItems { get; }
        /// <summary>
        /// Counts come as separate plain, single and single-filtered members, so the caller picks
        /// the member for its case instead of pluralizing one string.
        /// </summary>
        string FileItemCount { get; }
        string FileItemCountSingle { get; }
        string FileItemCountSingleFiltered { get; }
        string FileItemCountFormat2 { get; }
        string FileItemCountNoBracketsSingle { get; }
        string FileItemCountNoBracketsFormat1 { get; }
        string AddFileItemsFromPcToDevice { get; }
        string FileItemsCouldNotBeTransferred { get; }
        string SyncingFileItems { get; }
        string InvalidFolder { get; }
        string InvalidFolderLabel { get; }
        string FolderWarningLabel { get; }
        string NoFileItemsAvailable { get; }
        string NoFileItemsInFolder { get; }
        string ViewUnsynchronizedFileItems { get; }
        string SyncCompletedSuccessfully { get; }
        string AddFolderDescription { get; }
        string AllDeviceFileItems { get; }
        string AllNewDeviceFileItems { get; }

        
        /// <summary>
        /// From here on, most members cover importing from a device to the computer, plus feature
        /// labels for both import and sync.
        /// </summary>
        string ImportingFiles { get; }
        string ImportPathLabel { get; }
        string ViewImportedFiles { get; }
        string ImportFinished { get; }
        string ImportFinishedWithErrors { get; }
        string NoFilesOnDevice { get; }
        string NoFilesOnDeviceNew { get; }        
        string NoFilesMatchSearch { get; }             
        string ShowImportedFilesHint { get; }
        string GallaViaCameraFiles { get; }
        string ImportFileItemsFromDeviceToComputer { get; }
        string DestinationFolder { get; }
        string ChangeImportDestination { get; }
        string ImportCompletedSuccessfully { get; }
        string RefreshService { get; }
        string ShowImportedItems { get; }
        string CheckNewItemsByDefault { get; }
        string NoMediaSelectedForImport { get; }
        string NoMediaSelectedForImportTitle { get; }
        string SelectFoldersForMediaSharing { get; }
        string ImportFiles { get; }
        string SyncFileItems { get; }
        string ImportFeatureDescription { get; }
        string SyncFeatureDescription { get; }

    }
}
