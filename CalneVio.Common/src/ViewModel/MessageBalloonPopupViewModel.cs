using System;
using System.Collections.ObjectModel;
using CalneVio.Common.Dialogs;
using CalneVio.Common.View;

namespace CalneVio.Common.ViewModel
{
    /// <summary>
    /// The content of a tray balloon with buttons (MessageBalloonPopupView): texts, image, the
    /// buttons, and the result of the clicked one.
    /// </summary>
    public class MessageBalloonPopupViewModel : ViewModelBase
    {
        /// <summary>
        /// Called when a button of the balloon was clicked, with the result set.
        /// </summary>
        public Action<object, MessageBalloonPopupButtonEventArgs> CloseNow;

        public MessageBalloonPopupViewModel()
        {
            Buttons = new ObservableCollection<DialogButton>();
        }

        public string Title { get; set; }

        public string MessageText { get; set; }

        /// <summary>Pack URI of the balloon's image.</summary>
        public string Image { get; set; }

        public ObservableCollection<DialogButton> Buttons { get; private set; }

        /// <summary>The Result of the clicked button.</summary>
        public object Result { get; set; }
    }
}
