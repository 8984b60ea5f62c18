/*
 * Bundles what ReadFromTLE returns: the built music library plus the version and media source read
 * from the stream. The version is null when the stream had no Version field.
 */
using Torrora.Media.Music;

namespace Torrora.Media.Source.TLE
{
  public class TLEReaderMetaResult
  {
    private readonly MusicLibrary _musicLibrary;
    private readonly string _version;
    private readonly MediaSource _source;

    public TLEReaderMetaResult(MusicLibrary library, string version, MediaSource source)
    {
      _musicLibrary = library;
      _version = version;
      _source = source;
    }

    public MusicLibrary MusicLibrary
    {
      get { return _musicLibrary; }
    }

    public string Version
    {
      get { return _version; }
    }

    public MediaSource Source
    {
      get { return _source; }
    }

  }
}
