/*
 * Contract with two bool-returning steps: a cancellable first inspection of one provider, and
 * applying inspections between an old and a new provider.
 */
using System.Threading;

namespace Torrora.Media
{
    public interface ILibraryModifier
    {
        bool PerformFirstInspection(IMediaItemProvider provider, CancellationToken cancellationToken);
        bool ApplyInspections(IMediaItemProvider oldProvider, IMediaItemProvider newProvider);
    }
}
