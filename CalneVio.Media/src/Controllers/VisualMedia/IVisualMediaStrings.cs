/*
 * Supplies the display text for visual media: labels, item counts in singular, filtered and
 * formatted forms, empty and invalid folder notices, and load and sync messages.
 */
namespace CalneVio.Media.Controllers.VisualMedia
{
  public interface IVisualMediaStrings
    {
        string FileItem { get; }
        string FileItemsLowerCase { get; }
        string AllFileItems { get; }
        string FileItemCount { get; }
        string FileItemCountSingle { get; }
        string FileItemCountSingleFiltered { get; }
        string FileItemCountFormat2 { get; }
        string FileItemCountNoBracketsSingle { get; }
        string FileItemCountNoBracketsFormat1 { get; }
        string InvalidFolder { get; }
        string InvalidFolderLabel { get; }
        string NoFileItemsInFolder { get; }
        string NoFileItemsInAllItemsList { get; }
        string AddFolderDescription { get; }
        string NoFilesMatchSearch { get; }
        string DataSourceLoadFailed { get; }
        string SyncOffMessage { get; }
        /// <summary>
        /// Each failure-message method takes the folder or original path the message concerns, so
        /// the text is built per call rather than read from a fixed property.
        /// </summary>
        string GetAddListFromRemoveableMediaFailedString(string folder);
        string GetAddListUnAuthorizedAccessFailedString(string folder);
        string GetAddListAlreadyExistsFailedString(string folder);
        string GetAddListGallaViaFolderFailedString(string folder);
        string GetUnexpectedFailureString(string originalPath);
    }
}
