namespace CalneVio.Media.Events
{
    using Microsoft.Practices.Composite.Presentation.Events;
    using CalneVio.Services.Configuration;

    /// <summary>
    /// Composite event used to notify the Media app that a BDA configuration action was completed.
    /// </summary>
    public class MediaSharingConfigurationEvent : CompositePresentationEvent<ConfigurationActionEventArgs>
    {
    }
}
