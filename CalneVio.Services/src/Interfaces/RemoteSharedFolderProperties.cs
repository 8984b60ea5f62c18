/*
 * Mutable field bag: a shared folder path plus read-write and hidden flags.
 */
using Torrora.Common.Filesystem;

namespace CalneVio.Services.Interfaces
{
    public class RemoteSharedFolderProperties
    {
        public IFolderPath FolderPath;
        public bool ReadWriteAccess;
        public bool Hidden;
    }
}
