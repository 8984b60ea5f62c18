/*
 * Wraps one music track for a selectable list. Name, filter text and the supported flag are read
 * from the track on each access. Check, enabled and selection state are held here with change
 * notification, and Checked keeps a localized CheckedState string in step. Whether the track is on
 * the device is fixed at construction.
 */
using System.Diagnostics.CodeAnalysis;
using CalneVio.Common.Controllers;
using CalneVio.Common.Resources;
using CalneVio.Common.ViewModel;
using CalneVio.Media.Controllers.Music;
using Torrora.Media;
using Torrora.Media.Music;

namespace CalneVio.Media.ViewModel.Music
{
    public class MusicTrackViewModel : ViewModelBase, IMusicViewModel, ISelectableMediaViewModel
    {
        private string _checkedState;
        private bool _isChecked;
        private bool _isEnabled;
        private bool _isSelected;
        private IMusicTrack _track;

        public MusicTrackViewModel(IMusicTrack track,
                                   bool isChecked,
                                   bool isEnabled,
                                   bool isOnDevice)
        {
            _track = track;
            // Going through the setter fills CheckedState even when isChecked is false.
            Checked = isChecked;
            IsEnabled = isEnabled;
            IsOnDevice = isOnDevice;
        }

        public IMusicTrack Track
        {
            get { return _track; }

            set
            {
                _track = value;
                // Notifies on every assignment; Name, FilterText and IsSupported raise no change
                // of their own when the track is replaced.
                OnPropertyChanged("Track");
            }
        }

        public IMediaItem Item
        {
            get { return Track; }
        }

        public void SetCheckedNoCommand(bool newCheckState)
        {
            // Assigns Checked directly without running any command; the property change still
            // notifies.
            Checked = newCheckState;
        }

        /// <summary>
        /// The name of this track.
        /// </summary>
        public string Name
        {
            get { return _track.Title; }
        }

        /// <summary>
        /// The text to be filtered against this track.
        /// </summary>
        public string FilterText
        {
            // The parts are joined without separators, e.g. "Intro" + "Live" + "Band" gives
            // "IntroLiveBand", so a filter match can span two fields. Album and Artist must be
            // non-null.
            get { return _track.Title + _track.Album.Name + _track.Artist.Name; }
        }

        /// <summary>
        /// Plain property; setting it raises no change notification.
        /// </summary>
        public bool IsFilteredOut { get; set; }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    OnPropertyChanged("IsEnabled");
                }
            }
        }

        /// <summary>
        /// Indicates if this track is supported or not
        /// </summary>
        public bool IsSupported
        {
            // Only Playable counts as supported; every other status is reported as unsupported.
            get { return (Track.LastKnownStatus == MediaItemStatus.Playable); }
        }

        /// <summary>
        /// Represents the mark for sync checkbox.
        /// </summary>
        public bool Checked
        {
            get { return _isChecked; }
            set
            {
                if (_isChecked != value)
                {
                    _isChecked = value;
                    OnPropertyChanged("Checked");
                }
                // Recomputed on every assignment, even when Checked did not change.
                CheckedState = _isChecked ? Language.___Checked : Language.___Unchecked;
            }
        }

        public string CheckedState
        {
            get { return _checkedState; }
            set
            {
                if (_checkedState != value)
                {
                    _checkedState = value;
                    OnPropertyChanged("CheckedState");
                }
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        [SuppressMessage("Microsoft.Style", "CA1309:UseOrdinalStringComparison")]
        public bool IsOnDevice { get; private set; }
    }
}
