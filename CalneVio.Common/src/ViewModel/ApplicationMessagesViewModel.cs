/*
 * Holds a list of application messages and, separately, one current message. Each raises a
 * property change when its reference is replaced. The collection starts empty, so callers can add
 * to it at once. Here, only replacing the whole collection raises MessageViewModelCollection.
 */
using CalneVio.Common.Utils;

namespace CalneVio.Common.ViewModel
{
    public sealed class ApplicationMessagesViewModel : ViewModelBase
    {
        public ApplicationMessagesViewModel()
		{
                _messageViewModelViewModels = new SafeObservableCollection<ApplicationMessageViewModel>();
		}

        /// <summary>
        /// Not tied to the collection: it can hold a message that is not in
        /// MessageViewModelCollection, or null.
        /// </summary>
        private ApplicationMessageViewModel _messageViewModel;

        public ApplicationMessageViewModel MessageViewModel
        {
            get
            {
                return this._messageViewModel;
            }
            set
            {
                this._messageViewModel = value;
                base.OnPropertyChanged("MessageViewModel");
            }
        }

        private SafeObservableCollection<ApplicationMessageViewModel> _messageViewModelViewModels;

        public SafeObservableCollection<ApplicationMessageViewModel> MessageViewModelCollection
        {
            get
            {
                return this._messageViewModelViewModels;
            }
            set
            {
                this._messageViewModelViewModels = value;
                base.OnPropertyChanged("MessageViewModelCollection");
            }
        }
    }
}
