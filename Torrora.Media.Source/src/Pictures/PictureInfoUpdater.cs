using CalneVio.Services.Tasks;
using Torrora.Media.FileSystem;

namespace Torrora.Media.Source.Pictures
{
    ///<summary>
    /// For performance reason, no image info will be updated on load or refresh
    ///</summary>
    public class PictureInfoUpdater : IFsdsFileItemInfoUpdater
    {
        /// <summary>
        /// No info should be updated
        /// </summary>
        public void UpdateInfoOnLibraryLoad(MediaSource mediaSource)
        {
        }

        /// <summary>
        /// Always return empty status
        /// </summary>
        public FileInfoStatus GetInProgressFileInfoStatus()
        {
            // Zero counts report "nothing in progress", because picture info is never gathered in
            // the background.
            return new FileInfoStatus(0, 0);
        }

        /// <summary>
        /// No expedited info task
        /// </summary>
        public Task GetExpeditedInfoTask()
        {
            // Callers must handle a null task, since no task is ever created for pictures.
            return null;
        }

        /// <summary>
        /// do nothing
        /// </summary>
        public void RunExpeditedItemInfoTask()
        {
        }

        /// <summary>
        /// No info task added
        /// </summary>
        public void AddInfoTask(IFsdsList addedList, string setthumbnailtask)
        {
        }

        /// <summary>
        /// do nothing
        /// </summary>
        public void RunSetFileItemInfoTask(IFsdsList pictureList, int delay)
        {
        }

        /// <summary>
        /// No picture info task available
        /// </summary>
        public Task GetInfoTask(IFsdsList pictureList)
        {
            // Null means there is no info task for this list; callers must check for it.
            return null;
        }

        /// <summary>
        /// Do nothing
        /// </summary>
        public void WaitForInfoTasksToEnd(string taskNameSuffix)
        {
        }

        /// <summary>
        /// Do nothing
        /// </summary>
        public void AddOperationToInfoTask(IFsdsList list, Operation operation)
        {
        }

        /// <summary>
        /// Do nothing
        /// </summary>
        public void PauseAllInfoTasks()
        {
        }

        /// <summary>
        /// Do nothing
        /// </summary>
        public void ResumeAllInfoTasks()
        {
        }

        /// <summary>
        /// do nothing
        /// </summary>
        public void WaitForInfoTaskEnded(ILibraryFolder pictureFolder, string taskNameSuffix)
        {
        }

        /// <summary>
        /// do nothing
        /// </summary>
        public void WaitForInfoTaskEnded(IFsdsList pictureList, string taskNameSuffix)
        {
        }

        /// <summary>
        /// do nothing
        /// </summary>
        public void CancelInfoTask(ILibraryFolder libraryFolder)
        {
        }

        /// <summary>
        /// do nothing
        /// </summary>
        public void CancelInfoTask(IFsdsList pictureList)
        {
        }

        /// <summary>
        /// do nothing
        /// </summary>
        public void AddInfoTask(ILibraryFolder pictureFolder, string taskNameSuffix)
        {
        }

        /// <summary>
        /// No resource to dispose
        /// </summary>
        public void Dispose()
        {
        }
    }
}
