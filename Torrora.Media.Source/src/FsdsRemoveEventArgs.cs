/*
 * Event data carrying an IFsdsList, exposed both as the list itself and, through the same
 * reference, as its IFolderOwner.
 */
using System;
using Torrora.Common.Filesystem;

namespace Torrora.Media.Source
{
    internal class FsdsRemoveEventArgs : EventArgs
    {
        private readonly IFsdsList _list;
        internal FsdsRemoveEventArgs(IFsdsList list)
        {
            _list = list;
        }

        public IFsdsList List
        {
            get { return _list; }
        }

        public IFolderOwner Owner { get { return _list; } }
    }
}
