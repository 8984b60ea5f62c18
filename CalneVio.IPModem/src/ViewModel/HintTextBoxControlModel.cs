/*
 * Holds bindable state for a text box with optional hint text. It tracks the current text, an
 * editable flag, a hint flag and the hint string. Each setter stores the value and then raises a
 * change notification, even when the value is unchanged. Reset clears the model back to a null,
 * disabled, hint-free state.
 */
namespace CalneVio.IPModem.ViewModel
{
    public class HintTextBoxControlModel : Common.ViewModel.ViewModelBase
    {
        #region Data Members

        private string _text;
        private bool _editTextBox;
        private bool _hasHintText;
        private string _hintText;

        #endregion

        #region Public Properties

        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                _text = value;
                OnPropertyChanged("Text");
            }
        }

        /// <summary>
        /// The property is named EnableTextBox, but its backing field is _editTextBox; the notified
        /// name follows the property.
        /// </summary>
        public bool EnableTextBox
        {
            get
            {
                return _editTextBox;
            }
            set
            {
                _editTextBox = value; 
                OnPropertyChanged("EnableTextBox");
            }
        }

        public bool HasHintText
        {
            get
            {
                return _hasHintText;
            }
            set
            {
                _hasHintText = value;
                OnPropertyChanged("HasHintText");
            }
        }

        public string HintText
        {
            get
            {
                return _hintText;
            }
            set
            {
                _hintText = value;
                OnPropertyChanged("HintText");
            }
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Assigning through the properties rather than the fields means a bound view sees every
        /// cleared value.
        /// </summary>
        public void Reset()
        {

            Text = null;
            EnableTextBox = false;
            HasHintText = false;
            HintText = null;
        }

        #endregion
    }
}
