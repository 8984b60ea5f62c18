/*
 * Supplies the full path used when an item is shown in Explorer.
 */
using Torrora.Common.Filesystem;

namespace Torrora.Media
{
    public interface ISupportsShowInExplorer
    {
        IFullPath ShowInExplorerFullPath { get; }
    }
}
