namespace Torrora.Common.Filesystem
{
    /// <summary>
    /// The untyped Combine the media-sync callers use (Torrora.Application.Utilities, Torrora.Media.Source, Torrora.Media.Sync): a sub folder of the folder.
    /// </summary>
    public static class FolderPathCombineExtensions
    {
        public static IFolderPath Combine(this IFolderPath folderPath, params string[] relativePaths)
        {
            return folderPath.Combine<IFolderPath>(relativePaths);
        }
    }
}
