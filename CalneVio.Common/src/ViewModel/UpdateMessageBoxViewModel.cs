/*
 * Model for an embedded message box offering Update and Cancel. It is built with a MessageBoxType,
 * which picks the icon, and a completion callback passed to the base class. Header, message, image
 * and check-field caption are plain properties. The check-field state announces its changes and
 * raises CheckFieldStateChanged.
 */
using System;
using Torrora.Common.Utilities.Events;
using CalneVio.Common.Dialogs;
using CalneVio.Common.Resources;

namespace CalneVio.Common.ViewModel
{
    using System.Collections.ObjectModel;

    public class UpdateMessageBoxViewModel : DesktopEmbeddedResultViewModelBase<UpdateMessageBoxResult>
    {
        /// <summary>
        /// Filled once in Initialize with exactly two buttons; the private setter keeps callers
        /// from replacing the list.
        /// </summary>
        public ObservableCollection<DialogButton> Buttons { get; private set; }
        /// <summary>
        /// These plain properties raise no change notification, so later changes are not announced
        /// to a bound view.
        /// </summary>
        public string HeaderText { get; set; }
        public string MessageText { get; set; }
        public string Image { get; set; }
        public string CheckField { get; set; }

        private bool _checkFieldState;

        public bool CheckFieldState
        {
            get
            {
                return _checkFieldState;
            }
            set
            {
                // Only a real change raises the notification and CheckFieldStateChanged.
                if (_checkFieldState != value)
                {
                    _checkFieldState = value;
                    OnPropertyChanged("CheckFieldState");
                    Eventer.Raise(this, CheckFieldStateChanged);
                }
            }
        }

        /// <summary>
        /// A fixed identifier: assignments are ignored, so every instance reports the same id.
        /// </summary>
        public override string UniqueId
        {
            get { return "UpdateMessageBox"; }
            set { }
        }

        protected event EventHandler CheckFieldStateChanged;

        public UpdateMessageBoxViewModel(MessageBoxType type, DesktopEmbeddedResultViewModelBase<UpdateMessageBoxResult>.OnCompleteDelegate onComplete)
            : base(onComplete)
        {
            Initialize(type);
        }

        private void Initialize(MessageBoxType type)
        {
            Image = null;
            // The field already defaults to false, so this assignment raises nothing.
            CheckFieldState = false;
            switch (type)
            {
                case MessageBoxType.Error:
                    Image = "pack://application:,,,/CalneVio.Common;component/resources/dialog_error_24x24.png";
                    break;
                case MessageBoxType.Warning:
                    Image = "pack://application:,,,/CalneVio.Common;component/resources/dialog_warning_24x24.png";
                    break;
                case MessageBoxType.Info:
                    Image = "pack://application:,,,/CalneVio.Common;component/resources/dialog_info_24x24.png";
                    break;
                // Any other type falls back to the warning icon.
                default:
                    Image = "pack://application:,,,/CalneVio.Common;component/resources/dialog_warning_24x24.png";
                    break;
            }

            Buttons = new ObservableCollection<DialogButton>();
            Buttons.Add(new DialogButton(Language.Update, UpdateMessageBoxResult.Update, UpdateMessageBoxResult.Update.ToString()));
            // Cancel is marked as both the cancel and the default button. Each button carries its
            // result's enum name as its last argument.
            Buttons.Add(new DialogButton(Language.Cancel, UpdateMessageBoxResult.Cancel, /*isCancel: */true, /*isDefault: */true, UpdateMessageBoxResult.Cancel.ToString()));
        }
    }
}
