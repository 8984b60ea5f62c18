/*
 * Supplies the picture wording that shared file-item code reads through the IFsdsStrings contract,
 * so the same screens and dialogs can show picture text instead of generic file text. The struct
 * has no fields, so every instance returns the same values, including a default one. Each getter
 * reads its Language resource on every access rather than caching it. Consumers such as the
 * sharing tab reach it through a view model's FsdsStrings property and pick the member that fits
 * the message they show.
 */
using CalneVio.Common.Resources;
using CalneVio.Media.Controllers.FileSystem;

namespace CalneVio.Media.Controllers.Pictures
{
    public struct PictureStrings : IFsdsStrings
    {
        public string FileItemsCouldNotBeTransferred
        {
            get { return Language.___PicturesCouldNotBeTransferred; }
        }

        /// <summary>
        /// Singular, plural and lower-case forms come from separate resources and are not derived
        /// from one another, so each can be translated on its own.
        /// </summary>
        public string FileItem
        {
            get { return Language.___Picture; }
        }

        public string FileItems
        {
            get { return Language.___Pictures; }
        }

        /// <summary>
        /// The only member that returns a literal instead of a Language lookup, so its value does
        /// not change with the display language.
        /// </summary>
        public string FileItemsNameForResource
        {
            get { return "Pictures"; }
        }

        public string FileItemsLowerCase
        {
            get { return Language.___PicturesLowerCase; }
        }

        public string AllFileItems
        {
            get { return Language.___AllPictures; }
        }

        public string SelectedFileItems
        {
            get { return Language.___SelectedPictures; }
        }

        /// <summary>
        /// Each count variant maps to its own picture resource with no shared template between
        /// them, so rewording one leaves the others untouched.
        /// </summary>
        public string FileItemCount
        {
            get { return Language.___PictureCount; }
        }

        public string FileItemCountSingle
        {
            get { return Language.___PictureCountSingle; }
        }

        public string FileItemCountSingleFiltered
        {
            get { return Language.___PictureCountSingleFiltered; }
        }

        public string FileItemCountFormat2
        {
            get { return Language.___PictureCountFormat2; }
        }

        public string FileItemCountNoBracketsSingle
        {
            get { return Language.___PictureCountNoBracketsSingle; }
        }

        public string FileItemCountNoBracketsFormat1
        {
            get { return Language.___PictureCountNoBracketsFormat1; }
        }

        public string SyncingFileItems
        {
            get { return Language.___SyncingPictures; }
        }

        public string AddFolderDescription
        {
            get { return Language.___AddPictureFolderDescription; }
        }

        public string InvalidFolder
        {
            get { return Language.___InvalidPictureFolder; }
        }

        public string InvalidFolderLabel
        {
            get { return Language.___InvalidVideoFolderLabel; }
        }

        public string FolderWarningLabel
        {
            get { return Language.___VideoFolderWarningLabel; }
        }

        public string NoFileItemsAvailable
        {
            get { return Language.___NoPicturesAvailable; }
        }

        public string NoFileItemsInFolder
        {
            get { return Language.___NoPicturesInFolder; }
        }

        public string ViewUnsynchronizedFileItems
        {
            get { return Language.___ViewUnsynchronizedPictures; }
        }

        public string SyncCompletedSuccessfully
        {
            get { return Language.___PictureSyncCompletedSuccessfully; }
        }

        public string AddFileItemsFromPcToDevice
        {
            get { return Language.___AddPicturesFromPCToDevice; }
        }

        /// <summary>
        /// Returns the same resource as AllFileItems, so the device-side and library-side "all"
        /// entries always show identical text; different wording would need a separate resource.
        /// </summary>
        public string AllDeviceFileItems
        {
            get { return Language.___AllPictures; }
        }

        public string AllNewDeviceFileItems
        {
            get { return Language.___NewPictures; }
        }

        /// <summary>
        /// The import members (progress, path label, completion with or without errors,
        /// destination, success) each read a dedicated picture import resource rather than the sync
        /// ones, so import and sync wording can differ.
        /// </summary>
        public string ImportingFiles
        {
            get { return Language.___ImportingPictures; }
        }

        public string ImportPathLabel
        {
            get { return Language.___ImportPicturePathLabel; }
        }

        public string ViewImportedFiles
        {
            get { return Language.___ViewImportedPictures; }
        }

        public string ImportFinished
        {
            get { return Language.___PictureImportFinished; }
        }

        public string ImportFinishedWithErrors
        {
            get { return Language.___PictureImportFinishedWithErrors; }
        }

        public string NoFilesOnDevice
        {
            get { return Language.___NoPicturesOnDevice; }
        }

        public string NoFilesOnDeviceNew
        {
            get { return Language.___NoPicturesOnDeviceNew; }
        }

        public string NoFilesMatchSearch
        {
            get { return Language.___NoPicturesMatchSearch; }
        }

        public string ShowImportedFilesHint
        {
            get { return Language.___ShowImportedPicturesHint; }
        }

        public string GallaViaCameraFiles
        {
            get { return Language.___GallaViaCameraPics; }
        }

        public string ImportFileItemsFromDeviceToComputer
        {
            get { return Language.___ImportPicturesFromDeviceToComputer; }
        }

        public string DestinationFolder
        {
            get { return Language.___PictureDestinationFolder; }
        }

        public string ChangeImportDestination
        {
            get { return Language.___ChangePictureImportDestination; }
        }

        public string ImportCompletedSuccessfully
        {
            get { return Language.___PictureImportCompletedSuccessfully; }
        }

        public string RefreshService
        {
            get { return Language.___RefreshPictureService; }
        }

        public string ShowImportedItems
        {
            get { return Language.___ShowImportedPictures; }
        }

        public string CheckNewItemsByDefault
        {
            get { return Language.___CheckNewPicturesByDefault; }
        }

        public string NoMediaSelectedForImport
        {
            get { return Language.___ImportNoPicturesSelected; }
        }

        public string NoMediaSelectedForImportTitle
        {
            get { return Language.___ImportNoPicturesSelectedTitle; }
        }

        public string SelectFoldersForMediaSharing
        {
            get { return Language.___SelectPicturesForMediaSharing; }
        }

        public string ImportFiles
        {
            get { return Language.___ImportPictures; }
        }

        public string SyncFileItems
        {
            get { return Language.___SyncPictures; }
        }

        /// <summary>
        /// Both feature descriptions read resources under the DiscoveryFsds prefix, a group apart
        /// from the other picture strings.
        /// </summary>
        public string ImportFeatureDescription
        {
            get { return Language.___DiscoveryFsdsImportPicturesDescription; }
        }

        public string SyncFeatureDescription
        {
            get { return Language.___DiscoveryFsdsSyncPicturesDescription; }
        }
    }
}
