namespace Torrora.Common.Filesystem
{
    /// <summary>
    /// The untyped Combine the media-sync callers use (002, 060, 061): a sub folder of the folder.
    /// </summary>
    public static class FolderPathCombineExtensions
    {
        public static IFolderPath Combine(this IFolderPath folderPath, params string[] relativePaths)
        {
            return folderPath.Combine<IFolderPath>(relativePaths);
        }
    }
}
