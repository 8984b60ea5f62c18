/*
 * Wraps a view model for display as embedded content, with a flag for showing it above other
 * content.
 */
using System.Windows;

namespace CalneVio.Common.ViewModel
{
    public class EmbeddedContentViewModel : ViewModelBase
    {
        public EmbeddedContentViewModel(ViewModelBase content)
        {
            Content = content;
            // The content is fixed at construction; only the topmost flag can change later.
            _isTopmost = false;
        }

        public ViewModelBase Content { get; private set; }

        bool _isTopmost;
        public bool IsTopMost
        {
            get
            {
                return _isTopmost;
            }
            set
            {
                // Setting the same value again raises no notification.
                if (_isTopmost == value)
                {
                    return;
                }

                _isTopmost = value;
                OnPropertyChanged("IsTopMost");
            }
        }
    }
}
