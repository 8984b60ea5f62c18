/*
 * Declares a music data source loader that hands out a disposable read-only library builder.
 */
using Torrora.Common.Utilities;
using Torrora.Media.Music;

namespace Torrora.Media.Source
{
    public interface IMusicDataSourceLoader : IDataSourceLoader
    {
        IDisposableReadOnlyLibrarySimple GetLibraryBuilder();
    }
}
