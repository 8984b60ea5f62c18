using System.Runtime;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;
using CalneVio.Common.Configuration;
using CalneVio.Common.ViewModel;
using CalneVio.Common.Dialogs;
using CalneVio.Media.Controllers.FileSystem;
using CalneVio.Media.Controllers.Videos;
using CalneVio.Media.ViewModel.FileSystem;
using Torrora.Application.Logging;
using Torrora.Media;
using Torrora.Media.Sync;
using JetBrains.Annotations;

namespace CalneVio.Media.ViewModel.Videos
{
    /// <summary>
    /// ViewModel for GallaVia Video Control
    /// </summary>
    public sealed class GallaViaVideosViewModel : GallaViaFsdsViewModel<VideoImportService>
    {
        #region Constructors

        /// <summary>
        /// Constructor for <see cref="GallaViaVideosViewModel" />.
        /// </summary>
        /// <param name="appViewModel">The app view model providing the IViewPresenter. </param>
        public GallaViaVideosViewModel(ApplicationContentViewModel appViewModel)
            : base(appViewModel, new VideoStrings(), MediaSource.GeneralVideo)
        {
        }

        #endregion

        #region Override Methods

        /// <summary>
        /// Changes the import folder.
        /// </summary>
        protected override void ChangeImportFolder()
        {
            // Delegates to the shared options view model so the chosen video import folder is
            // stored in one place for all screens.
            MediaOptionsViewModel mediaOptionsViewModel = MediaSyncApplication.Application.MediaOptionsViewModel;
            // The command is run with no parameter; the options view model does the folder
            // selection itself.
            mediaOptionsViewModel.SelectVideoImportFolderCommand.Execute(null);
        }

        #endregion
    }
}
