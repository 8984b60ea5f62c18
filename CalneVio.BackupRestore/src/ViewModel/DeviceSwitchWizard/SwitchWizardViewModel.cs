/*
 * Shows a modal desktop dialog whose image depends on the dialog state, and can cancel the whole
 * wizard depending on the answer. A static flag shared by all callers makes the wizard cancel
 * command run at most once, until the flag is set back to false.
 */
namespace CalneVio.BackupRestore.ViewModel.DeviceSwitchWizard
{
    using CalneVio.Common.Dialogs;
    using CalneVio.Common.Extensions;
    using CalneVio.Common.View;
    using CalneVio.Common.ViewModel;
    using System.Windows;

    internal class SwitchWizardViewModel
    {
        private static bool _WizardCanceled = false;

        /// <summary>
        /// Common method for creating and displaying desktop Dialog window
        /// </summary>
        public static MessageBoxResult DisplayErrorMessage(string MessageText, string ExplanationText, DialogState dialogState, bool CancelWizard)
        {            
            return DisplayErrorMessage(MessageText, ExplanationText, dialogState, CancelWizard, false);
        }
        /// <summary>
        /// ContinueOption replaces the buttons with Continue and No. Any state other than Error
        /// without that option gets a single Ok button, and Error without it keeps the view model's
        /// default buttons.
        /// </summary>
        public static MessageBoxResult DisplayErrorMessage(string MessageText, string ExplanationText, DialogState dialogState, bool CancelWizard, bool ContinueOption)
        {
            // Build up Dialog View strings and create view to show error
            MessageBoxResult result = MessageBoxResult.None;

            DesktopMessageBoxViewModel viewModel = new DesktopMessageBoxViewModel();
            DesktopDialogWindow view = new DesktopDialogWindow(viewModel);

            switch (dialogState)
            {
                case DialogState.Error:
                    viewModel.Image = @"/CalneVio.BackupRestore;component/Resources/error.png";
                    break;
                case DialogState.Warning:
                    viewModel.Image = @"/CalneVio.BackupRestore;component/Resources/warning.png";
                    break;
                case DialogState.Success:
                    viewModel.Image = @"/CalneVio.BackupRestore;component/Resources/done.png";
                    break;
            }

            viewModel.MessageText = MessageText;
            viewModel.ExplanationText = ExplanationText;

            if (ContinueOption)
            {
                Common.Dialogs.DialogButton okAction = new Common.Dialogs.DialogButton(Common.Resources.Language.Continue, result = MessageBoxResult.Yes, true);
                Common.Dialogs.DialogButton cancelAction = new Common.Dialogs.DialogButton(Common.Resources.Language.No, result = MessageBoxResult.No);
                viewModel.Buttons.Clear();
                viewModel.Buttons.Add(okAction);
                viewModel.Buttons.Add(cancelAction);
            }
            else if (dialogState != DialogState.Error)
            {
                Common.Dialogs.DialogButton okAction = new Common.Dialogs.DialogButton(Common.Resources.Language.Ok, result = MessageBoxResult.None, true);
                viewModel.Buttons.Clear();
                viewModel.Buttons.Add(okAction);
            }

            // Blocks until the modal window closes; the returned value is whatever the view model
            // holds after that point.
            view.ShowModalWindow();

            result = viewModel.Result;


            // With CancelWizard set, any answer other than Yes, including closing an Ok-only
            // dialog, cancels the wizard. The flag is set before the command runs, so a second
            // failing dialog does not run the cancel command again.
            if (CancelWizard && result != MessageBoxResult.Yes && !WizardCanceled)
            {
                WizardCanceled = true;
                WizardPageViewModel.CancelCommand.Execute(null);
                return result;
            }
            else
            {
                return result;
            }

        }

        public static bool WizardCanceled
        {
            get { return _WizardCanceled; }
            set { _WizardCanceled = value; }
        }
    }
}
