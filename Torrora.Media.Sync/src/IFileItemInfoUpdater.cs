using System;
using Torrora.Media.FileSystem;
using Torrora.Media.Sync.SyncControllers;

namespace Torrora.Media.Sync
{
    /// <summary>
    /// Used as an abstraction for the video info updater and the picture info updated.
    /// As these two classes are very similar, we want to establish the common
    /// action contract in an interface so both can easily use the abstractions
    /// </summary>
    public interface IFileItemInfoUpdater : IDisposable 
    {
        /// <summary>
        /// Action event that gets raised when the update should be used
        /// </summary>
        event EventHandler<FileItemInfoUpdatedEventArgs> InfoUpdatedEvent;

        /// <summary>
        /// Responsible for processing an action
        /// </summary>
        /// <param name="controller">The controller that will handle refreshing the library</param>
        void ProcessInfoUpdates(ISyncController controller);

        /// <summary>
        /// Used for deciding when the action should be performed, usually used
        /// in response to an event on the media item factory
        /// </summary>
        void AddInfoUpdate(FileItemInfoUpdatedEventArgs e);
    }
}
