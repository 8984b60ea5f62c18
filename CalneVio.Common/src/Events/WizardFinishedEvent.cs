/*
 * Prism aggregator event that uses VoidType as its payload type.
 */
using Microsoft.Practices.Prism.Events;

namespace CalneVio.Common.Events
{
    public class WizardFinishedEvent : CompositePresentationEvent<VoidType>
    {
    }
}
