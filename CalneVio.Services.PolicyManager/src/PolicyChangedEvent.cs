/*
 * Event aggregator event type whose payload is a single bool value.
 */
using CalneVio.Services.Tasks;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Events;

namespace CalneVio.Services.PolicyManager
{
    public class PolicyChangedEvent:CompositePresentationEvent<bool>
    {
    }

}
