/*
 * Compares an old and a new media item provider and returns the structural difference as event
 * arguments.
 */
using Torrora.Media.Library;

namespace Torrora.Media
{
    public interface ILibraryChangeDetector
    {
        LibraryStructureChangeEventArgs Diff(IMediaItemProvider oldLibrary, IMediaItemProvider newLibrary);
    }
}
