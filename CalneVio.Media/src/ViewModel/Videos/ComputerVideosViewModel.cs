/*
 * Computer-side video view model: it creates and initializes its controller, then offers a
 * high-bitrate command and an optimization command that applies that bitrate and toggles
 * transcoding. It also watches its own ServiceAvailable changes and unhooks that handler on
 * dispose.
 */
using System.ComponentModel;
using Torrora.Application.Logging;
using CalneVio.Common;
using CalneVio.Common.Resources;
using CalneVio.Media.Controllers.FileSystem;
using CalneVio.Media.Controllers.Videos;
using CalneVio.Services.Configuration;
using CalneVio.Media.ViewModel.FileSystem;
using CalneVio.Common.ViewModel;
using Torrora.Media;
using Torrora.Media.Sync;
using Torrora.Media.Transport;
using Torrora.Application.Utilities.Configuration;

namespace CalneVio.Media.ViewModel.Videos
{
	public sealed class ComputerVideosViewModel : ComputerFsdsViewModel<VideoSyncService>
	{
		private readonly CommandViewModel _activeVideoBitrate;

		public ComputerVideosViewModel(ApplicationContentViewModel appViewModel)
			: base(appViewModel, new VideoStrings(), MediaSource.Videos)
		{
			Controller = new ComputerVideosController(this);
			Controller.Initialize();

			_activeVideoBitrate =
				new CommandViewModel(Language.___VideoHighBitrateLabel, new CommandBase(arg => ControllerVideos.SetVideoBitrate(100)));

			// Runs the bitrate command before toggling transcoding, and can run only while
			// CanEnableSyncControls returns true.
			OptimizationOnSelectionChangedCommand =
				new CommandBase(arg =>
					                {
					                	ActiveVideoBitrate.Command.Execute(null);
					                	ControllerVideos.ToggleVideoTranscoding();
					                },
				                arg => CanEnableSyncControls());
			PropertyChanged += OnPropertyChanged;
		}

		public CommandViewModel ActiveVideoBitrate
		{
			get { return _activeVideoBitrate; }
		}

		private ComputerVideosController ControllerVideos
		{
			// Controller must be a ComputerVideosController, as set in the constructor, or this
			// cast throws.
			get { return (ComputerVideosController) Controller; }
		}

		private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "ServiceAvailable")
			{
				var videoViewModel = ApplicationViewModel as VideoViewModel;
				// When the service becomes unavailable under a VideoViewModel, that parent
				// switches to tab index 0 and sync is marked unusable; becoming available changes
				// nothing here.
				if (videoViewModel != null && !ServiceAvailable)
				{
					videoViewModel.SelectedIndex = 0;
					IsSyncServiceUsable = false;
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				PropertyChanged -= OnPropertyChanged;
			base.Dispose(disposing);
		}
	}
}
