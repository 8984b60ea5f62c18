/*
 * Strategy for ordering data commands; Sort receives a list and returns a sequence.
 */
using System.Collections.Generic;
using Torrora.Media.Transport.Commands;

namespace Torrora.Media.Transport.Sorting
{
    public interface ICommandSorter
    {
        IEnumerable<DataCommand> Sort(IList<DataCommand> commands);
    }
}
