/*
 * Prism event carrying the media source whose music library changed.
 */
using Microsoft.Practices.Prism.Events;

namespace Torrora.Media.Source.Music
{
  public class MusicChannelLibraryChangedEvent : CompositePresentationEvent<MediaSource>
  {
  }
}
