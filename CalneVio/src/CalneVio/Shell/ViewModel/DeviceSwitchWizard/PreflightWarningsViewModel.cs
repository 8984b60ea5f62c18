using System.Collections.Generic;
using Microsoft.Practices.Unity;
using CalneVio.Common;
using CalneVio.Common.Dialogs;
using CalneVio.Common.Models;
using CalneVio.Common.ViewModel;
using CalneVio.Shell.Views.DeviceSwitchWizard;
using Language = CalneVio.Shell.Resources.Language;

namespace CalneVio.Shell.ViewModel.DeviceSwitchWizard
{
    /// <summary>
    /// Builds and shows the dialog that lists preflight errors before a device switch, with Retry
    /// and Skip/Continue choices.
    /// </summary>
    public class PreflightWarningsViewModel : ViewModelBase
    {
        public enum Result
        {
            SkipContinue,
            Retry
        }
        
        // this is the message we're going to display to the user
        private string m_body;
        private List<string> m_warnings;
        private DesktopDialogViewModel m_dlg;

        public string Body 
        {
            get { return m_body; }
            set { m_body = value; OnPropertyChanged("Body"); }
        }
        public List<string> Warnings
        {
            get { return m_warnings; }
            set { m_warnings = value; OnPropertyChanged("Warnings"); }
        }
        public bool ShouldShow
        {
            // Null and empty lists both mean there is nothing to warn about.
            get { return (m_warnings != null && m_warnings.Count > 0); }
        }

        public void SetFromResults(DeviceSwitchPreflightResult preflightResult)
        {
            // if there's no result, clear the dialog and its contents
            if ( preflightResult == null )
            {
                // Clearing the dialog makes a later ShowDialog return SkipContinue without showing
                // anything.
                m_dlg = null;
                Warnings = null;
                Body = null;
                return;
            }

            // set up the dialog view model and it's buttons
            m_dlg = new DesktopDialogViewModel();
            // The list is shared with the result rather than copied, so later changes to Errors
            // are seen here without a change notification.
            Warnings = preflightResult.Errors;
            // Only the title, body and second button label differ; both branches map Retry and the
            // second button to the same results.
            if ( preflightResult.WillTransferAnyData )
            {
                m_dlg.Title = Language.DeviceSwitch_PreflightWarning_Title_SomeData;
                Body =  Language.DeviceSwitch_PreflightWarning_Body_SomeData;
                m_dlg.Buttons.Add( new DialogButton( Language.DeviceSwitch_PreflightWarning_Button_Retry, Result.Retry ) );
                m_dlg.Buttons.Add( new DialogButton( Language.DeviceSwitch_PreflightWarning_Button_Continue, Result.SkipContinue ) );
            }
            else
            {
                m_dlg.Title = Language.DeviceSwitch_PreflightWarning_Title_NoData;
                Body = Language.DeviceSwitch_PreflightWarning_Body_NoData;
                m_dlg.Buttons.Add( new DialogButton( Language.DeviceSwitch_PreflightWarning_Button_Retry, Result.Retry ) );
                m_dlg.Buttons.Add( new DialogButton( Language.DeviceSwitch_PreflightWarning_Button_Skip, Result.SkipContinue ) );
            }

            // The message text mirrors the title for both branches.
            m_dlg.MessageText = m_dlg.Title; // message just says the same thing as the title
        }

        /// <summary>
        /// Call SetFromResults first; the result is the value of the button pressed, cast back to
        /// Result.
        /// </summary>
        public Result ShowDialog()
        {
            // this shouldn't happen, but just in case, do nothing
            if ( m_dlg == null )
                return Result.SkipContinue;

            // do this after setting the view model to ensure the view model we just made is used
            m_dlg.CustomContent = new PreflightWarningsView() {DataContext = this};

            // and show the dialog
            var msgNotifier = DesktopApplication.Resolver.Resolve<DialogMessageNotifier>();
            // The cast assumes the dialog returns one of the Result values stored on the buttons.
            return (Result)msgNotifier.RaiseDesktopDialog( m_dlg );
        }
    }
}
