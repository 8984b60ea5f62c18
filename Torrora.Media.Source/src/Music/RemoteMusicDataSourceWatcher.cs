/*
 * Turns the application-wide music library change event into a per-source DataSourceChanged event.
 * Start subscribes through the Prism event aggregator, each notification is compared with the
 * source given at construction, and only a match is forwarded. Stop unsubscribes, and disposing
 * calls Stop, so a disposed watcher raises no further events.
 */
using System;
using Microsoft.Practices.Prism.Events;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;

namespace Torrora.Media.Source.Music
{
    public class RemoteMusicDataSourceWatcher : DisposableBase, IDataSourceChangeWatcher
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly MediaSource _musicSource;

        public RemoteMusicDataSourceWatcher(IEventAggregator eventAggregator, MediaSource musicSource)
        {
            _eventAggregator = eventAggregator;
            _musicSource = musicSource;
        }

        public event EventHandler DataSourceChanged;

        public void Start()
        {
            _eventAggregator.GetEvent<MusicChannelLibraryChangedEvent>().Subscribe(OnMusicLibraryChanged);
        }

        private void OnMusicLibraryChanged(MediaSource mediaSource)
        {
            // Notifications for other music sources are ignored, so listeners hear only about this
            // watcher's own source.
            if (mediaSource == _musicSource)
            {
                Eventer.Raise(this, DataSourceChanged);
            }
        }

        public void Stop()
        {
            _eventAggregator.GetEvent<MusicChannelLibraryChangedEvent>().Unsubscribe(OnMusicLibraryChanged);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Stop();
            }

            base.Dispose(disposing);
        }
    }
}
