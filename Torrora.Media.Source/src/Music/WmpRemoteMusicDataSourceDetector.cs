/*
 * Specializes the remote music source detector for Windows Media Player: the constructor fills the
 * base detector's version and status from the player's reported version, and library info comes
 * from a WMP data source loader that is disposed as soon as the info is read.
 */
using Microsoft.Practices.Prism.Events;
using Torrora.Common.Utilities;
using Torrora.Media.Source.WindowsMedia;

namespace Torrora.Media.Source.Music
{
    public class WmpRemoteMusicDataSourceDetector : RemoteMusicDataSourceDetector
    {
        public WmpRemoteMusicDataSourceDetector(IEventAggregator eventAggregator)
            : base(eventAggregator, MediaSource.WindowsMediaPlayer)
        {
            _version = WindowsMediaPlayerVersionHelper.GetWmpVersion();
            _versionAsInteger = _version.MajorVersion;
            _status = WindowsMediaPlayerVersionHelper.GetWmpStatus(_version.MajorVersion);
        }

        protected override void InitializeSourceLibraryInfo()
        {
            using (var dataSource = new WMPDataSourceLoader())
            {
                _libraryInfo = dataSource.GetLibraryInfo();
            }
        }
    }
}
