/*
 * Declares a disposable import folder that can be reassigned, raises an event when it changes, and
 * flags whether it is new.
 */
using System;
using Torrora.Common.Filesystem;

namespace Torrora.Media.Import
{
    public interface IImportPath : IDisposable
    {
        IFolderPath FolderPath { get; set; }

        event EventHandler<ImportPathChangedEventArgs> ImportPathChanged;

        bool IsNewImportPath { get; }

        void ApplyNewFriendlyName(string friendlyName);
    }
}
