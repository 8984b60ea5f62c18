/*
 * Notice that a folder list was added or removed; FilesystemDataSource.OnLibraryChanged handles it
 * before any watcher event and chooses the inspection from Type.
 */
using System;
using Torrora.Common.Filesystem;

namespace Torrora.Media.Source
{
    internal class FsdsAddRemoveEventArgs : EventArgs
    {
        private readonly FolderAddRemoveType _type;
        private readonly IFolderOwner _list;

        internal FsdsAddRemoveEventArgs(FolderAddRemoveType type, IFolderOwner list)
        {
            _type = type;
            _list = list;
        }

        public IFolderOwner List { get { return _list; } }

        public FolderAddRemoveType Type { get { return _type; } }
    }
}
