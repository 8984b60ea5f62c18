using System.Windows;
using CalneVio.BackupRestore.Resources;
using CalneVio.BackupRestore.View;
using CalneVio.Common;
using CalneVio.Common.ViewModel;

namespace CalneVio.BackupRestore.ViewModel
{
    /// <summary>
    /// Front Logic of Message View
    /// </summary>
    public class MessageViewModel : ViewModelBase
    {
        /// <summary>
        /// Holds the window only while ShowView is running. OkExecute dereferences it, so the OK
        /// command only works while the dialog is open.
        /// </summary>
        private MessageView _view;
        /// <summary>
        /// Set only by HideOkButton and never reset, so once hidden the OK button stays hidden for
        /// the life of this instance.
        /// </summary>
        bool _notOkCancelButton;
        bool _notShowCancelButton;

        /// <summary>
        /// No cancel command is exposed. Closing by any other means leaves the dialog result to the
        /// window.
        /// </summary>
        public CommandBase OkCommand { get; private set; }

        public CommandBase ShowDetailCommand { get; private set; }

        public MessageViewModel()
        {
            ImagePath = "/CalneVio.BackupRestore;component/Resources/wrong.png";
            ButtonOk = Language.BackupRestoreOk;
            ButtonCancel = Language.BackupRestoreCancel;
            OptionText = Language.BackupRetoreDontShowMessage;

            OkCommand = new CommandBase(p => OkExecute());
            ShowDetailCommand = new CommandBase(p => ShowDetailExecute());
        }

        /// <summary>
        /// Message Title
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Message Header
        /// </summary>
        public string MessageHeader { get; set; }

        /// <summary>
        /// Message content
        /// </summary>
        public string MessageDescription { get; set; }

        /// <summary>
        /// Optional Text
        /// </summary>
        public string OptionText { get; set; }

        /// <summary>
        /// Button Ok text
        /// </summary>
        public string ButtonOk { get; set; }

        /// <summary>
        /// Button Cancel Text
        /// </summary>
        public string ButtonCancel { get; set; }

        /// <summary>
        /// Message type indicate by image
        /// </summary>
        public string ImagePath { get; set; }

        /// <summary>
        /// If this output flag means User check not show again
        /// </summary>
        public bool NotShowAgain { get; set; }

        /// <summary>
        /// true if hate detail information button
        /// </summary>
        public bool HasDetailsInfo { get; set; }

        /// <summary>
        /// true if show details
        /// </summary>
        public bool ShowDetails { get; set; }

        /// <summary>
        /// error dataase manager
        /// </summary>
        public BackupRestoreErrors ErrorDatabases { get; set; }

        /// <summary>
        /// Show visibility of Ok Button
        /// </summary>
        public Visibility ShowOkButton
        {
            get
            {
                if (_notOkCancelButton)
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Show visibility of Cancel Button
        /// </summary>
        public Visibility ShowCancelButton
        {
            get
            {
                if (_notShowCancelButton)
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Show visibility of Details button
        /// </summary>
        public Visibility ShowDetailsInfo
        {
            get
            {
                if (!HasDetailsInfo)
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Show details result content
        /// </summary>
        public Visibility ShowDetailsContent
        {
            get
            {
                if (!ShowDetails)
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }


        /// <summary>
        /// Flag is Checkbox use on UI
        /// </summary>
        public bool CheckBox { get; set; }

        /// <summary>
        /// Show visibillity of check box
        /// </summary>
        public Visibility ShowCheckBox
        {
            get
            {
                if (!CheckBox)
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Detail button content
        /// </summary>
        public string DetailButtonContent
        {
            get
            {
                if (!ShowDetails)
                {
                    return Language.BackupRestoreViewDetails;
                }

                return Language.BackupRestoreHideDetails;
            }
        }

        /// <summary>
        /// handle event of Ok Command
        /// </summary>
        internal void OkExecute()
        {
            // ShowView reads this true result to report acceptance to the caller.
            _view.DialogResult = true;
            _view.Close();
        }

        /// <summary>
        /// handle event of Detail Command
        /// </summary>
        internal void ShowDetailExecute()
        {
            // ShowDetails raises no notification itself, so both properties derived from it are
            // raised by hand.
            ShowDetails = !ShowDetails;
            OnPropertyChanged("DetailButtonContent");
            OnPropertyChanged("ShowDetailsContent");
        }

        #region public Function Define

        /// <summary>
        /// Set title for message box
        /// </summary>
        /// <param name="textTitle">title</param>
        public void SetTitle(string textTitle)
        {
            Title = textTitle;
        }

        /// <summary>
        /// Set cancel button text
        /// </summary>
        /// <param name="textCancel"></param>
        public void SetButtonText(string textOk, string textCancel)
        {
            ButtonOk = textOk;
            ButtonCancel = textCancel;
        }

        /// <summary>
        /// ShowOkButton raises no change notification. Call this before ShowView so the first
        /// binding reads the hidden state.
        /// </summary>
        public void HideOkButton()
        {
            _notOkCancelButton = true;
        }

        /// <summary>
        /// Same rule as HideOkButton: call before ShowView, because the visibility is read only
        /// when the view binds.
        /// </summary>
        public void HideCancelButton()
        {
            _notShowCancelButton = true;
        }

        /// <summary>
        /// Show Message 
        /// </summary>
        /// <param name="textMsgHeader"> text of message header </param>
        /// <param name="textMsg"> text of message content </param>
        /// <param name="type"> type of image message displayed on the header part </param>
        /// <returns></returns>
        public bool ShowView(Window owner, string textMsgHeader, string textMsg, MessageType type)
        {
            bool result = true;

            // CONFIRM and any unlisted type keep the current ImagePath. That is the constructor's
            // default image unless an earlier call changed it.
            switch (type)
            {
                case MessageType.ERROR:
                    ImagePath = "/CalneVio.BackupRestore;component/Resources/error.png";
                    break;
                case MessageType.INFORMATION:
                    ImagePath = "/CalneVio.BackupRestore;component/Resources/Info.png";
                    break;
                case MessageType.WARNING:
                    ImagePath = "/CalneVio.BackupRestore;component/Resources/warning.png";
                    break;
                case MessageType.CONFIRM:                   
                    break;
            }

            //set content of view
            MessageHeader = textMsgHeader;
            // Header and description raise no notification. They are set before the view is built
            // so its first binding picks them up.
            MessageDescription = textMsg;

            result = ShowView(owner);

            return result;
        }

        public bool ShowView(Window owner)
        {
            bool result = true;

            _view = new MessageView(this);
            _view.Owner = owner;

            _view.ShowDialog();

            // Only an explicit false counts as refusal. A null dialog result still yields true.
            if (_view.DialogResult.HasValue && _view.DialogResult.Value == false)
            {
                result = false;
            }

            // The window is released after closing, so OkExecute must not run again until the next
            // ShowView.
            _view = null;

            return result;
        }

        #endregion
    }
}
