using System;
using Torrora.Application.Utilities.IdResolution;
using Torrora.Media.FileSystem;

namespace Torrora.Media.Videos
{
    /// <summary> A library of all videos found in <see cref="MediaConfig"/> </summary>
    public interface IVideoLibrary : IFsdsLibrary, IIdResolver<IMediaRef, IFsdsFileItem>, IIdResolver<IntegerFsdsListId, IFsdsList>
    {
        /// <remarks>Video library objects return file items that mix the folder and file object models, so we have an additional event handler that exposes the specific type of PIM before callers ever receive a reference to it.</remarks>
        event EventHandler<FileItemInfoUpdatedEventArgs> VideoInfoUpdated;

        /// <summary>
        /// This pauses the background tasks that gather information about videos.
        /// </summary>
        void PauseInformationGatheringTasks();
        /// <summary>
        /// This resumes the information-gathering tasks that were stopped by
        /// PauseInformationGatheringTasks.
        /// </summary>
        void ResumeInformationGatheringTasks();
    }
}
