using System;
using CalneVioHelper.Media;
using Microsoft.Practices.Composite.Presentation.Events;
using Microsoft.Practices.Unity;
using Torrora.Media;
using Torrora.Media.Music;
using Xunit;

namespace CalneVio.Tests.HelperMedia
{
    public class MusicImportManagerTests
    {
        // The importing jobs run the players' COM hosts (iTunes, WMP); a request for any other source is refused before.
        [Fact]
        public void ImportIntoASourceOtherThanTheTwoPlayersIsRefused()
        {
            var container = new UnityContainer();
            container.RegisterInstance(new DataSourceLoader(new EventAggregator()));
            var manager = new MusicImportManager(container);

            Assert.Throws<ArgumentException>(() => manager.ImportMusic(MediaSource.PicturesDesktop, new SerializableMusicTrack[0], new DeviceImportedPlaylist[0]));
        }
    }
}
