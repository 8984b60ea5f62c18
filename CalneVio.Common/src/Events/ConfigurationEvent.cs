using Microsoft.Practices.Composite.Presentation.Events;
using CalneVio.Services.Configuration;

namespace CalneVio.Common.Events
{
    /// <summary>
    /// Class ConfigurationEvent.
    /// </summary>
    public class ConfigurationEvent :CompositePresentationEvent<ConfigurationActionEventArgs>
    {
    }
}
