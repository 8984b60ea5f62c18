/*
 * Adding and removing report success as bool, and removal also returns a referenced track; it can
 * be cleared, cloned or copied empty.
 */
using Torrora.Media.Music;

namespace Torrora.Media.Sync.SyncSets.Components.Filter.Music
{
  public interface IAlbumArtCandidates
  {
    bool TryAddAlbumForTrack( IMusicTrack track );
    bool TryRemoveAlbumForTrack( IMusicTrack track, out IMusicTrack referencedTrack );

    void Clear();

    IAlbumArtCandidates Clone();
    IAlbumArtCandidates GetEmptyCopy();
  }
}
