using Microsoft.Practices.Composite.Presentation.Events;
using CalneVio.Common;
using CalneVio.Common.Events;

namespace Torrora.Media.Source.WindowsMedia
{
  /// <summary>
  /// CompositePresentationEvent used to notify the application that the
  /// wmplayer.exe has stopped running.
  /// </summary>
  public class WindowsMediaPlayerStoppedEvent : CompositePresentationEvent<VoidType>
  {
  }
}
