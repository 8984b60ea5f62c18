/*
 * Configures the music variant of the discovery screen. It sets a fixed header, description and
 * image, creates its controller, and passes the configuration section and the
 * "ShowMusicDiscoveryScreen" key to the base. The extra content wraps the application's shared
 * media options view model, captured at construction. InitializeAdditionalContent creates that
 * content at most once and keeps an existing one on later calls.
 */
using Microsoft.Practices.Unity;
using Torrora.Application.Utilities.Configuration;
using CalneVio.Common;
using CalneVio.Common.Controllers;
using CalneVio.Common.Resources;
using CalneVio.Common.ViewModel;
using CalneVio.Media.Controllers.Music;
using Torrora.Media;

namespace CalneVio.Media.ViewModel.Music
{
    internal sealed class MusicDiscoveryScreenViewModel : DiscoveryScreenViewModelBase
    {
        /// <summary>
        /// A WPF pack URI for the header image embedded in the CalneVio.Media assembly.
        /// </summary>
        private const string HeaderImageUri = "pack://application:,,,/CalneVio.Media;component/Resources/SyncDiscoveryMusic.png";
        private readonly MediaOptionsViewModel _mediaOptionsViewModel;

        public MusicDiscoveryScreenViewModel(IUnityContainer unityContainer, MusicViewModel featureViewModel)
            : base(unityContainer, featureViewModel, MediaConfiguration.MediaSection, "ShowMusicDiscoveryScreen")
        {
            FeatureHeader = Language.___DiscoveryHeaderMusic;
            FeatureDescription = Language.___DiscoveryMusicFeatureDescription;
            FeatureHeaderImageUri = HeaderImageUri;
            // Captured once here; the content view model created later wraps this same instance.
            _mediaOptionsViewModel = MediaSyncApplication.Application.MediaOptionsViewModel;

            Controller = new MusicDiscoveryScreenController(this);
        }

        internal MediaSource OriginalMusicSource { get; set; }

        protected override void InitializeAdditionalContent()
        {
            // The guard keeps repeated initialization from replacing content that already exists.
            if (AdditionalContent == null)
            {
                AdditionalContent = new MusicDiscoveryContentViewModel(_mediaOptionsViewModel);
            }
        }
    }

    /// <summary>
    /// Holds the media options view model for the discovery screen's extra content area.
    /// </summary>
    internal class MusicDiscoveryContentViewModel : ViewModelBase
    {
        private MediaOptionsViewModel _mediaOptionsViewModel;

        public MusicDiscoveryContentViewModel(MediaOptionsViewModel mediaOptionsViewModel)
        {
            this.MediaOptionsViewModel = mediaOptionsViewModel;
        }

        public MediaOptionsViewModel MediaOptionsViewModel
        {
            get { return _mediaOptionsViewModel; }
            set
            {
                // Notifies on every assignment, even when the same instance is assigned again.
                _mediaOptionsViewModel = value;
                OnPropertyChanged("MediaOptionsViewModel");
            }
        }
    }
}
