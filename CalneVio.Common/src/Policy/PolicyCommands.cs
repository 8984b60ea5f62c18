/*
 * Exposes one static CompositeCommand, created at type initialization and shared by every caller.
 */
using Microsoft.Practices.Composite.Presentation.Commands;

namespace CalneVio.Common.Policy
{
    public static class PolicyCommands
    {
        public static readonly CompositeCommand PolicyChangedCommand = new CompositeCommand();
    }
}
