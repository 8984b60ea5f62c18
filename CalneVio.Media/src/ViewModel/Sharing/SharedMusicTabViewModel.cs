using System.Windows.Input;
using CalneVio.Common.ViewModel;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Configuration;
using Torrora.Common.Filesystem;
using CalneVio.Common.Configuration;
using CalneVio.Common.Utilities;
using CalneVio.Media.Controllers.Sharing;
using Torrora.Media;
using JetBrains.Annotations;
using Microsoft.Practices.Composite.Presentation.Commands;
using CalneVio.Common.Commands;
using Torrora.Media.Sync;

namespace CalneVio.Media.ViewModel.Sharing
{
    /// <summary>
    /// The ViewModel for <see cref="SharedMusicTabBehavior"/>
    /// </summary>
    public class SharedMusicTabViewModel : ViewModelBase
    {
        #region Fields

        private bool _isMusicSharingEnabled;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SharedMusicTabViewModel" /> class.
        /// </summary>
        public SharedMusicTabViewModel()
        {
            // Reuses the application-wide options view model instead of creating one, so option
            // changes made here are seen by every other screen holding it.
            MediaOptionsViewModel = MediaSyncApplication.Application.MediaOptionsViewModel;
        }

        #endregion

        #region Commands

        /// <summary>
        /// Command to enable or disable sharing of music
        /// </summary>
        public ICommand MusicSharingChanged { get; set; }

        #endregion

        #region Properties

        /// <summary>
        /// Gets indication if music sharing is enabled
        /// </summary>
        public bool IsMusicSharingEnabled
        {
            get
            {
                return _isMusicSharingEnabled;
            }

            // Notifies on every assignment; MusicSharingChanged is a separate command and is not
            // invoked by this setter.
            set
            {
                _isMusicSharingEnabled = value;
                OnPropertyChanged("IsMusicSharingEnabled");
            }
        }

        #region MyMusic properties

        /// <summary>
        /// Gets the media options view model.
        /// </summary>
        /// <value>The media options view model</value>
        public MediaOptionsViewModel MediaOptionsViewModel { get; private set; }

        #endregion

        #endregion

    }
}
