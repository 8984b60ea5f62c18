/*
 * Top-level video feature view model: builds the computer and GallaVia child view models, the
 * controller and the discovery screen, then picks the starting tab and shows the active content.
 */
using CalneVio.Common;
using CalneVio.Common.Commands;
using CalneVio.Common.Configuration;
using CalneVio.Media.Commands;
using CalneVio.Media.Controllers;
using CalneVio.Media.Controllers.Videos;
using CalneVio.Media.Controllers.WindowsSceneChange;
using CalneVio.Media.ViewModel.FileSystem;
using CalneVio.Common.Utils;
using Torrora.Media.Sync;
using CalneVio.Media.ViewModel.Common;
using Torrora.Application.Utilities.Configuration;
using CalneVio.Services.Configuration;

namespace CalneVio.Media.ViewModel.Videos
{
	internal sealed class VideoViewModel : FsdsFeatureViewModelBase<VideoSyncService, VideoImportService>
	{
		internal VideoViewModel()
			: base()
		{
			ComputerFsdsViewModel = new ComputerVideosViewModel(this);
			GallaViaFsdsViewModel = new GallaViaVideosViewModel(this);
			Controller = new VideoController(this);
			// Must follow the computer view model's creation, since it reuses that model's
			// FsdsStrings.
			DiscoveryScreenViewModel = new VideoDiscoveryScreenViewModel(BBMusicSyncAPI.Resolver, this, ComputerFsdsViewModel.FsdsStrings);

			DiscoveryScreenViewModel.Initialize();

			IsFeatureSupported = true;
			SetStartingVideosTab();
			ContentComputer = ComputerFsdsViewModel;
			ContentDevice = GallaViaFsdsViewModel;
			// Both content slots are assigned before this call so the active one can be shown.
			ShowActiveContent();
		}

		private void SetStartingVideosTab()
		{
			// Reads the machine-level VideosTabSelectedIndex setting from the media section,
			// defaulting to tab 0.
			SelectedIndex = SimpleConfiguration.GetSetting<int>(
				MediaSyncApplication.Resolver,
				MediaConfiguration.MediaSection,
				ConfigurationLevel.Machine,
				MediaConfiguration.VideosTabSelectedIndex,
				0);
		}

		public void ResetFilters()
		{
			ComputerFsdsViewModel.ResetFilters();
		}
	}
}
