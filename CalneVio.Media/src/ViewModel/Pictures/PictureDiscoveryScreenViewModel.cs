/*
 * Picture variant of the discovery screen. It passes the picture sync and import service types,
 * the "ShowPictureDiscoveryScreen" key and the computer and device picture help topics to the
 * base, then sets the header text.
 */
using Microsoft.Practices.Unity;
using Torrora.Application.Utilities.Configuration;
using CalneVio.Common.Commands;
using CalneVio.Common.Resources;
using CalneVio.Media.Controllers.FileSystem;
using CalneVio.Media.ViewModel.FileSystem;
using Torrora.Media.Sync;

namespace CalneVio.Media.ViewModel.Pictures
{
    internal sealed class PictureDiscoveryScreenViewModel : FsdsDiscoveryScreenViewModel<PictureSyncService, PictureImportService>
    {
        public PictureDiscoveryScreenViewModel(IUnityContainer unityContainer, PictureViewModel featureViewModel, IFsdsStrings fsdsStrings)
            : base(unityContainer, featureViewModel, fsdsStrings, "ShowPictureDiscoveryScreen", HelpType.DiscoveryComputerPictures, HelpType.DiscoveryDevicePictures)
        {
            FeatureHeader = Language.___DiscoveryHeaderPictures;
        }
    }
}
