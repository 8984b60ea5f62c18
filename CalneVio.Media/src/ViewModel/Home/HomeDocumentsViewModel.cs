/*
 * Builds the home-screen documents tile. The visual-items base picks a device or desktop
 * controller from the node, and this class adds the documents label, the command that opens the
 * documents view and a fixed automation id.
 */
using CalneVio.Media.Commands;
using CalneVio.Media.Controllers.Home;
using CalneVio.Common;
using CalneVio.Common.Resources;
using Torrora.Media;
using Torrora.Media.Sync.SyncNodes;

namespace CalneVio.Media.ViewModel.Home
{
    public class HomeDocumentsViewModel : HomeVisualItemsViewModel
    {
        internal HomeDocumentsViewModel(MediaSource mediaSource, INode node, Controllers.DefaultThumbHelperBase defaultThumbHelper)
            : base(mediaSource, node, defaultThumbHelper)
        {
            MediaTypeString = Language.___Documents;
            ShowMediaViewCommand = new CommandBase(arg => MediaSyncCommands.ShowDocsViewCommand.Execute(arg));
            MediaButtonAutomationId = "ShowDocumentsButton";
        }

        protected override void GenerateMediaButtonAutomationName()
        {
            // The base leaves this method empty; this override builds the name from the documents
            // label and the empty-library title and message.
            MediaButtonAutomationName = GenerateMediaButtonAutomationName(Language.___Documents,
                                                                          Language.___NoDocsInLibraryTitle,
                                                                          Language.___NoDocsInLibraryMessage);
        }
    }
}
