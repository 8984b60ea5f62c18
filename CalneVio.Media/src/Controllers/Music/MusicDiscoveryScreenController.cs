/*
 * Drives the music discovery screen shown during the first sync. It records which music source the
 * service reports whenever the data source changes. When the feature is shown, it requests the
 * source selected in the media options, but only if that source differs from the recorded one. The
 * constructor subscribes and Dispose unsubscribes.
 */
using Torrora.Common.Utilities;
using CalneVio.Common.ViewModel;
using CalneVio.Media.ViewModel.Music;
using Torrora.Media;
using Torrora.Media.Sync;

namespace CalneVio.Media.Controllers.Music
{
    /// <summary>
    /// Controller for the Music Discovery screen (First Sync Task)
    /// </summary>
    public class MusicDiscoveryScreenController : MediaDiscoveryScreenController
    {
        public MusicDiscoveryScreenController(DiscoveryScreenViewModelBase viewModel)
            : base(viewModel)
        {
            // The music service is also assigned to the base SyncService, so base discovery logic
            // works with the same instance.
            MusicService = Api.GetService<IMusicService>();
            SyncService = MusicService;
            // The as-cast leaves ViewModel null if a different view model type is passed in.
            ViewModel = viewModel as MusicDiscoveryScreenViewModel;

            SubscribeToEvents();
        }

        private IMusicService MusicService { get; set; }
        private MusicDiscoveryScreenViewModel ViewModel { get; set; }

        protected override void ShowFeature()
        {
            MediaSource selectedMusicSource = MediaSyncApplication.Application.MediaOptionsViewModel.SelectedMusicSource;
            // A source request is sent only when the options selection differs from the recorded
            // original.
            if (ViewModel.OriginalMusicSource != MediaSyncApplication.Application.MediaOptionsViewModel.SelectedMusicSource)
            {
                MusicService.RequestMusicSource(selectedMusicSource);
            }

            base.ShowFeature();
        }

        private void OnMusicSourceChanging(object sender, MediaSourceEventArgs args)
        {
            // Records the source taken from the change event, which ShowFeature later compares
            // against.
            ViewModel.OriginalMusicSource = args.MediaSource;
        }

        private void SubscribeToEvents()
        {
            // If no music service was found, nothing is subscribed, and the matching check in
            // UnsubscribeFromEvents does nothing.
            if (MusicService == null)
            {
                return;
            }
            MusicService.MusicDataSourceChanging += OnMusicSourceChanging;
        }

        private void UnsubscribeFromEvents()
        {
            if (MusicService == null)
            {
                return;
            }
            MusicService.MusicDataSourceChanging -= OnMusicSourceChanging;
        }

        protected override void Dispose(bool isDisposing)
        {
            // make sure the base is called
            base.Dispose(isDisposing);

            if (isDisposing)
            {
                UnsubscribeFromEvents();
            }
        }
    }
}
