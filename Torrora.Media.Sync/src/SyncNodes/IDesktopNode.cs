/*
 * Internal desktop extension of INode: exposes the active music source and an event raised with
 * MusicSourceChangedEventArgs. It also records that the user has copied media and adds an import
 * folder to a source's data source.
 */
using CalneVio.Common.DataSources.Cache;
using CalneVio.Common.Files;
using Torrora.Media.Source;
using Media = Torrora.Media.DataAccess.DbHelper;
using System;
using Torrora.Common.Filesystem;

namespace Torrora.Media.Sync.SyncNodes
{
    internal interface IDesktopNode : INode
    {
        #region Other set/get properties
        MediaSource ActiveMusicSource { get; }
        #endregion
        #region Events

        void SetUserHasCopiedMedia();

        event EventHandler<MusicSourceChangedEventArgs> MusicSourceChangedEvent;
        void AddImportPathToDataSource(MediaSource source, IFolderPath importPath);
        #endregion
    }
}
