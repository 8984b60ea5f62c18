/*
 * Builds the home-screen music tiles. The base album view model sets the music label, the command
 * that opens the music view and a fixed automation id. Two subclasses each store a controller in
 * the inherited _controller field. The desktop variant takes its media source from the caller,
 * while the device variant always passes MediaSource.FlashDrive.
 */
using CalneVio.Media.Commands;
using CalneVio.Media.Controllers.Home;
using CalneVio.Common;
using CalneVio.Common.Resources;
using Torrora.Media;
using Torrora.Media.Sync.SyncNodes;

namespace CalneVio.Media.ViewModel.Home
{
    public class HomeAlbumsViewModel : HomeItemViewModel
    {
        internal HomeAlbumsViewModel(MediaSource mediaSource) : base(mediaSource)
        {
            MediaTypeString = Language.___Music;
            // The command forwards its argument unchanged to the shared ShowMusicViewCommand, so
            // what opens depends on that command, not on this instance.
            ShowMediaViewCommand = new CommandBase(arg => MediaSyncCommands.ShowMusicViewCommand.Execute(arg));
            MediaButtonAutomationId = "ShowMusicButton";
        }

        protected override void GenerateMediaButtonAutomationName()
        {
            MediaButtonAutomationName=GenerateMediaButtonAutomationName(Language.___Music,
                                                                        NoSongsInMusicLibraryTitle,
                                                                        NoSongsInMusicLibraryMessage);
        }
    }

    public class HomeDesktopAlbumsViewModel : HomeAlbumsViewModel
    {
        internal HomeDesktopAlbumsViewModel(MediaSource mediaSource, INode node,
                                            Controllers.DefaultThumbHelperBase defaultThumbHelper)
            : base(mediaSource)
        {
            _controller = new HomeDesktopAlbumsController(this, node, defaultThumbHelper);
        }

        internal HomeDesktopAlbumsController Controller
        {
            get
            {
                // The cast holds because the constructor stored a HomeDesktopAlbumsController in
                // _controller; storing any other controller type there would make this getter
                // throw InvalidCastException.
                return (HomeDesktopAlbumsController)_controller;
            }
        }
    }

    public class HomeDeviceAlbumsViewModel : HomeAlbumsViewModel
    {
        internal HomeDeviceAlbumsViewModel(INode node,
                                           Controllers.DefaultThumbHelperBase defaultThumbHelper)
            : base(MediaSource.FlashDrive)
        {
            _controller = new HomeDeviceAlbumsController(this, node, defaultThumbHelper);
        }
    }
}
