/*
 * Returns a new MediaHttpListener built from the given url on every call.
 */
namespace Torrora.Media.Sync.Listener
{
    public sealed class HttpListenerFactory : IHttpListenerFactory
    {
        public MediaHttpListener ListenerOf(string url)
        {
            return new MediaHttpListener(url);
        }
    }
}
