/*
 * StreamLocation hands Transform the source path and its stream builder, and calls CancelTransform
 * to stop.
 */
using Torrora.Common.Filesystem;
using Torrora.Common.Filesystem.StreamBuilders;

namespace Torrora.Media.Transport
{
    public interface IFileTransformer
    {
        void Transform(IFilePath sourceFilePath, StreamBuilder streamBuilder);
        bool CancelTransform();
    }
}
