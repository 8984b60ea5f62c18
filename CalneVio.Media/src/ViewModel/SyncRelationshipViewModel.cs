/*
 * Represents the sync and tag state of one media item against a device node, and supplies a lazily
 * created SyncStatusIcon as its view. There are three construction paths. The parameterless one
 * gives a no-op remove command and no controller. The full one validates the media source and
 * builds a SyncRelationshipController. The copy constructor registers the new instance with the
 * source's controller and shares its remove command without owning a controller.
 * IsTagIndicatorEnabled also drives the localized TaggedForSyncState text.
 */
using System;
using System.Windows.Input;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Enums;
using CalneVio.Common;
using CalneVio.Common.Resources;
using CalneVio.Common.ViewModel;
using CalneVio.Media.Controllers;
using CalneVio.Media.View.SharedXaml;
using Torrora.Media;
using Torrora.Media.Sync.SyncEngine;
using Torrora.Media.Sync.SyncNodes;

namespace CalneVio.Media.ViewModel
{
    public class SyncRelationshipViewModel : ViewModelBase
    {
        private bool _isTagIndicatorEnabled;
        private bool _isTagIndicatorVisible;
        private string _taggedForSyncState;
        private bool _isSyncEnabled;
        private readonly SyncRelationshipController _controller;

        internal SyncRelationshipViewModel()
        {
            // No controller is created on this path, so Controller returns null and the remove
            // command does nothing.
            RemoveSyncRelationshipCommand = new CommandBase(arg => { });
            // The field is already false, so no IsTagIndicatorEnabled notification fires. The
            // setter still sets TaggedForSyncState to the unchecked text, which was null before
            // this point.
            IsTagIndicatorEnabled = false;
        }

        internal SyncRelationshipViewModel(IMediaRef mediaItemId, SyncRelationshipWrapper syncRelationship, System.Action<IMediaRef, bool> toggleUserBlacklistingForSelectedItemsAction, INode deviceNode, MediaSource mediaSource)
        {
            // Only the four main sources pass this check. SD card variants such as MusicSdCard are
            // rejected with an ArgumentException.
            Validate.AssertIsTrue<ArgumentException>(mediaSource == MediaSource.Music ||
                mediaSource == MediaSource.Picture ||
                mediaSource == MediaSource.Video ||
                mediaSource == MediaSource.Document);
            _controller = new SyncRelationshipController(this, mediaItemId, toggleUserBlacklistingForSelectedItemsAction, syncRelationship, deviceNode, mediaSource);
            // The can-execute delegate always returns true.
            RemoveSyncRelationshipCommand = new CommandBase(arg => _controller.RemoveSynRelationship(), (arg) => true);
        }

        public SyncRelationshipViewModel(SyncRelationshipViewModel sourceViewModel)
        {
            // sourceViewModel must have been built by the full constructor. Otherwise its
            // Controller is null and this line throws NullReferenceException. The copy keeps
            // _controller null, so disposing it leaves the shared controller alone.
            sourceViewModel.Controller.AdditionalSyncRelationshipVMs.Add(this);
            // Maintain the same command object as the source's view model
            RemoveSyncRelationshipCommand = sourceViewModel.RemoveSyncRelationshipCommand;
        }

        public override object ViewSource
        {
            get
            {
                // An existing icon is reused only if _viewSource already holds a SyncStatusIcon.
                // Anything else, including null after Dispose, is replaced by a new icon bound to
                // this view model.
                if (_viewSource is SyncStatusIcon)
                {
                    return _viewSource;
                }

                _viewSource = new SyncStatusIcon(this);
                return _viewSource;
            }

            set
            {
                // Storage is left to the base class, and PropertyChanged is raised on every
                // assignment.
                base.ViewSource = value;
                OnPropertyChanged("ViewSource");
            }
        }

        public ICommand RemoveSyncRelationshipCommand { get; private set; }

        public bool IsTagIndicatorVisible
        {
            get { return _isTagIndicatorVisible; }
            set
            {
                if( _isTagIndicatorVisible != value )
                {
                    _isTagIndicatorVisible = value;
                    OnPropertyChanged("IsTagIndicatorVisible");
                }
            }
        }

        public bool IsTagIndicatorEnabled
        {
            get { return _isTagIndicatorEnabled; }

            set
            {
                if (_isTagIndicatorEnabled != value)
                {
                    _isTagIndicatorEnabled = value;
                    OnPropertyChanged("IsTagIndicatorEnabled");
                }

                // Recomputed every time the setter runs, even when the flag does not change, so
                // the text always matches the flag.
                TaggedForSyncState = _isTagIndicatorEnabled ? Language.___Checked : Language.___Unchecked;
            }
        }

        public string TaggedForSyncState
        {
            get { return _taggedForSyncState; }

            private set
            {
                // Raises PropertyChanged only when the text actually changes.
                if (_taggedForSyncState != value)
                {
                    _taggedForSyncState = value;
                    OnPropertyChanged("TaggedForSyncState");
                }
            }
        }

        public bool IsSyncEnabled
        {
            get { return _isSyncEnabled; }
            set
            {
                // Unlike the tag properties, IsSyncEnabled notifies on every assignment.
                _isSyncEnabled = value;
                OnPropertyChanged("IsSyncEnabled");
            }
        }

        internal SyncRelationshipController Controller
        {
            get { return _controller; }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The view source is cleared through the setter, so PropertyChanged is raised
                // during disposal. The null check below covers instances made by the parameterless
                // and copy constructors.
                ViewSource = null;

                if (_controller != null)
                {
                    _controller.Dispose();
                }
            }

            base.Dispose(disposing);
        }
    }
}
