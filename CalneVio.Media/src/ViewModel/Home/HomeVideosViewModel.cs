/*
 * Builds the home-screen videos tile. The visual-items base chooses the device or desktop
 * controller from the node, and this class adds the videos label, the command that opens the
 * videos view and a fixed automation id.
 */
using CalneVio.Media.Commands;
using CalneVio.Media.Controllers.Home;
using CalneVio.Common;
using CalneVio.Common.Resources;
using Torrora.Media;
using Torrora.Media.Sync.SyncNodes;

namespace CalneVio.Media.ViewModel.Home
{
    public class HomeVideosViewModel : HomeVisualItemsViewModel
    {
        internal HomeVideosViewModel(MediaSource mediaSource, INode node, Controllers.DefaultThumbHelperBase defaultThumbHelper)
            : base(mediaSource, node, defaultThumbHelper)
        {
            MediaTypeString = Language.___Videos;
            // The command passes its argument straight to the shared ShowVideosViewCommand; this
            // instance keeps no state for it.
            ShowMediaViewCommand = new CommandBase(arg => MediaSyncCommands.ShowVideosViewCommand.Execute(arg));
            MediaButtonAutomationId = "ShowVideosButton";
        }

        protected override void GenerateMediaButtonAutomationName()
        {
            MediaButtonAutomationName = GenerateMediaButtonAutomationName(Language.___Videos,
                                                                          Language.___NoVideosInLibraryTitle,
                                                                          Language.___NoVideosInLibraryMessage);
        }
    }
}
