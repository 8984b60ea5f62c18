using CalneVio.Media.Controllers.FileSystem;
using CalneVio.Common.Resources;

namespace CalneVio.Media.Controllers.Videos
{
    /// <summary>
    /// Supplies the video-specific texts for the shared file-system sync and import screens. Each
    /// member maps to one localized Language resource, with the same names for every media type.
    /// </summary>
    public struct VideoStrings : IFsdsStrings
    {
        /// <summary>
        /// Gets the 'file items could not be transferred' string.
        /// </summary>
        public string FileItemsCouldNotBeTransferred
        {
            get { return Language.___VideosCouldNotBeTransferred; }
        }

        /// <summary>
        /// Gets the 'file item' string.
        /// </summary>
        public string FileItem
        {
            get { return Language.___Video; }
        }

        /// <summary>
        /// Gets the 'file items' string.
        /// </summary>
        public string FileItems
        {
            get { return Language.___Videos; }
        }

        /// <summary>
        /// Gets the 'file items name for resource' string.
        /// </summary>
        public string FileItemsNameForResource
        {
            // This is not localized. It is a fixed key fragment used to build resource names, so
            // changing it would break those lookups.
            get { return "Videos"; }
        }

        /// <summary>
        /// Gets the 'file items lower case' string.
        /// </summary>
        public string FileItemsLowerCase
        {
            get { return Language.___VideosLowerCase; }
        }

        /// <summary>
        /// Gets the 'all file items' string.
        /// </summary>
        public string AllFileItems
        {
            get { return Language.___AllVideos; }
        }

        /// <summary>
        /// Gets the 'selected file items' string.
        /// </summary>
        public string SelectedFileItems
        {
            get { return Language.___SelectedVideos; }
        }

        /// <summary>
        /// Gets the 'file item count' string.
        /// </summary>
        public string FileItemCount
        {
            get { return Language.___VideoCount; }
        }

        /// <summary>
        /// Gets the 'file item count single' string.
        /// </summary>
        public string FileItemCountSingle
        {
            get { return Language.___VideoCountSingle; }
        }

        /// <summary>
        /// Gets the 'file item count single filtered' string.
        /// </summary>
        public string FileItemCountSingleFiltered
        {
            get { return Language.___VideoCountSingleFiltered; }
        }

        /// <summary>
        /// Gets the 'file item count format2' string.
        /// </summary>
        public string FileItemCountFormat2
        {
            get { return Language.___VideoCountFormat2; }
        }

        /// <summary>
        /// Gets the 'file item count no brackets' string.
        /// </summary>
        public string FileItemCountNoBracketsSingle
        {
            get { return Language.___VideoCountNoBracketsSingle; }
        }

        /// <summary>
        /// Gets the 'file item count no brackets' string.
        /// </summary>
        public string FileItemCountNoBracketsFormat1
        {
            get { return Language.___VideoCountNoBracketsFormat1; }
        }

        /// <summary>
        /// Gets the 'syncing file items' string.
        /// </summary>
        public string SyncingFileItems
        {
            get { return Language.___SyncingVideos; }
        }

        /// <summary>
        /// Gets the 'add folder description' string.
        /// </summary>
        public string AddFolderDescription
        {
            get { return Language.___AddVideoFolderDescription; }
        }

        /// <summary>
        /// Gets the 'invalid folder' string.
        /// </summary>
        public string InvalidFolder
        {
            get { return Language.___InvalidVideoFolder; }
        }

        /// <summary>
        /// Gets the 'invalid folder label' string.
        /// </summary>
        public string InvalidFolderLabel
        {
            get { return Language.___InvalidVideoFolderLabel; }
        }

        /// <summary>
        /// Gets the 'folder warning label' string.
        /// </summary>
        public string FolderWarningLabel
        {
            get { return Language.___VideoFolderWarningLabel; }
        }

        /// <summary>
        /// Gets the 'no file items available' string.
        /// </summary>
        public string NoFileItemsAvailable
        {
            get { return Language.___NoVideosAvailable; }
        }

        /// <summary>
        /// Gets the 'no file items in folder' string.
        /// </summary>
        public string NoFileItemsInFolder
        {
            get { return Language.___NoVideosInFolder; }
        }

        /// <summary>
        /// Gets the 'view unsynchronized file items' string.
        /// </summary>
        public string ViewUnsynchronizedFileItems
        {
            get { return Language.___ViewUnsynchronizedVideos; }
        }

        /// <summary>
        /// Gets the 'sync completed successfully' string.
        /// </summary>
        public string SyncCompletedSuccessfully
        {
            get { return Language.___VideoSyncCompletedSuccessfully; }
        }

        /// <summary>
        /// Gets the 'add file items from PC' string.
        /// </summary>
        public string AddFileItemsFromPcToDevice
        {
            get { return Language.___AddVideosFromPCToDevice; }
        }

        /// <summary>
        /// Gets the 'all device file items' string.
        /// </summary>
        public string AllDeviceFileItems
        {
            get { return Language.___AllDeviceVideos; }
        }

        /// <summary>
        /// Gets the 'all new device file items' string.
        /// </summary>
        public string AllNewDeviceFileItems
        {
            get { return Language.___NewVideos; }
        }

        /// <summary>
        /// Gets the 'importing files' string.
        /// </summary>
        public string ImportingFiles
        {
            get { return Language.___ImportingVideos; }
        }

        /// <summary>
        /// Gets the 'import path label' string.
        /// </summary>
        public string ImportPathLabel
        {
            get { return Language.___ImportVideoPathLabel; }
        }

        /// <summary>
        /// Gets the 'view imported files' string.
        /// </summary>
        public string ViewImportedFiles
        {
            get { return Language.___ViewImportedVideos; }
        }

        /// <summary>
        /// Gets the 'import finished' string.
        /// </summary>
        public string ImportFinished
        {
            get { return Language.___VideoImportFinished; }
        }

        /// <summary>
        /// Gets the 'import finished with errors' string.
        /// </summary>
        public string ImportFinishedWithErrors
        {
            get { return Language.___VideoImportFinishedWithErrors; }
        }

        /// <summary>
        /// Gets the 'no files on device' string.
        /// </summary>
        public string NoFilesOnDevice
        {
            get { return Language.___NoVideosOnDevice; }
        }

        /// <summary>
        /// Gets the 'no files on device' string.
        /// </summary>
        public string NoFilesOnDeviceNew
        {
            get { return Language.___NoVideosOnDeviceNew; }
        }

        /// <summary>
        /// Gets the 'no files match the search term' string.
        /// </summary>
        public string NoFilesMatchSearch
        {
            get { return Language.___NoVideosMatchSearch; }
        }

        /// <summary>
        /// Gets the 'show imported files hint' string.
        /// </summary>
        public string ShowImportedFilesHint
        {
            get { return Language.___ShowImportedVideosHint; }
        }

        /// <summary>
        /// Gets the 'GallaVia Camera files' string.
        /// </summary>
        public string GallaViaCameraFiles
        {
            get { return Language.___GallaViaCameraVideos; }
        }

        /// <summary>
        /// Gets the 'import file items from device to the PC' string.
        /// </summary>
        public string ImportFileItemsFromDeviceToComputer
        {
            get { return Language.___ImportVideosFromDeviceToComputer; }
        }

        /// <summary>
        /// Gets the 'destination folder' string.
        /// </summary>
        public string DestinationFolder
        {
            get { return Language.___VideoDestinationFolder; }
        }

        /// <summary>
        /// Gets the 'change import destination' string.
        /// </summary>
        public string ChangeImportDestination
        {
            get { return Language.___ChangeVideoImportDestination; }
        }

        /// <summary>
        /// Gets the 'import complete successfully' string.
        /// </summary>
        public string ImportCompletedSuccessfully
        {
            get { return Language.___VideoImportCompletedSuccessfully; }
        }

        /// <summary>
        /// Gets the 'refresh service' string.
        /// </summary>
        public string RefreshService
        {
            get { return Language.___RefreshVideoService; }
        }

        /// <summary>
        /// Gets the 'show imported items' string.
        /// </summary>
        public string ShowImportedItems
        {
            get { return Language.___ShowImportedVideos; }
        }

        /// <summary>
        /// Gets the 'check new items by default' string.
        /// </summary>
        public string CheckNewItemsByDefault
        {
            get { return Language.___CheckNewVideosByDefault; }
        }

        /// <summary>
        /// Gets the 'no media selected for import' string.
        /// </summary>
        public string NoMediaSelectedForImport
        {
            get { return Language.___ImportNoVideosSelected; }
        }

        /// <summary>
        /// Gets the 'no media selected for import' title string.
        /// </summary>
        public string NoMediaSelectedForImportTitle
        {
            get { return Language.___ImportNoVideosSelectedTitle; }
        }

        /// <summary>
        /// Gets the 'select folders for media sharing' string.
        /// </summary>
        public string SelectFoldersForMediaSharing
        {
            get { return Language.___SelectVideosForMediaSharing; }
        }

        /// <summary>
        /// Gets the 'import file' string.
        /// </summary>
        public string ImportFiles
        {
            get { return Language.___ImportVideos; }
        }

        /// <summary>
        /// Gets the 'sync file items' string.
        /// </summary>
        public string SyncFileItems
        {
            get { return Language.___SyncVideos; }
        }

        /// <summary>
        /// Gets the 'import feature description' string.
        /// </summary>
        public string ImportFeatureDescription
        {
            get { return Language.___DiscoveryFsdsImportVideosDescription; }
        }

        /// <summary>
        /// Gets the 'sync feature description' string.
        /// </summary>
        public string SyncFeatureDescription
        {
            get { return Language.___DiscoveryFsdsSyncVideosDescription; }
        }
    }
}
