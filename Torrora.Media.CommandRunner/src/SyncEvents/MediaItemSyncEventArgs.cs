/*
 * Immutable event arguments pairing a media item reference with a file path. The constructor
 * passes both to Validate.ParamNotNull before storing them in readonly fields. SyncEventManager
 * creates these for its copied-on-destination and deleted-from-destination events.
 */
using System;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;

namespace Torrora.Media.CommandRunner.SyncEvents
{
    public sealed class MediaItemSyncEventArgs : EventArgs
    {
        private readonly IMediaRef _mediaItemId;
        private readonly IFilePath _filePath;

        public MediaItemSyncEventArgs(IMediaRef mediaItemId, IFilePath filePath)
        {
            Validate.ParamNotNull(mediaItemId, "mediaItemId");
            Validate.ParamNotNull(filePath, "filePath");
            _mediaItemId = mediaItemId;
            _filePath = filePath;
        }

        public IMediaRef ItemId
        {
            get { return _mediaItemId; }
        }

        public IFilePath FilePath
        {
            get { return _filePath; }
        }
    }
}
