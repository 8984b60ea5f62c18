/*
 * Gives a media source a library built with its parameterless constructor that nothing ever fills
 * or updates: loading and change handling do nothing, and no watcher is offered.
 */
using System;


namespace Torrora.Media.Source
{
    public class EmptyDataSource<TLibrary> : DataSource where TLibrary : IMediaLibrary, new()
    {
        private readonly MediaSource _mediaSource;


        public EmptyDataSource( MediaSource mediaSource )
        {
            _mediaSource = mediaSource;
            _library = new TLibrary();
        }

        public override MediaSource MediaSource
        {
            get { return _mediaSource; }
        }

        public override IDataSourceChangeWatcher Watcher
        {
            // Null here means nothing is watching this source for changes.
            get { return null; }
        }

        protected override void OnLibraryChanged( object sender, EventArgs args )
        {
        }

        protected override void LoadOriginalDataSource()
        {
        }
    }
}
