/*
 * Base exception for disk map errors; deriving from IOException lets callers catch it together
 * with other I/O failures.
 */
using System.IO;

namespace Torrora.Common.Filesystem.Diskmap
{
    public class DiskMapException : IOException
    {
        public DiskMapException(string message) : base(message)
        {
        }
    }
}
