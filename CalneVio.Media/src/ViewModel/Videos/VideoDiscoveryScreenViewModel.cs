/*
 * Video discovery screen: passes the video sync and import service types, a key string and two
 * help topics to the shared discovery base, then replaces the header text with the videos header.
 */
using Microsoft.Practices.Unity;
using CalneVio.Common.Commands;
using Torrora.Application.Utilities.Configuration;
using CalneVio.Services.Configuration;
using CalneVio.Media.Controllers.FileSystem;
using CalneVio.Media.ViewModel.FileSystem;
using CalneVio.Common.Resources;
using Torrora.Media.Sync;

namespace CalneVio.Media.ViewModel.Videos
{
	internal sealed class VideoDiscoveryScreenViewModel : FsdsDiscoveryScreenViewModel<VideoSyncService, VideoImportService>
	{
		public VideoDiscoveryScreenViewModel(IUnityContainer unityContainer, VideoViewModel featureViewModel, IFsdsStrings fsdsStrings)
			: base(unityContainer, featureViewModel, fsdsStrings, "ShowVideoSyncDiscoveryScreen", HelpType.SetupVideoSync,
					HelpType.ImportVideos)
		{
			FeatureHeader = Language.___DiscoveryHeaderVideos;
		}
	}
}
