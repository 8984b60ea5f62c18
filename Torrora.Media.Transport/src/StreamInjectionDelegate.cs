/*
 * Callback StreamLocation.InjectAlbumArt invokes with itself and its stored injection location.
 */
namespace Torrora.Media.Transport
{
    public delegate void StreamInjectionDelegate(StreamLocation source, Torrora.Common.Filesystem.StreamBuilders.ILocation toInject);
}
