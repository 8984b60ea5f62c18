/*
 * Shows a modal Continue/Cancel warning about global roaming on a given dispatcher and returns the
 * user's choice. The constructor fills in the title, texts, warning image and two buttons. Each
 * button carries a PromptResult, which Show reads back from the dialog's Result.
 */
using System.Windows;
using System.Windows.Threading;

using Common = CalneVio.Common;
using CommonDialog = CalneVio.Common.Dialogs;
using CommonResource = CalneVio.Common.Resources;
using CommonView = CalneVio.Common.View;
using Resource = CalneVio.IPModem.Resources;

namespace CalneVio.IPModem.ViewModel
{
    public class IPModemGlobalRoamingViewModel : Common.ViewModel.DesktopDialogViewModel
    {
        public enum PromptResult { Continue, Cancel }

        public IPModemGlobalRoamingViewModel()
        {
            Title = CommonResource.Language.ProductName;
            MessageText = Resource.Language.IPModemGlobalRoamingPromptHeader;
            ExplanationText = Resource.Language.IPModemGlobalRoamingPrompt;
            Image = @"/CalneVio.Common;component/Resources/warning.png";
            Buttons.Add(new CommonDialog.DialogButton(CommonResource.Language.Continue, IPModemGlobalRoamingViewModel.PromptResult.Continue));
            Buttons.Add(new CommonDialog.DialogButton(CommonResource.Language.Cancel, IPModemGlobalRoamingViewModel.PromptResult.Cancel));
        }

        /// <summary>
        /// Blocks the caller until the dialog closes. Dispatcher.Invoke runs the window on that
        /// dispatcher's thread, so a background thread can call this. The window is owned by the
        /// application's main window. Cancel is the starting value, and the cast of the dialog's
        /// Result then replaces it.
        /// </summary>
        public static IPModemGlobalRoamingViewModel.PromptResult Show(Dispatcher dispatcher)
        {
            IPModemGlobalRoamingViewModel.PromptResult result = IPModemGlobalRoamingViewModel.PromptResult.Cancel;
            dispatcher.Invoke(() =>
            {
                IPModemGlobalRoamingViewModel viewModel = new IPModemGlobalRoamingViewModel();
                CommonView.DesktopDialogWindow window = new CommonView.DesktopDialogWindow(viewModel);
                window.Owner = System.Windows.Application.Current.MainWindow;
                window.ShowDialog();
                result = (IPModemGlobalRoamingViewModel.PromptResult)viewModel.Result;
            });
            return result;
        }
    }
}
