/*
 * Receives service callbacks about a changed music library or newly added album art, and
 * republishes each argument unchanged as the matching Prism event on the shared aggregator. The
 * service behaviour keeps one instance for all calls and lets calls run concurrently.
 */
using System.ServiceModel;
using Microsoft.Practices.Prism.Events;

namespace Torrora.Media.Source.Music
{
  /// <summary>
  /// Provides an implementation of <see cref="IMusicChannelCallbackServer"/> that publishes events through Prism
  /// </summary>
  [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)] // Singleton - enforces SingleInstance setting
  public class MusicChannelCallbackServer : IMusicChannelCallbackServer
  {
    private readonly IEventAggregator _eventAggregator;

        public MusicChannelCallbackServer(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

    public void NotifyLibraryChanged(MediaSource mediaSource)
    {
      _eventAggregator.GetEvent<MusicChannelLibraryChangedEvent>().Publish(mediaSource);
    }

    public void NotifyAlbumArtAdded(AlbumArtAddedEventArgs eventArgs)
    {
      _eventAggregator.GetEvent<MusicChannelAlbumArtAddedEvent>().Publish(eventArgs);
    }
  } 


}
