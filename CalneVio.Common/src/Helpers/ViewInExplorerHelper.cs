using System.Windows;
using Microsoft.Practices.Unity;
using Torrora.Common.Filesystem;
using CalneVio.Common.Dialogs;
using CalneVio.Common.Utils;
using CalneVio.Common.ViewModel;

namespace CalneVio.Common.Helpers
{
    /// <summary>
    /// Opens a folder the user configured (organizer files, backups, imports) in Explorer; when it cannot be opened,
    /// the user is told which folder is unavailable.
    /// </summary>
    public static class ViewInExplorerHelper
    {
        public static void ViewFolderPathInExplorer(IFolderPath folderPath, string folderLabel, string folderUnavailableMessage)
        {
            if (ProcessHelper.TryOpenFolderInExplorer(folderPath))
            {
                return;
            }

            var viewModel = new DesktopMessageBoxViewModel(MessageBoxButton.OK)
            {
                MessageText = folderLabel,
                ExplanationText = folderUnavailableMessage,
                Image = "/CalneVio.Common;Component/Resources/warning.png",
            };
            viewModel.SetDialogStyle(DialogStyle.NoBanner);
            DesktopApplication.Resolver.Resolve<DialogMessageNotifier>().RaiseDesktopMessageBoxAsync(viewModel);
        }
    }
}
