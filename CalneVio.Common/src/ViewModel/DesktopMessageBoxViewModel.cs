using System;
using System.Windows;
using System.Windows.Input;
using CalneVio.Common.Commands;
using CalneVio.Common.Dialogs;
using CalneVio.Common.Resources;

namespace CalneVio.Common.ViewModel
{
    /// <summary>
    /// A desktop dialog with the buttons of a MessageBoxButton set, an optional check box and links;
    /// its result is a MessageBoxResult.
    /// </summary>
    public class DesktopMessageBoxViewModel : DesktopDialogViewModel
    {
        private bool _checkFieldState;

        public DesktopMessageBoxViewModel()
            : this(MessageBoxButton.OK)
        {
        }

        public DesktopMessageBoxViewModel(MessageBoxButton button)
        {
            Title = Language.ProductName;
            // As in the embedded message box, the last button is the default and the cancel one.
            switch (button)
            {
                case MessageBoxButton.OK:
                    Buttons.Add(new DialogButton(Language.Ok, MessageBoxResult.OK, true, true, MessageBoxResult.OK.ToString()));
                    break;
                case MessageBoxButton.OKCancel:
                    Buttons.Add(new DialogButton(Language.Ok, MessageBoxResult.OK, MessageBoxResult.OK.ToString()));
                    Buttons.Add(new DialogButton(Language.Cancel, MessageBoxResult.Cancel, true, true, MessageBoxResult.Cancel.ToString()));
                    break;
                case MessageBoxButton.YesNo:
                    Buttons.Add(new DialogButton(Language.Yes, MessageBoxResult.Yes, MessageBoxResult.Yes.ToString()));
                    Buttons.Add(new DialogButton(Language.No, MessageBoxResult.No, true, true, MessageBoxResult.No.ToString()));
                    break;
                case MessageBoxButton.YesNoCancel:
                    Buttons.Add(new DialogButton(Language.Yes, MessageBoxResult.Yes, MessageBoxResult.Yes.ToString()));
                    Buttons.Add(new DialogButton(Language.No, MessageBoxResult.No, MessageBoxResult.No.ToString()));
                    Buttons.Add(new DialogButton(Language.Cancel, MessageBoxResult.Cancel, true, true, MessageBoxResult.Cancel.ToString()));
                    break;
            }
        }

        public new MessageBoxResult Result
        {
            get { return (MessageBoxResult)(base.Result ?? MessageBoxResult.None); }
            set { base.Result = value; }
        }

        /// <summary>Text of the check box; null shows none.</summary>
        public string CheckField { get; set; }

        public bool CheckFieldState
        {
            get { return _checkFieldState; }
            set
            {
                _checkFieldState = value;
                OnPropertyChanged("CheckFieldState");
            }
        }

        /// <summary>Adds a link that runs the action and, unless it stays open, closes the dialog.</summary>
        public void Link(string linkText, Action action, FollowLinkOptions linkOptions)
        {
            ICommand command = new CommandBase(obj =>
            {
                action();
                if (linkOptions != FollowLinkOptions.StayOpen && CloseNow != null)
                {
                    CloseNow(this, null);
                }
            });

            Links.Add(new LinkViewModel(linkText, command));
        }

        /// <summary>Adds a link that opens the help topic and leaves the dialog open.</summary>
        public void Link(string linkText, HelpType helpType)
        {
            Link(linkText, () => CalneVio.Common.Commands.ApplicationCommands.HelpWindowCommand.Execute(helpType), FollowLinkOptions.StayOpen);
        }
    }
}
