/*
 * Forwards one media kind's change notifications from a DeviceMetadataSummaryWatcher as this
 * object's own DataSourceChanged event. The MediaSource given at construction picks which of four
 * events (music, pictures, videos or docs) Start subscribes to and Stop or Dispose unsubscribes
 * from. Any other MediaSource value subscribes to nothing, yet Start still marks the watcher as
 * subscribed.
 */
using System;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;
using Torrora.Media.Common;

namespace Torrora.Media.Source.Device
{
    internal class DeviceDataSourceWatcher : DisposableBase, IDataSourceChangeWatcher
    {
        #region Private Members

        private readonly DeviceMetadataSummaryWatcher _metadataWatcher;
        private readonly MediaSource _mediaSource;
        /// <summary>
        /// Guards Start against adding the handler twice, so repeated Start calls without a Stop
        /// between them return early.
        /// </summary>
        private bool _isSubscribed;

        #endregion Private Members

        #region Public Methods

        public DeviceDataSourceWatcher(DeviceMetadataSummaryWatcher metadataWatcher, MediaSource mediaSource)
        {
            _metadataWatcher = metadataWatcher;
            _mediaSource = mediaSource;
        }

        #endregion Public Methods

        #region IDataSourceWatcher Implementation

        public event EventHandler DataSourceChanged;

        public void Start()
        {
            SubscribeToEvents();
        }

        public void Stop()
        {
            UnsubscribeFromEvents();
        }

        private void SubscribeToEvents()
        {
            if (_isSubscribed)
                return;
            // For example, with MediaSource.DevicePictures only PicturesChanged gains the handler,
            // so music, video or docs changes never raise DataSourceChanged here.
            if (_mediaSource == MediaSource.DeviceMusic)
            {
                _metadataWatcher.MusicChanged += OnDataSourceChanged;
            }
            else if (_mediaSource == MediaSource.DevicePictures)
            {
                _metadataWatcher.PicturesChanged += OnDataSourceChanged;
            }
            else if (_mediaSource == MediaSource.DeviceVideos)
            {
                _metadataWatcher.VideoChanged += OnDataSourceChanged;
            }
            else if (_mediaSource == MediaSource.DeviceDocs)
            {
                _metadataWatcher.DocsChanged += OnDataSourceChanged;
            }
            _isSubscribed = true;
        }

        private void OnDataSourceChanged(object sender, EventArgs e)
        {
            // This watcher, not the metadata watcher that fired, is passed as the sender, so
            // handlers see the watcher they subscribed to.
            Eventer.Raise(this, DataSourceChanged);
        }

        private void UnsubscribeFromEvents()
        {
            // Unlike SubscribeToEvents, this clears the flag and removes the handler without
            // checking the flag first, so a later Start subscribes again.
            _isSubscribed = false;
            if (_mediaSource == MediaSource.DeviceMusic)
            {
                _metadataWatcher.MusicChanged -= OnDataSourceChanged;
            }
            else if (_mediaSource == MediaSource.DevicePictures)
            {
                _metadataWatcher.PicturesChanged -= OnDataSourceChanged;
            }
            else if (_mediaSource == MediaSource.DeviceVideos)
            {
                _metadataWatcher.VideoChanged -= OnDataSourceChanged;
            }
            else if (_mediaSource == MediaSource.DeviceDocs)
            {
                _metadataWatcher.DocsChanged -= OnDataSourceChanged;
            }
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            // Only the disposing path detaches from the metadata watcher; base.Dispose runs in
            // either case.
            if (disposing)
                UnsubscribeFromEvents();

            base.Dispose(disposing);
        }
    }
}
