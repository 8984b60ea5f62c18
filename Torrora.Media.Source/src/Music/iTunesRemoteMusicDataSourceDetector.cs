using Microsoft.Practices.Prism.Events;
using Torrora.Common.Filesystem;
using Torrora.Media.Source.iTunes;

namespace Torrora.Media.Source.Music
{
  /// <summary>
  /// Detects the remote iTunes music data source.
  /// </summary>
  public class ITunesRemoteMusicDataSourceDetector : RemoteMusicDataSourceDetector
  {
    private IFilePath _xmlFilePath;

    /// <summary>
    /// The detector reads iTunes version and XML location once, at construction.
    /// </summary>
    public ITunesRemoteMusicDataSourceDetector(IEventAggregator eventAggregator) : base(eventAggregator, MediaSource.RemoteItunes)
    {
      //Music is only supported if have access to iTunes xml
      _xmlFilePath = ITunesXmlDataSourceLoader.GetiTunesXmlFile();

      //Update Version and Status
      _versionAsInteger = ITunesVersionHelper.GetITunesVersion();
      // Status depends on both the version and whether the XML file was found.
      _status = ITunesVersionHelper.GetITunesStatus(_versionAsInteger, _xmlFilePath);
      _version = ITunesVersionHelper.GetVersionInfo((uint) _versionAsInteger);
    }

    protected override void InitializeSourceLibraryInfo()
    {
      using(ITunesXmlDataSourceLoader itunesLoader = new ITunesXmlDataSourceLoader(_xmlFilePath))
        _libraryInfo = itunesLoader.GetLibraryInfo();
    }
  }
}
