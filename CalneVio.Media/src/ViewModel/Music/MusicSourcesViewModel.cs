/*
 * Holds the list of music sources and the selected one, keeping the selection in step with a
 * MusicSourcesController. The constructor creates and initializes the controller before reading
 * its selection, so the controller must already be usable at that point. The selection command
 * writes only to the controller. The SelectedMusicSource setter validates the value, writes it to
 * the controller and raises PropertyChanged.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;

using Torrora.Common.Utilities;
using CalneVio.Common;
using CalneVio.Common.ViewModel;
using CalneVio.Media.Controllers.Music;
using Torrora.Media;
using Torrora.Media.Sync.SyncNodes;

namespace CalneVio.Media.ViewModel.Music {
    public class MusicSourcesViewModel : ViewModelBase {
        private MediaSource _selectedMusicSource;

        public ICommand MusicSourceSelectionChangedCommand { get; private set; }
        public ObservableCollection<MediaSource> MusicSources { get; private set; }
        #region Controller
        private MusicSourcesController Controller { get; set; }
        #endregion

        #region Contructor
        internal MusicSourcesViewModel(){
            this.MusicSources = new ObservableCollection<MediaSource>();

            this.Controller = new MusicSourcesController(this);

            this.Controller.Initialize();
            // The field starts at the enum default, so this writes back to the controller only
            // when the controller's selection differs from that default. It throws if the
            // controller's selection is not one of the three allowed sources.
            this.SelectedMusicSource = this.Controller.SelectedMusicSource;

            // Execute does not touch SelectedMusicSource, so the can-execute check compares
            // against the property as it was last set.
            this.MusicSourceSelectionChangedCommand = new CommandBase(source => {
                                                                          this.Controller.SelectedMusicSource = (MediaSource)source;
                                                                      }, 
                                                                      source => {
                                                                          // A source that is already selected cannot be chosen
                                                                          // again. A null parameter cannot be chosen either.
                                                                          return source != null && source.Equals(this.SelectedMusicSource) == false;
                                                                      });
        }
        #endregion

        #region dispose

        protected override void Dispose(bool isDisposing) {
            if(isDisposing) {
                // Disposes the controller this view model created.
                this.Controller.Dispose();
            }

            base.Dispose(isDisposing);
        }

        #endregion
        #region properties

        public MediaSource SelectedMusicSource
        {
            get { return this._selectedMusicSource; }
            set {
                // Accepts only Music, MusicFromCore or VisualMedia. The check runs before the
                // equality test, so even re-setting the current value must pass it.
                Validate.AssertIsTrue<InvalidOperationException>(value == MediaSource.Music || value == MediaSource.MusicFromCore || value == MediaSource.VisualMedia);

                if(this._selectedMusicSource != value) {
                    this._selectedMusicSource = value;
                    this.Controller.SelectedMusicSource = this._selectedMusicSource;

                    this.OnPropertyChanged("SelectedMusicSource");
                }
            }
        }
        #endregion
    }
}
