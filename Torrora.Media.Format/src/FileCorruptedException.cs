/*
 * IOException without a message that the box readers throw on malformed box sizes.
 */
using System.IO;

namespace Torrora.Media.Format
{
    public class FileCorruptedException : IOException
    {
        public FileCorruptedException()
        {
        }
    }
}
