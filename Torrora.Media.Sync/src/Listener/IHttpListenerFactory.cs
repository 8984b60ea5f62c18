namespace Torrora.Media.Sync.Listener
{
  /// <summary>
  /// Describes the object that will create instances of the MediaHttpListener.
  /// </summary>
  public interface IHttpListenerFactory
  {
    /// <summary>
    /// Builds a listener for the given url.
    /// </summary>
    MediaHttpListener ListenerOf( string url );
  }
}
