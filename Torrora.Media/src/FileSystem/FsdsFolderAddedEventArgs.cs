/*
 * Event data naming the lists added for folders: one list is wrapped in an array, and a sequence
 * is copied into a new List, so later changes to the source sequence do not show here.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Torrora.Common.Utilities.Reflection;
using Torrora.Common.Filesystem.TorroraMedia;

namespace Torrora.Media.FileSystem
{
    public class FsdsFolderAddedEventArgs : EventArgs
    {
        public FsdsFolderAddedEventArgs(IFsdsList list)
        {
            Items = new IFsdsList[]{list};
        }

        public FsdsFolderAddedEventArgs(IEnumerable<IFsdsList> list)
        {
            Items = new List<IFsdsList>( list );
        }


        public IEnumerable<IMediaItem> Items { get; private set; }
    }
}
