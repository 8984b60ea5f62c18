/*
 * Settable progress description: a copy progress type plus separate tick counts for plain progress
 * and for transforming.
 */
using Torrora.Common.Diagnostics;
using Torrora.Common.Filesystem;
using Torrora.Common.Filesystem.StreamBuilders;

namespace Torrora.Media.Transport.Commands
{
    public interface IProgressDefinition
    {
        CopyEventArgs.CopyType ProgressType { get; set; }
        int ProgressTicks { get; set; }
        int TransformTicks { get; set; }
    }
}
