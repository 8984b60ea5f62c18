/*
 * Delegate type mapping a file path to a buffer segment.
 */
using Torrora.Common.Filesystem;
using Torrora.Common.Filesystem.StreamBuilders;

namespace Torrora.Media.Transport
{
    public delegate BufferSegment TransformMediaDelegate(IFilePath filePath);
}
