/*
 * Sets up the computer-side picture sync view. It creates and initializes its controller. Its
 * optimization command pushes the current setting into the shared media options and applies them.
 * It also watches its own ServiceAvailable changes, and when the service becomes unavailable it
 * selects index 0 on the picture view and marks sync unusable. The handler is detached on
 * disposal.
 */
using CalneVio.Common;
using CalneVio.Common.ViewModel;
using CalneVio.Media.Controllers.Pictures;
using CalneVio.Media.ViewModel.FileSystem;
using Torrora.Media;
using Torrora.Media.Sync;
using System.ComponentModel;

namespace CalneVio.Media.ViewModel.Pictures
{
    public sealed class ComputerPicturesViewModel : ComputerFsdsViewModel<PictureSyncService>
    {
        public ComputerPicturesViewModel(ApplicationContentViewModel appViewModel) :
            base(appViewModel, new PictureStrings(), MediaSource.Computer)
        {
            Controller = new ComputerPicturesController(this);
            Controller.Initialize();

            OptimizationOnSelectionChangedCommand = new CommandBase(
                            arg =>
                            {
                                var options = MediaSyncApplication.Application.MediaOptionsViewModel;
                                // Marked unusable before the options are applied.
                                IsSyncServiceUsable = false;

                                // Sets the picture optimization option to IsOptimizationOn, then
                                // applies all pending options with a null parameter.
                                options.SetOptimizePicturesCommand.Execute(IsOptimizationOn);
                                options.ApplyCommand.Execute(null);
                            },
                            arg => CanEnableSyncControls());

            PropertyChanged += OnPropertyChanged;
        }
        void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "ServiceAvailable")
            {
                PictureViewModel featureViewModel = ApplicationViewModel as PictureViewModel;
                // Acts only when the service has become unavailable and the application view model
                // is a PictureViewModel; the service becoming available again changes nothing
                // here.
                if((featureViewModel != null) && (!ServiceAvailable))
                {
                    featureViewModel.SelectedIndex = 0;
                    IsSyncServiceUsable = false;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Detaching the handler from its own PropertyChanged event stops it from running
                // during or after teardown.
                PropertyChanged -= OnPropertyChanged;
            }

            base.Dispose(disposing);
        }
    }
}
