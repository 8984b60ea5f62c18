/*
 * Plain record of one session folder: its media id, folder path, and subfolder and shared flags.
 * The parameterless constructor and setters let the store populate it.
 */
namespace Torrora.Media.DataAccess.Accessors
{
    public class MediaSessionInfo
    {
        /// <summary>
        /// IsShared defaults to true when it is not given.
        /// </summary>
        public MediaSessionInfo(long mediaId, string folderPath, bool includeSubfolders)
            : this(mediaId, folderPath, includeSubfolders, true)
        {
        }

        public MediaSessionInfo(long mediaId, string folderPath, bool includeSubfolders, bool isShared)
        {
            MediaId = mediaId;
            FolderPath = folderPath;
            IncludeSubfolders = includeSubfolders;
            IsShared = isShared;
        }

        public MediaSessionInfo()
        {
        }

        public bool IncludeSubfolders { get; set; }

        public long MediaId { get; set; }

        public string FolderPath { get; set; }

        public bool IsShared { get; set; }
    }
}
