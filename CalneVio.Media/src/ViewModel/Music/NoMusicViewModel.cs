/*
 * Content shown when there is no music: a fixed localized title and message, with no pending
 * selections.
 */
using CalneVio.Common;
using CalneVio.Common.Resources;

namespace CalneVio.Media.ViewModel.Music
{
    public sealed class NoMusicViewModel : MusicItemsViewModelBase
    {
        private MessageViewModel _messageView;

        public NoMusicViewModel() : base()
        {
            _messageView = new MessageViewModel(Language.___NoMusicTitle, Language.___NoMusicMessage);
        }

        public MessageViewModel MessageView
        {
            get { return _messageView; }
        }

        public override bool HasPendingSelections
        {
            // Always false, so this view never reports unsaved selections.
            get { return false; }
        }
    }
}
