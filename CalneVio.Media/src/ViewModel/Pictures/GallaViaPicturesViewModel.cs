/*
 * Device-side picture import view built on the generic import view model with picture strings.
 * Changing the import folder runs the shared media options' picture import folder command.
 */
using CalneVio.Common.ViewModel;
using CalneVio.Media.Controllers.Pictures;
using CalneVio.Media.ViewModel.FileSystem;
using Torrora.Media;
using Torrora.Media.Sync;

namespace CalneVio.Media.ViewModel.Pictures
{
    public sealed class GallaViaPicturesViewModel : GallaViaFsdsViewModel<PictureImportService>
    {
        public GallaViaPicturesViewModel(ApplicationContentViewModel appViewModel)
            : base(appViewModel, new PictureStrings(), MediaSource.Device)
        {
        }
        
        protected override void ChangeImportFolder()
        {
            MediaOptionsViewModel mediaOptionsViewModel = MediaSyncApplication.Application.MediaOptionsViewModel;
            // Runs with a null parameter; this view model does not pass a folder.
            mediaOptionsViewModel.SelectPictureImportFolderCommand.Execute(null);
        }
    }
}
