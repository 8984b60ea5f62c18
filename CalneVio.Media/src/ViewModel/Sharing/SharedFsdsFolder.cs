/*
 * A folder path paired with a selection flag; neither property raises change notification.
 */
using Torrora.Common.Filesystem;

namespace CalneVio.Media.ViewModel.Sharing
{
    public class SharedFsdsFolder
    {
        public IFolderPath FolderPath { get; set; }

        public bool IsSelected { get; set; }
    }
}
