/*
 * Holds one tip's title, body and close command, plus whether the tip still applies. IsValid is
 * true only while the tip's own flag holds and the user has not closed it. Setting HasUserClosed
 * to true raises Closed. TipCollectionViewModel watches both flags to pick the tip it shows.
 */
using System;
using System.Windows;
using CalneVio.Common.Resources;
using Torrora.Common.Utilities.Events;

namespace CalneVio.Common.ViewModel
{
    public class TipViewModel : ViewModelBase
    {
        #region Properties

        public string TipTitle
        {
            get { return _tipTitle; }
            set
            {
                _tipTitle = value;
                OnPropertyChanged("TipTitle");
            }
        }

        public string TipBody
        {
            get { return _tipBody; }
            set
            {
                _tipBody = value;
                OnPropertyChanged("TipBody");
            }
        }

        public CommandBase CloseCommand
        {
            get { return _closeCommand; }
            set
            {
                _closeCommand = value;
                OnPropertyChanged("CloseCommand");
            }
        }

        #endregion

        #region Backing properties

        /// <summary>
        /// The title starts as the shared Language.TipTitle; the body stays null until set.
        /// </summary>
        private string _tipTitle = Language.TipTitle;
        private string _tipBody;
        private CommandBase _closeCommand;
        private bool _isValid = true;

        #endregion
        
        #region Event Raising

        public event EventHandler Closed;

        #endregion

        #region Extended Properties

        public bool HasUserClosed
        {
            get { return _hasUserClosed; }
            set
            {
                _hasUserClosed = value;
                OnPropertyChanged("HasUserClosed");
                // Closed fires on every assignment of true, even if the flag was already true;
                // setting false raises only the property change.
                if (_hasUserClosed)
                {
                    Eventer.Raise(this, Closed);
                } 
            }
        }

        public bool IsValid
        {
            // Closing changes this result, but the notification raised is for HasUserClosed, not
            // for IsValid.
            get { return _isValid && !HasUserClosed; }
            set
            {
                _isValid = value;
                OnPropertyChanged("IsValid");
            }
        }

        private bool _hasUserClosed;

        #endregion
    }
}
