/*
 * Raised by DiskMap.InitTable when reading the header or laying out the table fails with an
 * IOException.
 */
namespace Torrora.Common.Filesystem.Diskmap
{
    public class InvalidHeapFileException : DiskMapException
    {
        public InvalidHeapFileException() : base("Invalid heap file")
        {
        }
    }
}
