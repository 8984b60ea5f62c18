using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using CalneVio.Common.Dialogs;

namespace CalneVio.Common.ViewModel
{
    /// <summary>
    /// The content of a DesktopDialogWindow: texts, image, buttons and links, and the result of the
    /// clicked button. DialogMessageNotifier/DialogMessageHandler show it.
    /// </summary>
    public class DesktopDialogViewModel : ViewModelBase
    {
        private string _title;
        private string _messageText;
        private string _explanationText;
        private string _image;
        private object _explanationContent;
        private object _customContent;
        private bool _isValid = true;
        private bool _showWaitSpinner;
        private bool _isBannerStyle = true;
        private DialogStyle _dialogStyle;

        /// <summary>
        /// Asks the window showing this dialog to close.
        /// </summary>
        public EventHandler CloseNow;

        public DesktopDialogViewModel()
        {
            Buttons = new ObservableCollection<DialogButton>();
            Links = new ObservableCollection<LinkViewModel>();
            Width = double.NaN;
            Height = double.NaN;
        }

        public string Title
        {
            get { return _title; }
            set { _title = value; OnPropertyChanged("Title"); }
        }

        public string MessageText
        {
            get { return _messageText; }
            set { _messageText = value; OnPropertyChanged("MessageText"); }
        }

        public string ExplanationText
        {
            get { return _explanationText; }
            set { _explanationText = value; OnPropertyChanged("ExplanationText"); }
        }

        /// <summary>Pack URI of the dialog's image.</summary>
        public string Image
        {
            get { return _image; }
            set { _image = value; OnPropertyChanged("Image"); }
        }

        /// <summary>Content shown below the explanation text.</summary>
        public object ExplanationContent
        {
            get { return _explanationContent; }
            set { _explanationContent = value; OnPropertyChanged("ExplanationContent"); }
        }

        /// <summary>Content that replaces the dialog's standard body.</summary>
        public object CustomContent
        {
            get { return _customContent; }
            set { _customContent = value; OnPropertyChanged("CustomContent"); }
        }

        public ObservableCollection<DialogButton> Buttons { get; private set; }

        public ObservableCollection<LinkViewModel> Links { get; private set; }

        /// <summary>A dialog that is no longer valid is not shown (or is closed).</summary>
        public bool IsValid
        {
            get { return _isValid; }
            set { _isValid = value; OnPropertyChanged("IsValid"); }
        }

        /// <summary>The Result of the clicked button.</summary>
        public object Result { get; set; }

        /// <summary>Run when the dialog handling is complete.</summary>
        public ICommand OnComplete { get; set; }

        /// <summary>Flash the owner window when the dialog comes up while it is in the background.</summary>
        public bool FlashOnComplete { get; set; }

        public bool ShowWaitSpinner
        {
            get { return _showWaitSpinner; }
            set { _showWaitSpinner = value; OnPropertyChanged("ShowWaitSpinner"); }
        }

        public bool IsBannerStyle
        {
            get { return _isBannerStyle; }
            set { _isBannerStyle = value; OnPropertyChanged("IsBannerStyle"); }
        }

        public DialogStyle DialogStyle
        {
            get { return _dialogStyle; }
        }

        public double Width { get; set; }

        public double Height { get; set; }

        public void SetDialogStyle(DialogStyle style)
        {
            _dialogStyle = style;
            IsBannerStyle = style != DialogStyle.NoBanner;
            OnPropertyChanged("DialogStyle");
        }

        /// <summary>Makes the button at the index the default (focused) one.</summary>
        public void SetButtonFocus(int index)
        {
            for (int i = 0; i < Buttons.Count; i++)
            {
                Buttons[i].IsDefault = i == index;
            }
        }
    }
}
