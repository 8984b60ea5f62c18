/*
 * Builds the home-screen pictures tile. The visual-items base chooses the device or desktop
 * controller from the node, and this class adds the pictures label, the command that opens the
 * pictures view and a fixed automation id.
 */
using CalneVio.Media.Commands;
using CalneVio.Media.Controllers.Home;
using CalneVio.Common;
using CalneVio.Common.Resources;
using Torrora.Media;
using Torrora.Media.Sync.SyncNodes;

namespace CalneVio.Media.ViewModel.Home
{
    public class HomePicturesViewModel : HomeVisualItemsViewModel
    {
        internal HomePicturesViewModel(MediaSource mediaSource, INode node, Controllers.DefaultThumbHelperBase defaultThumbHelper)
            : base(mediaSource, node, defaultThumbHelper)
        {
            MediaTypeString = Language.___Pictures;
            ShowMediaViewCommand = new CommandBase( arg => MediaSyncCommands.ShowPicturesViewCommand.Execute(arg));
            MediaButtonAutomationId = "ShowPicturesButton";
        }

        protected override void GenerateMediaButtonAutomationName()
        {
            // This replaces the base's empty version, so the tile's automation name comes from the
            // pictures label plus the empty-library title and message.
            MediaButtonAutomationName = GenerateMediaButtonAutomationName(Language.___Pictures,
                                                                          Language.___NoPicturesInLibraryTitle,
                                                                          Language.___NoPicturesInLibraryMessage);
        }
    }
}
