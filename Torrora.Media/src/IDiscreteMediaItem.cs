/*
 * Contract for a file-backed media item that exposes its file path and size.
 */
using Torrora.Common.Filesystem;

namespace Torrora.Media
{
    public interface IDiscreteMediaItem : IFileMediaItem
    {
        IFilePath FilePath { get; }
        long FileSize { get; }

    }
}
