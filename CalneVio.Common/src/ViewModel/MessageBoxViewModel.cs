/*
 * A message box view model that finishes with a MessageBoxResult through the base class's
 * completion delegate. The constructor stores the unique id and calls Initialize, which clears the
 * optional check field and image, picks an icon from the message type and builds a button per
 * choice. Header, message and automation id are plain properties with no notification, so changes
 * after binding do not reach the UI. SetButtonFocus makes exactly one button the default, and the
 * check field state raises a notification and a protected event only when it changes.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;
using CalneVio.Common.Dialogs;
using CalneVio.Common.Resources;

namespace CalneVio.Common.ViewModel
{
    public class MessageBoxViewModel : DesktopEmbeddedResultViewModelBase<MessageBoxResult>
    {
        private void Initialize(MessageBoxType type, MessageBoxButton button)
        {
            // Resets the optional parts; on a new object CheckFieldState is already false, so the
            // assignment raises nothing.
            CheckField = null;
            Image = null;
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
                // Types without an icon of their own fall back to the warning icon.
                default:
                    Image = "pack://application:,,,/CalneVio.Common;component/resources/dialog_warning_24x24.png";
                    break;
            }

            Buttons = new ObservableCollection<DialogButton>();

            // The button list is rebuilt each time, so only the chosen set is shown. Values with
            // no case, if any reach here, leave it empty.
            switch (button)
            {
                case MessageBoxButton.OK:
                    // Each button's last argument is the result's enum name, for example "OK" or
                    // "Cancel". The last button of every set uses the overload with two extra true
                    // flags.
                    Buttons.Add(new DialogButton(Language.Ok, MessageBoxResult.OK, true, true, (MessageBoxResult.OK).ToString()));
                    break;
                case MessageBoxButton.OKCancel:
                    Buttons.Add(new DialogButton(Language.Ok, MessageBoxResult.OK, (MessageBoxResult.OK).ToString()));
                    Buttons.Add(new DialogButton(Language.Cancel, MessageBoxResult.Cancel, true, true, (MessageBoxResult.Cancel).ToString()));
                    break;
                case MessageBoxButton.YesNo:
                    Buttons.Add(new DialogButton(Language.Yes, MessageBoxResult.Yes, (MessageBoxResult.Yes).ToString()));
                    Buttons.Add(new DialogButton(Language.No, MessageBoxResult.No, true, true, (MessageBoxResult.No).ToString()));
                    break;
                case MessageBoxButton.YesNoCancel:
                    Buttons.Add(new DialogButton(Language.Yes, MessageBoxResult.Yes, (MessageBoxResult.Yes).ToString()));
                    Buttons.Add(new DialogButton(Language.No, MessageBoxResult.No, (MessageBoxResult.No).ToString()));
                    // For YesNoCancel the order is Yes, No, Cancel, and only Cancel takes the
                    // overload with the extra flags.
                    Buttons.Add(new DialogButton(Language.Cancel, MessageBoxResult.Cancel, true, true, (MessageBoxResult.Cancel).ToString()));
                    break;
            }
        }

        public MessageBoxViewModel(MessageBoxType type, MessageBoxButton button,
                                   DesktopEmbeddedResultViewModelBase<MessageBoxResult>.OnCompleteDelegate onComplete, string uniqueId)
            : base(onComplete)  
        {
            UniqueId = uniqueId;
            // UniqueId is stored before Initialize runs; the completion delegate is handed to the
            // base constructor first.
            Initialize(type, button);
        }

        /// <summary>
        /// Has a private setter and is filled only by Initialize.
        /// </summary>
        public ObservableCollection<DialogButton> Buttons { get; private set; }
        public string HeaderText { get; set; }
        public string MessageText { get; set; }
        public string Image { get; set; }
        public string CheckField { get; set; }
        public string AutomationId { get; set; }

        private bool _checkFieldState;
        public bool CheckFieldState
        {
            get { return _checkFieldState; }
            set
            {
                if (_checkFieldState != value)
                {
                    _checkFieldState = value;
                    OnPropertyChanged("CheckFieldState");
                    // The property notification comes before the event, so handlers can read the
                    // new state.
                    Eventer.Raise(this, CheckFieldStateChanged);
                }
            }
        }

        public override string UniqueId { get; set; }

        public void SetButtonFocus(int index)
        {
            // An index outside 0 to Count - 1 fails the assertion and no button is changed.
            Validate.AssertIsTrue<InvalidOperationException>(index >= 0 && index < Buttons.Count);

            int indexStack = 0;
            // Marks the chosen button and clears every other one. With Yes, No, Cancel and index
            // 1, only No ends up with IsDefault true.
            foreach (DialogButton button in Buttons)
            {
                if (indexStack == index)
                {
                    button.IsDefault = true;
                }
                else
                {
                    button.IsDefault = false;
                }

                indexStack++;
            }
        }

        /// <summary>
        /// Protected, so only derived classes can subscribe; it fires after the property
        /// notification.
        /// </summary>
        protected event EventHandler CheckFieldStateChanged;
    }
}
