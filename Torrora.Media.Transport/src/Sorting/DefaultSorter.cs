/*
 * Identity sorter: Sort returns the very list it receives, not a copy, so command order is
 * unchanged and later edits to that list stay visible.
 */
using System.Collections.Generic;
using Torrora.Media.Transport.Commands;
using Torrora.Media.Transport.Sorting;
using Torrora.Application.Logging;
using Torrora.Common.Filesystem;
using Torrora.Common.Filesystem.StreamBuilders;
using Torrora.Application.Utilities.Constants;

namespace Torrora.Media.Transport.Sorting
{
    public class DefaultSorter : ICommandSorter
    {
        public IEnumerable<DataCommand> Sort(IList<DataCommand> commands)
        {
            return commands;
        }
    }
}
