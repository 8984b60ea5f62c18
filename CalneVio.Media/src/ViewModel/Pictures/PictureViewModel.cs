/*
 * PictureViewModel wires up the pictures feature. It builds the computer-side and device-side view
 * models, hands the computer side's FsdsStrings to the discovery screen and initializes it, and
 * creates PictureController. It then restores the starting tab, assigns the two view models as
 * computer and device content, and shows the active content last, after all of these are in place.
 */
using CalneVio.Common.Commands;
using CalneVio.Common.ViewModel;
using CalneVio.Common.ViewModel.Helpers;
using CalneVio.Media.Controllers;
using CalneVio.Media.Controllers.Pictures;
using CalneVio.Media.ViewModel.FileSystem;
using Torrora.Application.Utilities;
using Torrora.Application.Utilities.Configuration;
using Torrora.Common.Filesystem;
using Torrora.Common.Datatypes.Collections;
using Torrora.Common.Utilities;

using CalneVio.Common.Configuration;
using CalneVio.Services.Configuration;
using Torrora.Media.Sync;

namespace CalneVio.Media.ViewModel.Pictures
{
    /// <summary>
    /// ViewModel for Picture Control
    /// </summary>
    internal sealed class PictureViewModel : FsdsFeatureViewModelBase<PictureSyncService, PictureImportService>
    {
        #region Constructors

        /// <summary>
        /// Internal constructor for <see cref="PictureViewModel" />.
        /// </summary>
        internal PictureViewModel()
        {
            ComputerFsdsViewModel = new ComputerPicturesViewModel(this);
            GallaViaFsdsViewModel = new GallaViaPicturesViewModel(this);

            // Needs ComputerFsdsViewModel already built, since its FsdsStrings are passed in.
            DiscoveryScreenViewModel = new PictureDiscoveryScreenViewModel(BBMusicSyncAPI.Resolver, this, ComputerFsdsViewModel.FsdsStrings);
            DiscoveryScreenViewModel.Initialize();

            Controller = new PictureController(this);
            SetStartingPicturesTab();

            ContentComputer = ComputerFsdsViewModel;
            ContentDevice = GallaViaFsdsViewModel;

            ShowActiveContent();
        }

        #endregion

        #region Private Function

        private void SetStartingPicturesTab()
        {
            // Reads the machine-level PicturesTabSelectedIndex setting, falling back to 0 when it
            // is absent, before ShowActiveContent runs.
            SelectedIndex = SimpleConfiguration.GetSetting<int>(
                    MediaSyncApplication.Resolver,
                    MediaConfiguration.MediaSection,
                    ConfigurationLevel.Machine,
                    MediaConfiguration.PicturesTabSelectedIndex,
                    0);
        }
        #endregion
       
    }
}
