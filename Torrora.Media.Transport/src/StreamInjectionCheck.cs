/*
 * Delegate StreamLocation.IsIdentical calls with itself, the other location and its file type.
 */
using Torrora.Common.Filesystem.StreamBuilders;

namespace Torrora.Media.Transport
{
    public delegate bool StreamIdenticalDelegate(ILocation source, ILocation destination, string fileType);
}
