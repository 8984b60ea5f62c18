/*
 * Declares a filesystem data source that starts adding or removing folder lists; an add returns a
 * bool, and its FsdsAddFolderResult is reported through AddListFinished.
 */
using System;
using Torrora.Media.FileSystem;
using Torrora.Common.Utilities;
using Torrora.Media;

namespace Torrora.Media.Source
{
    public interface IFilesystemDataSource
    {
        bool InitiateAddNewList(string path, bool allowRemovableMedia, Func<object, bool> isPathOnDevice, bool ignoreAlreadyExists = false);

        void InitiateRemoveList(IFsdsList fsdsList);

        event EventHandler<FsdsAddFolderResult> AddListFinished;
    }
}
