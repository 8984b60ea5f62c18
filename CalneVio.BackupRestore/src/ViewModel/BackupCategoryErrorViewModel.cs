/*
 * Shows a list of category errors in a view. Setting Errors recalculates HaveErrors. Two flags
 * choose the wording of the summary message. A command opens a dialog with the full error text,
 * and it is enabled only while errors exist. The constructor creates its own view with this object
 * as its data context, and then creates the command.
 */
using System.Windows;
using System.Windows.Input;
using CalneVio.BackupRestore.Model;
using CalneVio.BackupRestore.Resources;
using CalneVio.BackupRestore.View;
using CalneVio.Common;
using CalneVio.Common.Dialogs;
using CalneVio.Common.ViewModel;

namespace CalneVio.BackupRestore.ViewModel
{
    public class BackupCategoryErrorViewModel : ViewModelBase
    {
        private CategoryErrorList _errors;
        private bool _useRestoreTerminology;
        private bool _hasAnyTransferrableItems;

        public CategoryErrorList Errors
        {
            get
            {
                return _errors;
            }

            set
            {
                _errors = value;
                OnPropertyChanged("Errors");
                // HaveErrors is only derived here, so it matches Errors only when the whole list
                // object is replaced. It has no notifying setter of its own, which is why the
                // notification below is raised by hand.
                HaveErrors = (_errors != null && _errors.Errors.Count > 0);

                OnPropertyChanged("HaveErrors");
            }
        }

        public bool HaveErrors
        {
            get;
            private set;
        }

        public bool UseRestoreTerminology
        {
            get
            {
                return (_useRestoreTerminology);
            }
            set
            {
                if (_useRestoreTerminology == value)
                {
                    return;
                }
                _useRestoreTerminology = value;
                OnPropertyChanged("UseRestoreTerminology");
                // ErrorMessageText reads this flag, so it is announced as changed too. The early
                // return above skips both notifications when the value does not change.
                OnPropertyChanged("ErrorMessageText");
            }
        }

        public bool HasAnyTransferrableItems
        {
            get
            {
                return (_hasAnyTransferrableItems);
            }
            set
            {
                if (_hasAnyTransferrableItems == value)
                {
                    return;
                }
                _hasAnyTransferrableItems = value;
                OnPropertyChanged("HasAnyTransferrableItems");
                OnPropertyChanged("ErrorMessageText");
            }
        }

        public string ErrorMessageText
        {
            get
            {
                // Having no transferable items overrides the terminology. When
                // HasAnyTransferrableItems is false the result is BackupNotAvailableNoItems,
                // whether restore wording is on or off.
                if (HasAnyTransferrableItems)
                {
                    return (_useRestoreTerminology) ? Language.RestoreNotAvailable : Language.BackupNotAvailable;
                }
                else
                {
                    return Language.BackupNotAvailableNoItems;
                }
            }
        }

        public ICommand ShowNotReadyCommand
        {
            get;
            private set;
        }

        /*-----------------------------------------------------------------------------------------*/
        private void InitializeCommands()
        {
            // The can-execute check mirrors HaveErrors. The dialog therefore cannot open on a null
            // or empty Errors list, which ShowNotReadyMessage would dereference.
            this.ShowNotReadyCommand =
                new CommandBase(
                   p => this.ShowNotReadyMessage(),
                   p => ((this.Errors != null) && (this.Errors.Errors.Count > 0)));
        }

        /*-----------------------------------------------------------------------------------------*/
        public BackupCategoryErrorViewModel()
        {
            this.ViewSource = new BackupCategoryErrorView { DataContext = this };
            this.InitializeCommands();
        }

        /*-----------------------------------------------------------------------------------------*/
        ///<summary>
        /// Show message that come from switch operation Not ready.
        ///</summary>
        public void ShowNotReadyMessage()
        {
            // The dialog body is the full text from Errors.FormatFullMessage, not the short
            // ErrorMessageText summary.
            MessageDialogBox.ShowMessage(
                Language.Backup,
                Language.Backup,
                Errors.FormatFullMessage(),
                MessageBoxImage.Asterisk,
                MessageBoxButton.OK);
        }
    }
}
