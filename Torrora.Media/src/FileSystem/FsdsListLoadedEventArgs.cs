/*
 * Event data for a list that has finished loading, with its library. FsdsList raises it when
 * IsLoaded changes from false to true. The parameterless constructor leaves both properties null
 * for later assignment.
 */
using System;
using System.Collections.Generic;
using Torrora.Common.Utilities.Events;
using Torrora.Common.Filesystem.TorroraMedia;
using Torrora.Common.Filesystem;
using Torrora.Common.Filesystem.StreamBuilders;
using Torrora.Common.Utilities.Reflection;

using Torrora.Media.Library;

namespace Torrora.Media.FileSystem
{
    public class FsdsListLoadedEventArgs : EventArgs
    {
        public FsdsListLoadedEventArgs() { }

        public FsdsListLoadedEventArgs(IFsdsList list, IFsdsLibrary library)
        {
            List = list;
            Library = library;
        }

        public IFsdsList List { get; set; }
        public IFsdsLibrary Library { get; set; }
    }
}
