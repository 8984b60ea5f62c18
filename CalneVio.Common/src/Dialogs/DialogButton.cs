/*
 * Describes one dialog button as a bindable view model. The five-argument constructor fixes its
 * text, result, cancel role and automation id. IsDefault and IsEnabled can change later and notify
 * the view through OnPropertyChanged.
 */
using CalneVio.Common.ViewModel;

namespace CalneVio.Common.Dialogs
{
    /// <summary>
    /// A button of a desktop dialog: its text and the result the dialog returns when it is clicked.
    /// </summary>
    public class DialogButton : ViewModelBase
    {
        /// <summary>
        /// Buttons start enabled; only setting IsEnabled to false disables one.
        /// </summary>
        private bool _isEnabled = true;
        private bool _isDefault;

        /// <summary>
        /// Each shorter constructor chains to the five-argument one, filling in false for isDefault
        /// and isCancel and null for automationId.
        /// </summary>
        public DialogButton(string text, object result)
            : this(text, result, false, false, null)
        {
        }

        public DialogButton(string text, object result, string automationId)
            : this(text, result, false, false, automationId)
        {
        }

        public DialogButton(string text, object result, bool isDefault)
            : this(text, result, isDefault, false, null)
        {
        }

        public DialogButton(string text, object result, bool isDefault, bool isCancel)
            : this(text, result, isDefault, isCancel, null)
        {
        }

        public DialogButton(string text, object result, bool isDefault, bool isCancel, string automationId)
        {
            Text = text;
            Result = result;
            _isDefault = isDefault;
            IsCancel = isCancel;
            AutomationId = automationId;
        }

        public string Text { get; private set; }

        /// <summary>The value the dialog returns when this button is clicked.</summary>
        public object Result { get; private set; }

        public bool IsCancel { get; private set; }

        public string AutomationId { get; private set; }

        public bool IsDefault
        {
            get { return _isDefault; }
            // The setter raises the notification even when the value is unchanged.
            set
            {
                _isDefault = value;
                OnPropertyChanged("IsDefault");
            }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }
    }
}
